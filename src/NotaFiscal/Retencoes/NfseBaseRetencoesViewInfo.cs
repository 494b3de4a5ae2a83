/*
 * Loads read-only rows of retention amounts (services, net value, PIS, COFINS, CSLL, IR) from the
 * view dbo.Fiscal_BaseRetencoes_View. The static Get overloads build a FilterCriteria and pass it
 * through DataPortal.Fetch to DataPortal_Fetch. That method opens a connection and hands off to
 * ExecuteFetch, which builds the SELECT from the raw filter, sort and row range, adds one child
 * per reader row and works out TotalRowCount. GetCount and GetId run their own count or Id query
 * through command objects. The Try methods wrap the getters so that a failure comes back as a
 * Mensagem instead of an exception, with the out value left null.
 */
using System;
using System.Text;
using Csla;
using Csla.Core;
using Csla.Data;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using CoreLibrary;
using TalberiaCsla;
using Mensagens;
using TalberiaCoreSF;

namespace FiscalLibrary.NotaFiscal.Retencoes
{
    /// <summary>
    /// Immutable snapshot of one view row, built only by the list through Get(SafeDataReader), so
    /// its fields are set once in FetchObject and afterwards only read through the getters.
    /// </summary>
    [Serializable]
    public class NfseBaseRetencaoViewChildInfo : ReadOnlyBase<NfseBaseRetencaoViewChildInfo>
    {
        [DataObjectField(true, false)]
        public Guid Id
        {
            get { return _id; }
        }

        public Guid NfseId
        {
            get { return _nfseId; }
        }

        public Guid NfseBaseId
        {
            get { return _nfseBaseId; }
        }

        public string BaseNfseNumero
        {
            get { return _baseNfseNumero; }
        }

        public string BaseRpsSerie
        {
            get { return _baseRpsSerie; }
        }

        public int BaseRpsNumero
        {
            get { return _baseRpsNumero; }
        }

        public decimal ValorServicos
        {
            get { return _valorServicos; }
        }

        public decimal ValorLiquidoNfse
        {
            get { return _valorLiquidoNfse; }
        }

        public decimal ValorPis
        {
            get { return _valorPis; }
        }

        public decimal ValorCofins
        {
            get { return _valorCofins; }
        }

        public decimal ValorCsll
        {
            get { return _valorCsll; }
        }

        public decimal ValorIr
        {
            get { return _valorIr; }
        }

        public string PrestadorCnpj
        {
            get { return _prestadorCnpj; }
        }

        #region Private fields
        /// <summary>
        /// These defaults are overwritten when FetchObject runs, and the only constructor calls
        /// Fetch, so a built instance holds the values of a reader row.
        /// </summary>
        private Guid _id = Guid.Empty;
        private Guid _nfseId = Guid.Empty;
        private Guid _nfseBaseId = Guid.Empty;
        private string _baseNfseNumero = String.Empty;
        private string _baseRpsSerie = String.Empty;
        private int _baseRpsNumero;
        private decimal _valorServicos;
        private decimal _valorLiquidoNfse;
        private decimal _valorPis;
        private decimal _valorCofins;
        private decimal _valorCsll;
        private decimal _valorIr;
        private string _prestadorCnpj = String.Empty;
        #endregion
        #region  Factory Methods
        /// <summary>
        /// Private so rows come only from the internal Get factory, which expects the reader to be
        /// already positioned on a row by the caller's Read loop.
        /// </summary>
        private NfseBaseRetencaoViewChildInfo(SafeDataReader dr)
        {
            Fetch(dr);
        }

        internal static NfseBaseRetencaoViewChildInfo Get(SafeDataReader dr)
        {
            return new NfseBaseRetencaoViewChildInfo(dr);
        }
        #endregion

        #region Framework Overrides
        /// <summary>
        /// Supplies the view's Id column as the identity value the framework uses for this object.
        /// </summary>
        protected override object GetIdValue()
        {
            return _id;
        }
        #endregion

        #region Data Access
        private void Fetch(SafeDataReader dr)
        {
            FetchObject(dr);
            FetchChildren(dr);
        }

        /// <summary>
        /// Reads each column by name from the current row; any failure, such as a missing column or
        /// a wrong type, is rethrown wrapped in DataReaderException, so callers see one exception
        /// kind for reader problems.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            try
            {
                _id = dr.GetGuid("Id");
                _nfseId = dr.GetGuid("NfseId");
                _nfseBaseId = dr.GetGuid("NfseBaseId");
                _baseNfseNumero = dr.GetString("BaseNfseNumero");
                _baseRpsSerie = dr.GetString("BaseRpsSerie");
                _baseRpsNumero = dr.GetInt32("BaseRpsNumero");
                _valorServicos = dr.GetDecimal("ValorServicos");
                _valorLiquidoNfse = dr.GetDecimal("ValorLiquidoNfse");
                _valorPis = dr.GetDecimal("ValorPis");
                _valorCofins = dr.GetDecimal("ValorCofins");
                _valorCsll = dr.GetDecimal("ValorCsll");
                _valorIr = dr.GetDecimal("ValorIr");
                _prestadorCnpj = dr.GetString("PrestadorCnpj");
            }
            catch (Exception e)
            {
                throw new DataReaderException(e); 
            }
        }

        private void FetchChildren(SafeDataReader dr)
        {
        }
        #endregion
    }
    /// <summary>
    /// Read-only list of view rows that also reports, through IReportTotalRowCount, the full number
    /// of matches behind a paged fetch.
    /// </summary>
    [Serializable]
    public class NfseBaseRetencaoViewListInfo : ReadOnlyListBase<NfseBaseRetencaoViewListInfo, NfseBaseRetencaoViewChildInfo>, Csla.Core.IReportTotalRowCount
    {
        #region Private Fields
        /// <summary>
        /// Set by ExecuteFetch after each load; stays 0 on a list that was never fetched.
        /// </summary>
        private int _totalRowCount = 0;
        #endregion

        #region Factory Methods
        private NfseBaseRetencaoViewListInfo()
        {
        }

        /// <summary>
        /// With no sort and rowStart and rowEnd both 0, ExecuteFetch takes the unpaged branch and
        /// returns every matching row.
        /// </summary>
        public static NfseBaseRetencaoViewListInfo Get(string filter)
        {
            return Get(filter, String.Empty);
        }

        public static NfseBaseRetencaoViewListInfo Get(string filter, string sortOrder)
        {
            return Get(filter, sortOrder, 0, 0);
        }

        public static NfseBaseRetencaoViewListInfo Get(string filter, string sortOrder, int rowStart, int rowEnd)
        {
            // The sort order goes through FilterParser.Parse before it is stored in the criteria,
            // and the criteria always ask for the total count, so a full page triggers an extra
            // count query.
            return DataPortal.Fetch<NfseBaseRetencaoViewListInfo>(new FilterCriteria(filter, FilterParser.Parse(sortOrder), rowStart, rowEnd, true));
        }

        public static NfseBaseRetencaoViewListInfo GetById(Guid id)
        {
            // Builds an Id equality filter; the result is still a list, empty when no row has that
            // Id.
            return Get(FilterParser.Format("Id = '{0}'", id.ToString()));
        }

        public static Guid GetId(string filter)
        {
            // Returns Guid.Empty when the query yields no value.
            return DataPortal.Execute<GetIdCommand>(new GetIdCommand(filter)).Id;
        }

        public static int GetCount(string filter)
        {
            return DataPortal.Execute<GetCountCommand>(new GetCountCommand(filter)).Count;
        }


        /// <summary>
        /// Returns a new SortedBindingList built over this list, for sortable data binding.
        /// </summary>
        public SortedBindingList<NfseBaseRetencaoViewChildInfo> GetSortedList()
        {
            return new SortedBindingList<NfseBaseRetencaoViewChildInfo>(this);
        }
        #endregion
        #region Data Access
        /// <summary>
        /// Carries the fetch arguments across the data portal, hence Serializable; Filter and
        /// SortOrder are appended to the SQL text as they stand.
        /// </summary>
        [Serializable()]
        private class FilterCriteria
        {
            public string Filter = String.Empty;
            public string SortOrder = String.Empty;
            public int RowStart;
            public int RowEnd;
            /// <summary>
            /// When true and a full page comes back, ExecuteFetch runs GetCount to learn the real
            /// total.
            /// </summary>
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
        [Serializable()]
        private class GetCountCommand : CommandBase
        {
            private string _filter = String.Empty;
            private int _count;

            public int Count
            {
                get { return _count; }
            }

            public GetCountCommand(string filter)
            {
                _filter = filter;
            }

            /// <summary>
            /// Opens its own connection, wrapping any open failure in DatabaseConnectionException,
            /// then counts the view rows that match the filter; an empty filter counts the whole
            /// view.
            /// </summary>
            protected override void DataPortal_Execute()
            {
                using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
                {
                    try
                    {
                        cn.Open();
                    }
                    catch (Exception e)
                    {
                        throw new DatabaseConnectionException(cn.SqlConnection, e);
                    }
                    using (OtmSqlCommand cmd = cn.CreateCommand())
                    {
                        string sqlCommandCountText = "SELECT count(*) FROM dbo.Fiscal_BaseRetencoes_View WITH (NOLOCK)";
                        if (_filter != String.Empty)
                        {
                            sqlCommandCountText += " WHERE " + _filter;
                        }

                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = sqlCommandCountText;
                        object result = cmd.ExecuteScalar();
                        if (result != null)
                        {
                            // SQL Server returns count(*) as int, so the unboxing cast matches the
                            // scalar's type.
                            _count = (int)result;
                        }
                    }
                }
            }
        }
        [Serializable()]
        private class GetIdCommand : CommandBase
        {
            private string _filter;
            private Guid _id = Guid.Empty;

            public Guid Id
            {
                get { return _id; }
            }

            public GetIdCommand(string filter)
            {
                _filter = filter;
            }

            /// <summary>
            /// Same connection pattern as GetCountCommand; ExecuteScalar yields the Id of the first
            /// row returned, and with several matches the query has no ORDER BY, so which row comes
            /// first is not fixed.
            /// </summary>
            protected override void DataPortal_Execute()
            {
                using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
                {
                    try
                    {
                        cn.Open();
                    }
                    catch (Exception e)
                    {
                        throw new DatabaseConnectionException(cn.SqlConnection, e);
                    }
                    using (OtmSqlCommand cmd = cn.CreateCommand())
                    {
                        string sqlCommandCountText = "SELECT Id FROM dbo.Fiscal_BaseRetencoes_View WITH (NOLOCK)";
                        if (_filter != String.Empty)
                        {
                            sqlCommandCountText += " WHERE " + _filter;
                        }

                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = sqlCommandCountText;
                        object result = cmd.ExecuteScalar();
                        // When there is no value to read, Id keeps Guid.Empty.
                        if (result != null)
                        {
                            _id = (Guid)result;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Called by the data portal for Fetch; list-changed events are turned off and the list is
        /// made writable so ExecuteFetch can Add rows, then both are restored so callers receive a
        /// read-only list.
        /// </summary>
        private void DataPortal_Fetch(FilterCriteria criteria)
        {
            RaiseListChangedEvents = false;
            IsReadOnly = false;

            using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
            {
                try
                {
                    cn.Open();
                }
                catch (Exception e)
                {
                    throw new DatabaseConnectionException(cn.SqlConnection, e);
                }

                ExecuteFetch(cn, criteria);
            }
            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }

        private void ExecuteFetch(OtmSqlConnection cn, FilterCriteria criteria)
        {
            // Filter and sort text are spliced in as given, so they must already be valid SQL for
            // the view's columns.
            string sqlWhereClause = string.Empty;
            if (criteria.Filter != String.Empty)
            {
                sqlWhereClause = " WHERE " + criteria.Filter;
            }

            string sqlOrderByClause = String.Empty;
            if (criteria.SortOrder != String.Empty)
            {
                sqlOrderByClause = " ORDER BY " + criteria.SortOrder;
            }

            string sqlCommandText = String.Empty;

            // A positive RowEnd selects paging; RowEnd 0, the value the shorter Get overloads
            // pass, loads everything.
            if (criteria.RowEnd > 0)
            {
                // The first page needs no row numbering: rows 1 to 20 are simply TOP 20 under the
                // same WHERE and ORDER BY.
                if (criteria.RowStart == 1)
                {
                    sqlCommandText = string.Format("SELECT TOP {0} * FROM dbo.Fiscal_BaseRetencoes_View WITH (NOLOCK) {1}{2}", criteria.RowEnd, sqlWhereClause, sqlOrderByClause);
                }
                else
                {
                    // Later pages number the filtered rows with ROW_NUMBER and keep only the
                    // window, so RowStart 21 and RowEnd 40 keep Row 21 to 40. ROW_NUMBER needs an
                    // ORDER BY, so without a sort order ORDER BY (SELECT NULL) is used and the row
                    // order is then not fixed. Each returned row also carries the extra Row
                    // column.
                    sqlCommandText = string.Format("SELECT TOP {3} * FROM (SELECT ROW_NUMBER() OVER ({0}) AS Row, * FROM dbo.Fiscal_BaseRetencoes_View WITH (NOLOCK) {1}) as Result WHERE Row >= {2} AND Row <= {3} ORDER BY Row", (sqlOrderByClause != string.Empty ? sqlOrderByClause : " ORDER BY (SELECT NULL)"), sqlWhereClause, criteria.RowStart, criteria.RowEnd);
                }
            }
            else
            {
                sqlCommandText = string.Format("SELECT * FROM dbo.Fiscal_BaseRetencoes_View WITH (NOLOCK) {0}{1}", sqlWhereClause, sqlOrderByClause);
            }

            using (OtmSqlCommand cmd = cn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sqlCommandText;
                using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
                {
                    while (dr.Read())
                    {
                        this.Add(NfseBaseRetencaoViewChildInfo.Get(dr));
                    }
                }
            }

            // Unpaged fetches, and any with RowStart or RowEnd at 0, report just the number of
            // rows loaded.
            _totalRowCount = this.Count;
            if (criteria.RowStart > 0 && criteria.RowEnd > 0)
            {
                // A full page means more rows may follow, so the real total comes from GetCount;
                // for example, RowStart 21 and RowEnd 40 with 20 rows returned runs the count
                // query.
                if (((criteria.RowEnd - criteria.RowStart) + 1) == this.Count)
                {
                    if (criteria.RetrieveTotalRowCount)
                        _totalRowCount = GetCount(criteria.Filter);
                }
                else
                {
                    // A short page is taken as the last one, so the total is the rows before it
                    // plus those loaded: RowStart 21 with 7 rows gives 7 + 20 = 27.
                    _totalRowCount = this.Count + (criteria.RowStart - 1);
                }
            }
        }
        #endregion
        #region Find Methods

        /// <summary>
        /// Linear search by Id; when no row has that Id it throws ArgumentException instead of
        /// returning null.
        /// </summary>
        public NfseBaseRetencaoViewChildInfo FindBy(Guid id)
        {
            foreach (NfseBaseRetencaoViewChildInfo item in this)
            {
                if (item.Id.Equals(id))
                {
                    return item;
                }
            }
            throw new ArgumentException("Elemento não encontrado na lista");
        }
        #endregion
        #region IReportTotalRowCount Members

        public int TotalRowCount
        {
            get { return _totalRowCount; }
        }
        #endregion
        #region Try's

        /// <summary>
        /// Each Try method calls the matching getter, lets ExceptionHandlerBlock.CatchGetBlock
        /// record any exception in the returned Mensagem, and leaves the out value null on failure,
        /// so callers must check the message before they use the list.
        /// </summary>
        public static Mensagem TryGet(string filter, out NfseBaseRetencaoViewListInfo businessObject)
        {
            Mensagem mensagemRetorno = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = Get(filter);
            }
            catch (Exception e)
            {
                ExceptionHandlerBlock.CatchGetBlock(e, ref mensagemRetorno);
            }
            return mensagemRetorno;
        }

        public static Mensagem TryGet(string filter, string sortOrder, out NfseBaseRetencaoViewListInfo businessObject)
        {
            Mensagem mensagemRetorno = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = Get(filter, sortOrder);
            }
            catch (Exception e)
            {
                ExceptionHandlerBlock.CatchGetBlock(e, ref mensagemRetorno);
            }
            return mensagemRetorno;
        }

        public static Mensagem TryGet(string filter, string sortOrder, int rowStart, int rowEnd, out NfseBaseRetencaoViewListInfo businessObject)
        {
            Mensagem mensagemRetorno = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = Get(filter, sortOrder, rowStart, rowEnd);
            }
            catch (Exception e)
            {
                ExceptionHandlerBlock.CatchGetBlock(e, ref mensagemRetorno);
            }
            return mensagemRetorno;
        }

        public static Mensagem TryGetById(Guid id, out NfseBaseRetencaoViewListInfo businessObject)
        {
            Mensagem mensagemRetorno = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = GetById(id);
            }
            catch (Exception e)
            {
                ExceptionHandlerBlock.CatchGetBlock(e, ref mensagemRetorno);
            }
            return mensagemRetorno;
        }

        /// <summary>
        /// On failure count stays 0, which cannot be told apart from an empty match without looking
        /// at the message.
        /// </summary>
        public static Mensagem TryGetCount(string filter, out int count)
        {
            Mensagem mensagemRetorno = new Mensagem();
            count = 0;

            try
            {
                count = GetCount(filter);
            }
            catch (Exception e)
            {
                ExceptionHandlerBlock.CatchGetBlock(e, ref mensagemRetorno);
            }
            return mensagemRetorno;
        }

        #endregion

        #region Metodos Extra
        /// <summary>
        /// Filters by NfseId and goes through TryGet, so it returns a Mensagem rather than
        /// throwing.
        /// </summary>
        public static Mensagem GetByNfseId(System.Guid nfseId, out NfseBaseRetencaoViewListInfo viewListInfo)
        {
            viewListInfo = null;
            string criteria = FilterParser.Format("NfseId = '{0}'", nfseId.ToString());
            return TryGet(criteria, out viewListInfo);
        }

        /// <summary>
        /// Uses the same NfseId filter as GetByNfseId, but calls Get directly inside its own
        /// try/catch.
        /// </summary>
        public static Mensagem TryGetByNfseId(System.Guid nfseId, out NfseBaseRetencaoViewListInfo viewListInfo)
        {
            Mensagem mensagemRetorno = new Mensagem();
            viewListInfo = null;

            string criteria = FilterParser.Format("NfseId = '{0}'", nfseId.ToString());

            try
            {
                viewListInfo = Get(criteria);
            }
            catch (Exception e)
            {
                TalberiaCoreSF.ExceptionHandlerBlock.CatchGetBlock(e, ref mensagemRetorno);
            }
            return mensagemRetorno;
        }


        #endregion
    }
}
