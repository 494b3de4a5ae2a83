using System;
using Csla;
using Csla.Data;
using System.Data;

namespace FiscalLibrary.NotaFiscal.CodigoVerificacao
{
    [global::System.Serializable]
    public class RpsCodigoVerificacaoViewList : ReadOnlyListBase<RpsCodigoVerificacaoViewList, RpsCodigoVerificacao>, Csla.Core.IReportTotalRowCount
    {
        private int _totalRowCount = 0;

        private RpsCodigoVerificacaoViewList()
        { /* Sem construtor público. */ }


        #region Factory Methods

        public static RpsCodigoVerificacaoViewList Get(string filter)
        {
            return Get(filter, string.Empty);
        }

        public static RpsCodigoVerificacaoViewList Get(string filter, string sortOrder)
        {
            // A start and end of 0 mean no paging.
            return Get(filter, sortOrder, 0, 0);
        }

        /// <summary>
        /// Recupera uma lista de códigos de verificação de RPS.
        /// </summary>
        /// <param name="filter">Filtro a ser aplicado.</param>
        /// <param name="sortOrder">Ordenação dos dados.</param>
        /// <param name="rowStart">Primeira linha da página.</param>
        /// <param name="rowEnd">Última linha da página.</param>
        /// <returns>Lista preenchida com os dados do banco de dados.</returns>
        public static RpsCodigoVerificacaoViewList Get(string filter, string sortOrder, int rowStart, int rowEnd)
        {
            // These overloads always request the total row count, so a full page triggers a
            // GetCount query.
            return DataPortal.Fetch<RpsCodigoVerificacaoViewList>(new FilterCriteria(filter, sortOrder, rowStart, rowEnd, true));
        }

        
        public static RpsCodigoVerificacaoViewList GetByRpsNumeroRpsSerie(int rpsNumero, Guid rpsSerieId)
        {
            return Get(TalberiaCsla.FilterParser.Format("RpsNumero = {0} AND RpsSerieId = '{1}'", rpsNumero, rpsSerieId));
        }

        /// <summary>
        /// Recupera o número RPS do primeiro item que atende ao filtro.
        /// </summary>
        /// <param name="filter">Filtro a ser aplicado.</param>
        /// <returns>Número RPS encontrado.</returns>
        public static int GetRpsNumero(string filter)
        {
            GetRpsNumeroCommand command = DataPortal.Execute<GetRpsNumeroCommand>(
                                    new GetRpsNumeroCommand(filter));
            return command.RpsNumero;
        }

        /// <summary>
        /// Contador de itens da listagem.
        /// </summary>
        /// <param name="filter">Filtro a ser aplicado.</param>
        /// <returns>Quantidade de itens.</returns>
        public static int GetCount(string filter)
        {
            GetCountCommand command = DataPortal.Execute<GetCountCommand>(
                                    new GetCountCommand(filter));
            return command.Count;
        }

        #endregion

        #region Acessores

        /// <summary>
        /// Returns a sorted view over this list.
        /// </summary>
        public Csla.SortedBindingList<RpsCodigoVerificacao> GetSortedList()
        {
            return new Csla.SortedBindingList<RpsCodigoVerificacao>(this);
        }

        /// <summary>
        /// Matches on RpsNumero only and returns the first item. Items with the same number in
        /// different series are not told apart. A miss throws ArgumentException instead of
        /// returning null.
        /// </summary>
        public RpsCodigoVerificacao FindBy(int rpsNumero)
        {
            foreach (RpsCodigoVerificacao item in this)
            {
                if (item.RpsNumero.Equals(rpsNumero))
                    return item;
            }
            throw new ArgumentException("Elemento não encontrado na lista");
        }

        #endregion

        #region Data Access

        [global::System.Serializable]
        private class FilterCriteria
        {
            public string Filter = string.Empty;
            public string SortOrder = string.Empty;
            public int RowStart = 0;
            public int RowEnd = 0;
            public bool RetrieveTotalRowCount;

            public FilterCriteria(string filter, string sortOrder, int rowStart, int rowEnd, bool retrieveTotalRowCount)
            {
                Filter = filter;
                SortOrder = sortOrder;
                RowStart = rowStart;
                RowEnd = rowEnd;
                RetrieveTotalRowCount = retrieveTotalRowCount;
            }
        }

        private void DataPortal_Fetch(FilterCriteria criteria)
        {
            // Adding items requires the list to be writable and events off during loading. Both
            // flags are restored after the fetch.
            RaiseListChangedEvents = false;
            IsReadOnly = false;
            using (CoreLibrary.OtmSqlConnection cn = new CoreLibrary.OtmSqlConnection(CoreLibrary.CoreDatabase.PrincipalConnections))
            {
                try
                {
                    cn.Open();
                }
                catch (Exception ex)
                {
                    throw new DatabaseConnectionException(cn.SqlConnection, ex);
                }

                ExecuteFetch(cn, criteria);
            }
            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }

        private void ExecuteFetch(CoreLibrary.OtmSqlConnection cn, FilterCriteria criteria)
        {

            string filter = string.Empty;
            // Filter and sort text go into the SQL verbatim, so they must be valid T-SQL fragments
            // over the view's columns. Only string.Empty omits a clause; a null filter still
            // produces a WHERE keyword.
            if (criteria.Filter != string.Empty) filter = " WHERE " + criteria.Filter;
            string sortOrder = string.Empty;
            if (criteria.SortOrder != string.Empty) sortOrder = " ORDER BY " + criteria.SortOrder;

            string commandText = string.Empty;
            // A RowEnd of 0 disables paging. RowStart 1 uses TOP RowEnd. Any other start numbers
            // the rows: RowStart 21 and RowEnd 40 return rows 21 to 40. ROW_NUMBER needs an ORDER
            // BY, so "(SELECT NULL)" stands in when no sort is given. RowStart 0 returns rows 1 to
            // RowEnd.
            if (criteria.RowEnd > 0)
                if (criteria.RowStart == 1)
                    commandText = string.Format("SELECT TOP {0} * FROM dbo.Fiscal_RpsCodigoVerificacao_View WITH (NOLOCK) {1}{2}", criteria.RowEnd, filter, sortOrder);
                else
                    commandText = string.Format("SELECT TOP {3} * FROM (SELECT ROW_NUMBER() OVER ({0}) AS Row, * FROM dbo.Fiscal_RpsCodigoVerificacao_View WITH (NOLOCK) {1}) as Result WHERE Row >= {2} AND Row <= {3} ORDER BY Row", (sortOrder != string.Empty ? sortOrder : " ORDER BY (SELECT NULL)"), filter, criteria.RowStart, criteria.RowEnd);
            else
                commandText = string.Format("SELECT * FROM dbo.Fiscal_RpsCodigoVerificacao_View WITH (NOLOCK) {0}{1}", filter, sortOrder);


            using (CoreLibrary.OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.Text;
                cm.CommandText = commandText;

                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    while (dr.Read())
                    {
                        // Each item is marked old by RpsCodigoVerificacao.Get. The extra Row
                        // column from the paged query is ignored because fields are read by name.
                        this.Add(RpsCodigoVerificacao.Get(cn.ConnectionString, dr));
                    }
                }

                _totalRowCount = this.Count;

                // A full page may not be the last one, so the total is queried separately. With
                // RowStart 21, RowEnd 40 and 7 rows returned, the page is the last one and the
                // total is 7 + 21 - 1 = 27 without another query. Without paging the total is the
                // row count.
                if (criteria.RowStart > 0 && criteria.RowEnd > 0)
                    if (criteria.RowEnd - criteria.RowStart + 1 == this.Count)
                    {
                        if (criteria.RetrieveTotalRowCount)
                            _totalRowCount = GetCount(criteria.Filter);
                    }
                    else
                    {
                        _totalRowCount = this.Count + criteria.RowStart - 1;
                    }
            }
        }

        #region Count

        [global::System.Serializable]
        private class GetCountCommand : CommandBase
        {
            private int _count;
            public int Count { get { return _count; } }

            private string _filter = string.Empty;

            public GetCountCommand(string filter){ _filter = filter; }
            protected override void DataPortal_Execute()
            {
                using (CoreLibrary.OtmSqlConnection cn = new CoreLibrary.OtmSqlConnection(CoreLibrary.CoreDatabase.PrincipalConnections))
                {
                    try
                    {
                        cn.Open();
                    }
                    catch (Exception ex)
                    {
                        throw new DatabaseConnectionException(cn.SqlConnection, ex);
                    }
                    using (CoreLibrary.OtmSqlCommand cm = cn.CreateCommand())
                    {
                        string commandText = "SELECT count(*) FROM dbo.Fiscal_RpsCodigoVerificacao_View WITH (NOLOCK)";
                        if (_filter != string.Empty) commandText += " WHERE " + _filter;

                        cm.CommandType = CommandType.Text;
                        cm.CommandText = commandText;

                        object result = cm.ExecuteScalar();
                        // count(*) always returns one int row. The null check only leaves the
                        // count at 0.
                        if (result != null) _count = (int)result;
                    }
                }
            }
        }
        #endregion

        #region GetRpsNumero

        [global::System.Serializable]
        private class GetRpsNumeroCommand : CommandBase
        {
            private int _rpsNumero;
            private string _filter;
            public int RpsNumero { get { return _rpsNumero; } }

            public GetRpsNumeroCommand(string filter) { _filter = filter; }
            protected override void DataPortal_Execute()
            {
                using (CoreLibrary.OtmSqlConnection cn = new CoreLibrary.OtmSqlConnection(CoreLibrary.CoreDatabase.PrincipalConnections))
                {
                    try
                    {
                        cn.Open();
                    }
                    catch (Exception ex)
                    {
                        throw new DatabaseConnectionException(cn.SqlConnection, ex);
                    }
                    using (CoreLibrary.OtmSqlCommand cm = cn.CreateCommand())
                    {
                        string commandText = "SELECT RpsNumero FROM dbo.Fiscal_RpsCodigoVerificacao_View WITH (NOLOCK)";
                        if (_filter != string.Empty) commandText += " WHERE " + _filter;

                        cm.CommandType = CommandType.Text;
                        cm.CommandText = commandText;

                        object result = cm.ExecuteScalar();
                        // ExecuteScalar takes the first column of the first row. With no ORDER BY,
                        // several matches give no fixed choice. No match leaves the number at 0.
                        if (result != null) _rpsNumero = (int)result;
                    }
                }
            }
        }
        #endregion

        #endregion

        #region IReportTotalRowCount Members
        /// <summary>
        /// Representa o número total de linhas.
        /// </summary>
        public int TotalRowCount
        {
            get { return _totalRowCount; }
        }


        #endregion

        #region "Otimiza Mensagem de Resposta"

        #region TryGet

        #region [Csla]TryGet Negativado
        /// <summary>
        /// Invoca o método de consulta (estático) da classe de negócio, retornando a instância da Lista do objeto de negócio através de parâmetro.
        /// Caso exceção, a mensagem é retornada para ser tratado pelo invocador.
        /// Os parâmetros necessário para a consulta da classe de negócio são repassados via parâmetro repassado ao método.
        /// </summary>
        /// <param name="businessObject">Retorna a instância da Lista do objeto de negócio.</param>
        /// <returns></returns>
        public static TalberiaCoreSF.Mensagem TryGet(string filter, out RpsCodigoVerificacaoViewList businessObject)
        {
            TalberiaCoreSF.Mensagem mensagemRetorno = new TalberiaCoreSF.Mensagem();
            businessObject = null;
            // On failure businessObject stays null and the message carries the error.
            try
            {
                businessObject = RpsCodigoVerificacaoViewList.Get(filter);
            }
            catch (Exception exc)
            {
                TalberiaCoreSF.ExceptionHandlerBlock.CatchGetBlock(exc, ref mensagemRetorno);
            }

            return mensagemRetorno;

        }
        /// <summary>
        /// Invoca o método de consulta (estático) da classe de negócio, retornando a instância da Lista do objeto de negócio através de parâmetro.
        /// Caso exceção, a mensagem é retornada para ser tratado pelo invocador.
        /// Os parâmetros necessário para a consulta da classe de negócio são repassados via parâmetro repassado ao método.
        /// </summary>
        /// <param name="businessObject">Retorna a instância da Lista do objeto de negócio.</param>
        /// <returns></returns>
        public static TalberiaCoreSF.Mensagem TryGet(string filter, string sortOrder, out RpsCodigoVerificacaoViewList businessObject)
        {
            TalberiaCoreSF.Mensagem mensagemRetorno = new TalberiaCoreSF.Mensagem();
            businessObject = null;
            try
            {
                businessObject = RpsCodigoVerificacaoViewList.Get(filter, sortOrder);
            }
            catch (Exception exc)
            {
                TalberiaCoreSF.ExceptionHandlerBlock.CatchGetBlock(exc, ref mensagemRetorno);
            }

            return mensagemRetorno;

        }
        /// <summary>
        /// Invoca o método de consulta (estático) da classe de negócio, retornando a instância da Lista do objeto de negócio através de parâmetro.
        /// Caso exceção, a mensagem é retornada para ser tratado pelo invocador.
        /// Os parâmetros necessário para a consulta da classe de negócio são repassados via parâmetro repassado ao método.
        /// </summary>
        /// <param name="businessObject">Retorna a instância da Lista do objeto de negócio.</param>
        /// <returns></returns>
        public static TalberiaCoreSF.Mensagem TryGet(string filter, string sortOrder, int rowStart, int rowEnd, out RpsCodigoVerificacaoViewList businessObject)
        {
            TalberiaCoreSF.Mensagem mensagemRetorno = new TalberiaCoreSF.Mensagem();
            businessObject = null;
            try
            {
                businessObject = RpsCodigoVerificacaoViewList.Get(filter, sortOrder, rowStart, rowEnd);
            }
            catch (Exception exc)
            {
                TalberiaCoreSF.ExceptionHandlerBlock.CatchGetBlock(exc, ref mensagemRetorno);
            }

            return mensagemRetorno;

        }

        public static TalberiaCoreSF.Mensagem TryGet(int rpsNumero, Guid rpsSerieId, out RpsCodigoVerificacaoViewList businessObject)
        {
            TalberiaCoreSF.Mensagem mensagemRetorno = new TalberiaCoreSF.Mensagem();
            businessObject = null;
            try
            {
                businessObject = RpsCodigoVerificacaoViewList.GetByRpsNumeroRpsSerie(rpsNumero, rpsSerieId);
            }
            catch (Exception exc)
            {
                TalberiaCoreSF.ExceptionHandlerBlock.CatchGetBlock(exc, ref mensagemRetorno);
            }

            return mensagemRetorno;
        }

        public static TalberiaCoreSF.Mensagem TryGetCount(string filter, out int count)
        {
            TalberiaCoreSF.Mensagem mensagemRetorno = new TalberiaCoreSF.Mensagem();
            count = 0;
            try
            {
                // The count stays 0 when the query fails.
                count = RpsCodigoVerificacaoViewList.GetCount(filter);
            }
            catch (Exception exc)
            {
                TalberiaCoreSF.ExceptionHandlerBlock.CatchGetBlock(exc, ref mensagemRetorno);
            }

            return mensagemRetorno;

        }
        #endregion

        #endregion


        #endregion
    }
}
