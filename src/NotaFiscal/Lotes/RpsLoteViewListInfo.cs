/*
 * Loads read-only rows of the Fiscal_RpsLotes_View database view into a bindable list, either
 * whole or as one page of row numbers, and separately counts rows or picks one Id under the same
 * kind of filter. Every static Get builds a FilterCriteria and hands it to the CSLA data portal,
 * which runs DataPortal_Fetch; that opens a connection and ExecuteFetch composes the SQL text,
 * adds one child per row and works out TotalRowCount. Count and Id lookups go through small
 * command objects that run a scalar query on their own connection. The TryGet family wraps each
 * call and turns a caught exception into a returned Mensagem.
 */
using System;
using System.Data;
using Csla;
using Csla.Core;
using Csla.Data;
using TalberiaCoreSF;
using CoreLibrary;
namespace FiscalLibrary.NotaFiscal.Lotes
{
	[Serializable]
    public class RpsLoteViewListInfo : ReadOnlyListBase<RpsLoteViewListInfo, RpsLoteViewChildInfo>, IReportTotalRowCount
    {
        /// <summary>
        /// Holds the number of rows matching the filter across all pages, as far as the fetch could
        /// work it out; for an unpaged fetch it is simply the loaded count (see ExecuteFetch).
        /// </summary>
        private int _totalRowCount;

        #region Construtor

		/// <summary>
		/// Private, so instances only come from the data portal through the static Get methods.
		/// </summary>
		private RpsLoteViewListInfo()
		{
		}

		#endregion

        #region Gets

        public static RpsLoteViewListInfo Get()
		{
            return Get(string.Empty, string.Empty);
		}

        public static RpsLoteViewListInfo Get(string filter)
        {
            return Get(filter, string.Empty);
        }

		/// <summary>
		/// Zero for both row bounds selects the unpaged query in ExecuteFetch and skips the extra
		/// count query.
		/// </summary>
		public static RpsLoteViewListInfo Get(string filter, string sortOrder)
		{
            return DataPortal.Fetch<RpsLoteViewListInfo>(new FilterCriteria(filter, sortOrder, 0, 0, false));
		}

        /// <summary>
        /// Row bounds are 1-based and inclusive, so rowStart 11 and rowEnd 20 asks for the second
        /// page of ten. A sort order is required because the paged query puts it inside
        /// ROW_NUMBER() OVER, which SQL Server cannot evaluate without an ORDER BY. Passing true
        /// here lets a full page trigger a separate count for TotalRowCount.
        /// </summary>
        public static RpsLoteViewListInfo Get(string filter, string sortOrder, int rowStart, int rowEnd)
        {
            if (rowStart == 0) { throw new Exception("RowStart deve ser maior que 0"); }
            if (rowEnd < rowStart) { throw new Exception("RowEnd deve ser maior que RowStart"); }
            if (sortOrder == string.Empty) { throw new Exception("SortOrder deve ser informado"); }

            return DataPortal.Fetch<RpsLoteViewListInfo>(new FilterCriteria(filter, sortOrder, rowStart, rowEnd, true));
        }

		/// <summary>
		/// Wraps this list in a sortable view over the same items, so a UI can reorder rows without
		/// changing the list itself.
		/// </summary>
		public SortedBindingList<RpsLoteViewChildInfo> GetSortedList()
		{
			return new SortedBindingList<RpsLoteViewChildInfo>(this);
		}
        #endregion

        #region GetCount

        public static int GetCount()
		{
            return GetCount(string.Empty);
        }

        /// <summary>
        /// Runs a separate count(*) over the view; an empty filter counts every row.
        /// </summary>
        public static int GetCount(string filter)
        {
            return DataPortal.Execute<GetCountCommand>(new GetCountCommand(filter)).Count;
        }

        #endregion

        #region GetId

        /// <summary>
        /// Returns the Id from the first row the filter selects, or Guid.Empty when nothing
        /// matches.
        /// </summary>
        public static Guid GetId(string filter)
        {
            return DataPortal.Execute<GetIdCommand>(new GetIdCommand(filter)).Id;
        }

        #endregion

        #region FilterCriteria

        /// <summary>
        /// Carries the fetch parameters across the data portal, hence serializable;
        /// RetrieveTotalRowCount is set to true only by the paged Get.
        /// </summary>
        [Serializable()]
        private class FilterCriteria
        {
            public string Filter = string.Empty;
            public string SortOrder = string.Empty;
            public int RowStart;
            public int RowEnd;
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

        #endregion

        #region DataPortal

        /// <summary>
        /// List change events are silenced and the read-only flag lifted so ExecuteFetch can Add
        /// rows without firing a notification per row; both are restored after the connection is
        /// disposed.
        /// </summary>
        private void DataPortal_Fetch(FilterCriteria criteria)
		{
            this.RaiseListChangedEvents = false;
			IsReadOnly = false;
			using (var cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
			{
				try
				{
					cn.Open();
				}
				catch (Exception ex)
				{
					// A failure to open is rethrown as DatabaseConnectionException carrying the
					// SqlConnection, so callers can tell connection problems apart from query
					// errors.
					throw new DatabaseConnectionException(cn.SqlConnection, ex);
				}
				this.ExecuteFetch(cn, criteria);
			}
			IsReadOnly = true;
            this.RaiseListChangedEvents = true;
		}

        private void ExecuteFetch(OtmSqlConnection cn, FilterCriteria criteria)
        {
            string filter = string.Empty;
            // The filter and sort strings are SQL fragments inserted verbatim after WHERE and
            // ORDER BY; empty strings leave the clause out.
            if (criteria.Filter != string.Empty) filter = " WHERE " + criteria.Filter;

            string sortOrder = string.Empty;
            if (criteria.SortOrder != string.Empty) sortOrder = " ORDER BY " + criteria.SortOrder;

            string selectSql = string.Empty;

            // RowEnd above zero means a page: rows are numbered in sort order inside a subquery,
            // and the outer query keeps Row between RowStart and RowEnd. With RowStart 11 and
            // RowEnd 20 the text ends with WHERE Row >= 11 AND Row <= 20 ORDER BY Row; TOP uses
            // RowEnd, which is never fewer than the rows the range allows.
            if (criteria.RowEnd > 0)
            {
                selectSql = string.Format("SELECT TOP {3} * FROM (SELECT ROW_NUMBER() OVER ({0}) AS Row, * FROM dbo.Fiscal_RpsLotes_View{1}) as Result WHERE Row >= {2} AND Row <= {3} ORDER BY Row",
                        sortOrder, filter, criteria.RowStart, criteria.RowEnd);
            }
            else
            {
                selectSql = string.Format("SELECT * FROM dbo.Fiscal_RpsLotes_View{0}{1}", filter, sortOrder);
            }

            using (var cmd = cn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = selectSql;
                using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                {
                    // Each reader row becomes one child built by RpsLoteViewChildInfo.Get.
                    while (dr.Read()) { this.Add(RpsLoteViewChildInfo.Get(dr)); }
                }
            }

            // Unpaged, the total is just what was loaded. Paged, a full page such as 10 rows for
            // 11..20 means more rows may follow, so the real total is read with GetCount when
            // requested; otherwise it stays 10. A short page marks the end: 4 rows from start 11
            // give 4 + 11 - 1 = 14 rows in all.
            _totalRowCount = this.Count;
            if (criteria.RowStart > 0 && criteria.RowEnd > 0)
            {
                if (((criteria.RowEnd - criteria.RowStart) + 1) == this.Count)
                {
                    if (criteria.RetrieveTotalRowCount) { _totalRowCount = GetCount(criteria.Filter); }
                }
                else
                {
                    _totalRowCount = this.Count + criteria.RowStart - 1;
                }
            }
        }

        #endregion

        #region TotalRowCount

        public int TotalRowCount
        {
            get { return _totalRowCount; }
        }

        #endregion

        #region GetCountCommand

        [Serializable()]
        private class GetCountCommand : CommandBase
        {
            private int _count;
            public int Count { get { return _count; } }

            private string _filter = string.Empty;

            public GetCountCommand(string filter) { _filter = filter; }

            /// <summary>
            /// Runs on the data portal with its own connection and uses the same filter text as a
            /// fetch, so the count matches the rows the pages draw from.
            /// </summary>
            protected override void DataPortal_Execute()
            {
                using (var cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
                {
                    try { cn.Open(); }
                    catch (Exception ex) { throw new DatabaseConnectionException(cn.SqlConnection, ex); }

                    using (var cmd = cn.CreateCommand())
                    {
                        var sql =  "SELECT count(*) FROM dbo.Fiscal_RpsLotes_View";

                        if (_filter != string.Empty) { sql += " WHERE " + _filter; }

                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = sql;
                        
                        object result = cmd.ExecuteScalar();
                        // count(*) comes back as a SQL int, so the cast to int holds; a null
                        // result leaves the count at 0.
                        if (result != null) { _count = (int)result; }
                    }
                }
           }
       }

        #endregion

        #region GetIdCommand

        [Serializable()]
        private class GetIdCommand : CommandBase
        {
            public Guid Id { get { return _id; } }
            private Guid _id = Guid.Empty;

            private string _filter = string.Empty;

            public GetIdCommand(string filter) { _filter = filter; }

            /// <summary>
            /// ExecuteScalar reads the first column of the first row, so when the filter matches
            /// several lots only one Id comes back, in no stated order.
            /// </summary>
            protected override void DataPortal_Execute()
            {
                using (var cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
                {
                    try { cn.Open(); }
                    catch (Exception ex) { throw new DatabaseConnectionException(cn.SqlConnection, ex); }

                    using (var cmd = cn.CreateCommand())
                    {
                        var sql = "SELECT Id FROM dbo.Fiscal_RpsLotes_View";

                        if (_filter != string.Empty) { sql += " WHERE " + _filter; }

                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = sql;

                        object result = cmd.ExecuteScalar();
                        // With no matching row the result is null and _id stays Guid.Empty.
                        if (result != null) { _id = (Guid)result; }
                    }
                }
            }
        }

        #endregion

        #region TryGets

        /// <summary>
        /// Each TryGet mirrors a Get but catches its exception: the out list is then null and the
        /// returned Mensagem is filled by ExceptionHandlerBlock.CatchGetBlock; on success the
        /// Mensagem is the freshly created one.
        /// </summary>
        public static Mensagem TryGet(out RpsLoteViewListInfo businessObject)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = Get();
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref msg);
            }

            return msg;
        }

        public static Mensagem TryGet(string filter, out RpsLoteViewListInfo businessObject)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = Get(filter);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref msg);
            }
            return msg;
        }

        public static Mensagem TryGet(string filter, string sortOrder, out RpsLoteViewListInfo businessObject)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = Get(filter, sortOrder);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref msg);
            }
            return msg;
        }

        public static Mensagem TryGet(string filter, string sortOrder, int rowStart, int rowEnd, out RpsLoteViewListInfo businessObject)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = Get(filter, sortOrder, rowStart, rowEnd);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref msg);
            }
            return msg;
        }

        /// <summary>
        /// The count is 0 both when nothing matches and when the query fails, so only the Mensagem
        /// tells the two apart.
        /// </summary>
        public static Mensagem TryGetCount(out int count)
        {
            Mensagem msg = new Mensagem();
            count = 0;

            try
            {
                count = GetCount();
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
            count = 0;

            try
            {
                count = GetCount(filter);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref msg);
            }
            return msg;
        }

        /// <summary>
        /// Takes a filter, not an Id, and returns the Id that filter selects, or Guid.Empty on no
        /// match or failure.
        /// </summary>
        public static Mensagem TryGetById(string filter, out Guid id)
        {
            Mensagem msg = new Mensagem();
            id = Guid.Empty;

            try
            {
                id = GetId(filter);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref msg);
            }
            return msg;
        }

        #endregion

        #region ObterLotesPorStatus

        /// <summary>
        /// Lists the lots of one organizational unit in one status, ordered by NumeroLote ascending
        /// and unpaged; RpsLoteStatusRegistroListValue.GetKey turns the status into its stored key,
        /// and both values are quoted into the filter text.
        /// </summary>
        public static Mensagem ObterLotesPorStatus(RpsLoteStatusRegistro status, Guid unidadeOrganizacionalId, out RpsLoteViewListInfo businessList)
        {
            return TryGet(string.Format("StatusRegistro='{0}' AND UnidadeOrganizacionalId='{1}'", RpsLoteStatusRegistroListValue.GetKey(status), unidadeOrganizacionalId), "NumeroLote ASC", out businessList);
        }

        #endregion
    }
}
