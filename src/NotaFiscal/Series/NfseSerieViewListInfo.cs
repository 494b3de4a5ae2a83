/*
 * Loads read-only rows of dbo.Fiscal_Series_View into a CSLA read-only list, optionally filtered,
 * sorted and paged, and reports how many rows the whole query would return. Each static Get
 * overload ends in the four-argument Get, which hands a FilterCriteria to DataPortal_Fetch.
 * ExecuteFetch builds the SQL text, turns each row into an NfseSerieViewChildInfo and then sets
 * _totalRowCount, calling GetCount for a second query when a page comes back full. GetId and
 * GetCount are separate commands that each open their own connection, and the Try* methods wrap
 * the getters, turning exceptions into Mensagem results.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Csla;
using Csla.Core;
using Csla.Data;
using CoreLibrary;
using Mensagens;
using TalberiaCoreSF;
using TalberiaCsla;

namespace FiscalLibrary.NotaFiscal.Series
{
    [Serializable()]
    public class NfseSerieViewListInfo : ReadOnlyListBase<NfseSerieViewListInfo, NfseSerieViewChildInfo>, IReportTotalRowCount
    {
        #region Factory Methods

        private NfseSerieViewListInfo()
        {
            /* require use of factory method */
        }

        public static NfseSerieViewListInfo Get(string filter)
        {
            return NfseSerieViewListInfo.Get(filter, String.Empty);
        }

        /// <summary>
        /// Row range 0,0 turns paging off, so every row matching the filter is loaded.
        /// </summary>
        public static NfseSerieViewListInfo Get(string filter, string sortOrder)
        {
            return NfseSerieViewListInfo.Get(filter, sortOrder, 0, 0);
        }

        public static NfseSerieViewListInfo Get(string filter, string sortOrder, int rowStart, int rowEnd)
        {
            // The sort text goes through FilterParser.Parse, and the total row count is always
            // requested on this path.
            return DataPortal.Fetch<NfseSerieViewListInfo>(new FilterCriteria(filter, FilterParser.Parse(sortOrder), rowStart, rowEnd, true));
        }

        public static NfseSerieViewListInfo GetById(Guid id)
        {
            // Looks up one row by Id but still returns a list; FindBy or the first item reaches
            // the row.
            return Get(FilterParser.Format("Id = '{0}'", id.ToString()));
        }

        /// <summary>
        /// Returns the Id in the first column of the first row the filter matches, or Guid.Empty
        /// when none matches.
        /// </summary>
        public static Guid GetId(string filter)
        {
            return DataPortal.Execute<GetIdCommand>(new GetIdCommand(filter)).Id;
        }

        public static int GetCount(string filter)
        {
            return DataPortal.Execute<GetCountCommand>(new GetCountCommand(filter)).Count;
        }

        /// <summary>
        /// Wraps this list in a sortable view over the same items rather than a separate list of
        /// them.
        /// </summary>
        public SortedBindingList<NfseSerieViewChildInfo> GetSortedList()
        {
            return new SortedBindingList<NfseSerieViewChildInfo>(this);
        }

        #endregion

        #region Server-side code

        [Serializable()]
        private class FilterCriteria
        {
            public string Filter = String.Empty;
            public string SortOrder = String.Empty;
            public int RowStart;
            public int RowEnd;
            /// <summary>
            /// When true, a full page triggers a second count query so TotalRowCount reflects the
            /// whole result, not just the page.
            /// </summary>
            public bool RetrieveTotalRowCount;

            public FilterCriteria(string filter, string sortOrder, int rowStart, int rowEnd, bool retrieveTotalRowCount)
            {
                this.Filter = filter;
                this.SortOrder = sortOrder;
                this.RowStart = rowStart;
                this.RowEnd = rowEnd;
                this.RetrieveTotalRowCount = retrieveTotalRowCount;
            }

        }

        [Serializable()]
        private class GetCountCommand : CommandBase
        {
            private int _count;

            private string _filter = String.Empty;

            public int Count
            {
                get { return _count; }
            }

            public GetCountCommand(string filter)
            {
                this._filter = filter;
            }

            protected override void DataPortal_Execute()
            {
                using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
                {
                    try
                    {
                        cn.Open();
                    }
                    catch (Exception ex)
                    {
                        throw new DatabaseConnectionException(cn.SqlConnection, ex);
                    }

                    using (OtmSqlCommand cm = cn.CreateCommand())
                    {
                        string sqlText = "SELECT count(*) FROM dbo.Fiscal_Series_View WITH (NOLOCK)";

                        // An empty filter adds no WHERE clause, so every row in the view is
                        // counted.
                        if (this._filter != String.Empty)
                        {
                            sqlText += " WHERE " + this._filter;
                        }

                        cm.CommandType = CommandType.Text;
                        cm.CommandText = sqlText;

                        object obj = cm.ExecuteScalar();

                        // count(*) comes back as an int, so the cast holds; a null result leaves
                        // _count at 0.
                        if (obj != null)
                        {
                            this._count = (int)obj;
                        }
                    }
                }
            }

        }

        [Serializable()]
        private class GetIdCommand : CommandBase
        {
            private Guid _id = Guid.Empty;

            private string _filter;

            public Guid Id
            {
                get { return _id; }
            }

            public GetIdCommand(string filter)
            {
                this._filter = filter;
            }

            protected override void DataPortal_Execute()
            {
                using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
                {
                    try
                    {
                        cn.Open();
                    }
                    catch (Exception ex)
                    {
                        throw new DatabaseConnectionException(cn.SqlConnection, ex);
                    }

                    using (OtmSqlCommand cm = cn.CreateCommand())
                    {
                        string sqlText = "SELECT Id FROM dbo.Fiscal_Series_View WITH (NOLOCK)";

                        if (this._filter != String.Empty)
                        {
                            sqlText += " WHERE " + this._filter;
                        }

                        cm.CommandType = CommandType.Text;
                        cm.CommandText = sqlText;

                        // ExecuteScalar yields the first column of the first row, so with several
                        // matches only one Id comes back, and with none _id stays Guid.Empty.
                        object obj = cm.ExecuteScalar();

                        if (obj != null)
                        {
                            this._id = (Guid)obj;
                        }
                    }
                }
            }

        }

        private void DataPortal_Fetch(FilterCriteria criteria)
        {
            // Loading needs the list writable and its change events silenced; both flags are
            // restored after the connection is disposed.
            this.RaiseListChangedEvents = false;
            this.IsReadOnly = false;

            using(OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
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

            this.IsReadOnly = true;
            this.RaiseListChangedEvents = true;
        }

        private void ExecuteFetch(OtmSqlConnection cn, FilterCriteria criteria)
        {
            string sqlWhere = String.Empty;

            if (criteria.Filter != String.Empty)
            {
                sqlWhere = " WHERE " + criteria.Filter;
            }

            string sqlOrder = String.Empty;

            if (criteria.SortOrder != String.Empty)
            {
                sqlOrder = " ORDER BY " + criteria.SortOrder;
            }

            string sqlText = String.Empty;

            // RowEnd of 0 or less disables paging; RowStart 1 uses a plain TOP, and any other
            // start numbers rows with ROW_NUMBER. Example: RowStart 11, RowEnd 20 keeps rows 11 to
            // 20, and TOP 20 is only an upper bound since at most 10 rows match.
            if (criteria.RowEnd > 0)
            {
                if (criteria.RowStart == 1)
                {
                    sqlText = String.Format("SELECT TOP {0} * FROM dbo.Fiscal_Series_View WITH (NOLOCK) {1}{2}",
                        criteria.RowEnd, sqlWhere, sqlOrder);
                }
                else
                {
                    // ROW_NUMBER requires an ORDER BY, so without a sort order it uses ORDER BY
                    // (SELECT NULL), which numbers rows in no defined order.
                    sqlText = String.Format("SELECT TOP {3} * FROM (SELECT ROW_NUMBER() OVER ({0}) AS Row, * FROM dbo.Fiscal_Series_View WITH (NOLOCK) {1}) as Result WHERE Row >= {2} AND Row <= {3} ORDER BY Row",
                        (sqlOrder != string.Empty ? sqlOrder : " ORDER BY (SELECT NULL)"), sqlWhere, criteria.RowStart, criteria.RowEnd);
                }
            }
            else
            {
                // Unpaged read of every matching row, sorted only when a sort order was given.
                sqlText = String.Format("SELECT * FROM dbo.Fiscal_Series_View WITH (NOLOCK) {0}{1}",
                    sqlWhere, sqlOrder);
            }

            using (OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.Text;
                cm.CommandText = sqlText;

                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    while (dr.Read())
                    {
                        // Each row becomes a child built from the reader's current position.
                        this.Add(NfseSerieViewChildInfo.Get(dr));
                    }
                }
            }

            // Unpaged reads keep the loaded count as the total.
            this._totalRowCount = this.Count;

            // With RowStart 11 and RowEnd 20: 10 rows back means a full page, so the total comes
            // from GetCount over the same filter; 4 rows back means the last page, so the total is
            // 4 + 11 - 1 = 14 without another query.
            if (criteria.RowStart > 0 && criteria.RowEnd > 0)
            {
                if ((criteria.RowEnd - criteria.RowStart + 1) == this.Count)
                {
                    if (criteria.RetrieveTotalRowCount)
                    {
                        // GetCount runs a separate command on its own connection while this
                        // fetch's connection is still open.
                        this._totalRowCount = GetCount(criteria.Filter);
                    }
                }
                else
                {
                    this._totalRowCount = this.Count + criteria.RowStart - 1;
                }
            }
        }

        #endregion

        #region Metodos de Pesquisa

        /// <summary>
        /// Linear scan over the loaded rows; an id not in the list throws ArgumentException instead
        /// of returning null.
        /// </summary>
        public NfseSerieViewChildInfo FindBy(Guid id)
        {
            foreach (NfseSerieViewChildInfo item in this)
            {
                if (item.Id.Equals(id))
                {
                    return item;
                }
            }
            throw new ArgumentException("Elemento não encontrado na lista");
        }

        #endregion

        #region Implementa flag de total de linhas no banco de dados

        /// <summary>
        /// Set only by ExecuteFetch, where paging decides whether it is the loaded count, a
        /// computed total or a second count query.
        /// </summary>
        private int _totalRowCount;

        public int TotalRowCount
        {
            get { return _totalRowCount; }
        }

        #endregion

        #region TryGet

        /// <summary>
        /// Each TryGet leaves businessObject null when the fetch throws and returns the message
        /// from CatchGetBlock; otherwise it returns the initial Mensagem.
        /// </summary>
        public static Mensagem TryGet(string filter, out NfseSerieViewListInfo businessObject)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = NfseSerieViewListInfo.Get(filter);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref msg);
            }

            return msg;
        }

        public static Mensagem TryGet(string filter, string sortOrder, out NfseSerieViewListInfo businessObject)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = NfseSerieViewListInfo.Get(filter, sortOrder);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref msg);
            }

            return msg;
        }

        public static Mensagem TryGet(string filter, string sortOrder, int rowStart, int rowEnd, out NfseSerieViewListInfo businessObject)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = NfseSerieViewListInfo.Get(filter, sortOrder, rowStart, rowEnd);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref msg);
            }

            return msg;
        }

        public static Mensagem TryGetById(Guid id, out NfseSerieViewListInfo businessObject)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = NfseSerieViewListInfo.GetById(id);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref msg);
            }

            return msg;
        }

        public static Mensagem TryGetByUnidadeOrganizacional(Guid unidadeOrganizacionalId, out NfseSerieViewListInfo businessObject)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;

            try
            {
                // Filters on Principal_UnidadesOrganizacionaisId, with no sort order or paging.
                businessObject = NfseSerieViewListInfo.Get(FilterParser.Format("Principal_UnidadesOrganizacionaisId = '{0}'", unidadeOrganizacionalId));
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref msg);
            }

            return msg;
        }

        public static Mensagem TryGetCount(string filter, out int count)
        {
            Mensagem msg = new Mensagem();
            // count stays 0 when the command throws, and the failure is reported only through the
            // returned message.
            count = 0;

            try
            {
                count = NfseSerieViewListInfo.GetCount(filter);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref msg);
            }

            return msg;
        }

        #endregion

    }
}
