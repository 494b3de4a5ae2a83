/*
 * Loads a read-only, optionally paged list of ContatoDadoFiscalViewChildInfo rows from
 * dbo.Financeiro_ContatosDadosFiscais_View through the CSLA data portal. The static Get overloads
 * all lead to one that packs the filter, the parsed sort order and the row range into a
 * FilterCriteria. DataPortal_Fetch opens a connection, and ExecuteFetch then builds the SELECT
 * text, adds one child per reader row and computes TotalRowCount. GetCountCommand and GetIdCommand
 * run their own count(*) and Id queries over the same view with the same filter text, and
 * ExecuteFetch reuses the count for full pages. The TryGet methods wrap the getters and return a
 * Mensagem instead of letting exceptions escape.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using TalberiaCsla;
using Talberia;
using CoreLibrary;
using TalberiaCoreSF;

namespace FiscalLibrary.ContatosDadosFiscais
{
    /// <summary>
    /// ContatoDadoFiscalViewListInfo (ReadOnlyListObject).<br/>
    /// This is a generated <see cref="ContatoDadoFiscalViewListInfo"/> business object.
    /// </summary>
    [Serializable()]
    public class ContatoDadoFiscalViewListInfo : Csla.ReadOnlyListBase<ContatoDadoFiscalViewListInfo, ContatoDadoFiscalViewChildInfo>, Csla.Core.IReportTotalRowCount
    {
        #region Business Methods
        
        /// <summary>
        /// Format DataPortal_Fetch Criteria
        /// </summary>
        [Serializable()]
        private class FilterCriteria
        {
            /// <summary>
            /// Raw WHERE text without the keyword. ExecuteFetch prepends " WHERE " only when it is
            /// not empty, and GetCount receives it unchanged to compute the total.
            /// </summary>
            public string Filter = string.Empty;
            /// <summary>
            /// Already passed through FilterParser.Parse by Get. ExecuteFetch prepends " ORDER BY "
            /// when it is not empty, and the same clause also becomes the ROW_NUMBER window order.
            /// </summary>
            public string SortOrder = string.Empty;
            /// <summary>
            /// RowStart and RowEnd are 1-based inclusive row numbers; a RowEnd of 0 means no paging
            /// and fetches every matching row.
            /// </summary>
            public int RowStart;
            public int RowEnd;
            /// <summary>
            /// Matters only for full pages: when it is set, ExecuteFetch runs a separate count
            /// query to fill TotalRowCount. Get always passes true.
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

        /// <summary>
        /// Value reported by TotalRowCount. It is set at the end of ExecuteFetch and can be larger
        /// than Count when paging.
        /// </summary>
        private int _totalRowCount = 0;

        #endregion
        
        #region Factory Methods

        /// <summary>
        /// Private, so lists come only from the static Get overloads through the data portal.
        /// </summary>
        private ContatoDadoFiscalViewListInfo()
        { /* Require use of factory methods */ }

        /// <summary>
        /// Get a list of <see cref="ContatoDadoFiscalViewChildInfo"/> filtered, ordered and paged.
        /// </summary>
        /// <param name="filter">Records Criteria (sql)</param>
        public static ContatoDadoFiscalViewListInfo Get(string filter)
        {
            return Get(filter, string.Empty);
        }

        /// <summary>
        /// Get a list of <see cref="ContatoDadoFiscalViewChildInfo"/> filtered, ordered and paged.
        /// </summary>
        /// <param name="filter">Records Criteria (sql)</param>
        /// <param name="sortOrder">Sort Fields Criteria (sql)</param>
        public static ContatoDadoFiscalViewListInfo Get(string filter, string sortOrder)
        {
            // A row range of 0 to 0 selects the unpaged SELECT, which returns all matching rows.
            return Get(filter, sortOrder, 0, 0);
        }

        /// <summary>
        /// Get a list of <see cref="ContatoDadoFiscalViewChildInfo"/> filtered, ordered and paged.
        /// </summary>
        /// <param name="filter">Records Criteria (sql)</param>
        /// <param name="sortOrder">Sort Fields Criteria (sql)</param>
        /// <param name="rowStart">Start Row Number</param>
        /// <param name="rowEnd">End Row Number</param>
        public static ContatoDadoFiscalViewListInfo Get(string filter, string sortOrder, int rowStart, int rowEnd)
        {
            // Every public getter ends here. The filter is stored as given while the sort order
            // goes through FilterParser.Parse, and RetrieveTotalRowCount is always true.
            // DataPortal.Fetch then creates the list and calls DataPortal_Fetch with this
            // criteria.
            return (ContatoDadoFiscalViewListInfo)DataPortal.Fetch<ContatoDadoFiscalViewListInfo>(new FilterCriteria(filter, FilterParser.Parse(sortOrder), rowStart, rowEnd, true));
        }
        
        /// <summary>
        /// Get a list of <see cref="ContatoDadoFiscalViewChildInfo"/> by id.
        /// </summary>
        /// <param name="id">Unique object identifier</param>
        public static ContatoDadoFiscalViewListInfo GetById(Guid id)
        {
            // Builds an Id filter through FilterParser.Format. The result is still a list, holding
            // zero items when nothing matches.
            return Get(FilterParser.Format("Id = '{0}'", id.ToString()));
        }

        /// <summary>
        /// Get the id of a <see cref="ContatoDadoFiscalViewChildInfo"/>.
        /// </summary>
        /// <param name="filter">Records Criteria (sql)</param>
        /// <returns>Unique object identifier</returns>
        public static Guid GetId(string filter)
        {
            // Runs GetIdCommand, which returns the Id from the first row the server returns for
            // the filter, or Guid.Empty when no row matches.
            return DataPortal.Execute<GetIdCommand>(new GetIdCommand(filter)).Id;
        }
        
        /// <summary>
        /// Get the number of lines corresponding to a filter (sql).
        /// </summary>
        /// <param name="filter">Records Criteria (sql)</param>
        public static int GetCount(string filter)
        {
            // Runs GetCountCommand; ExecuteFetch also calls this to find the real total behind a
            // full page.
            return DataPortal.Execute<GetCountCommand>(new GetCountCommand(filter)).Count;
        }

        public SortedBindingList<ContatoDadoFiscalViewChildInfo> GetSortedList()
        {
            // Wraps this list in a CSLA SortedBindingList, a sorted view over it; the list itself
            // keeps its fetch order.
            return new SortedBindingList<ContatoDadoFiscalViewChildInfo>(this);
        }

        #endregion

        #region Data Access

        private void DataPortal_Fetch(FilterCriteria criteria)
        {
            // Events are turned off and read-only is cleared so that ExecuteFetch can Add rows: a
            // read-only CSLA list rejects Add, and each Add would otherwise raise a ListChanged
            // event.
            this.RaiseListChangedEvents = false;
            this.IsReadOnly = false;
            
            using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
            {
                try
                {
                    // An open failure is rethrown as Csla.DatabaseConnectionException carrying the
                    // underlying SqlConnection; the using block still disposes the connection.
                    cn.Open();
                }
                catch (Exception ex)
                {
                	throw new Csla.DatabaseConnectionException(cn.SqlConnection, ex);
                }

                ExecuteFetch(cn, criteria);
            }
            // Locks the list again and turns events back on after loading has finished inside the
            // using block.
            this.IsReadOnly = true;
            this.RaiseListChangedEvents = true;
        }

        private void ExecuteFetch(OtmSqlConnection cn, FilterCriteria criteria)
        {
            // The clauses start empty, so an empty filter or sort order adds no WHERE or ORDER BY.
            string strFilter = string.Empty;
            if (criteria.Filter != string.Empty)
            {
                strFilter = " WHERE " + criteria.Filter;
            }
            string strSortOrder = string.Empty;
            if (criteria.SortOrder != string.Empty)
            {
                strSortOrder = " ORDER BY " + criteria.SortOrder;
            }

            string strSql = string.Empty;
            // Three query shapes. With RowEnd 0 or less, a plain SELECT returns all rows. With
            // RowStart 1, SELECT TOP RowEnd is used with the caller's order. With any other
            // RowStart, an inner query numbers the rows with ROW_NUMBER and keeps Row from
            // RowStart to RowEnd, so 11 to 20 returns the second page of ten.
            if (criteria.RowEnd > 0)
            {
				if (criteria.RowStart == 1)
				{
					strSql = string.Format("SELECT TOP {0} * FROM dbo.Financeiro_ContatosDadosFiscais_View WITH (NOLOCK) {1}{2}" 
									, criteria.RowEnd, strFilter, strSortOrder);	
				}
				else
				{
					// ROW_NUMBER needs an ORDER BY inside OVER, so without a sort order "ORDER BY
					// (SELECT NULL)" is used, which leaves row order to the server. The outer
					// ORDER BY Row returns the page in numbered order. RowStart 0 also lands here
					// and, since Row starts at 1, returns rows 1 to RowEnd.
					strSql = string.Format("SELECT TOP {3} * FROM (SELECT ROW_NUMBER() OVER ({0}) AS Row, * FROM dbo.Financeiro_ContatosDadosFiscais_View WITH (NOLOCK) {1}) as Result WHERE Row >= {2} AND Row <= {3} ORDER BY Row" 
									, (strSortOrder != string.Empty ? strSortOrder : " ORDER BY (SELECT NULL)") 
									, strFilter 
									, criteria.RowStart 
									, criteria.RowEnd);
				}
			}
			else
			{
				strSql = string.Format("SELECT * FROM dbo.Financeiro_ContatosDadosFiscais_View WITH (NOLOCK) {0}{1}"
                                    , strFilter 
                                    , strSortOrder);
			}

            using (OtmSqlCommand cmd = cn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = strSql;
                // Each row becomes a child through ContatoDadoFiscalViewChildInfo.Get, in reader
                // order; the SafeDataReader wrapper lets the child read null columns as default
                // values.
                using (Csla.Data.SafeDataReader dr = new Csla.Data.SafeDataReader(cmd.ExecuteReader()))
                {
                    while (dr.Read())
                    {
                        this.Add(ContatoDadoFiscalViewChildInfo.Get(dr));
                    }
                }
            }
            
            // The default total is the number of rows loaded. It stays that way for unpaged
            // requests or when RowStart or RowEnd is 0.
            _totalRowCount = this.Count;
            
            // Correção do Total de Registros
            if (criteria.RowStart > 0 && criteria.RowEnd > 0)
            {
                // A full page means more rows may follow, so the real total needs a count query;
                // for example, rows 11 to 20 with 10 returned. A short page is the end of the
                // data, so the total is derived instead: 4 rows at RowStart 11 give 4 + 11 - 1 =
                // 14. With RetrieveTotalRowCount false, a full page keeps Count.
                if ((criteria.RowEnd - criteria.RowStart + 1) == this.Count)
                {
                    if (criteria.RetrieveTotalRowCount)
                    {
                        // Uses the unparsed filter, so the count applies the same WHERE text as
                        // the page query.
                        _totalRowCount = GetCount(criteria.Filter);
                    }
                }
                else
                {
                    _totalRowCount = this.Count + criteria.RowStart - 1;
                }
            }
        }

        /// <summary>
        /// Get a <see cref="ContatoDadoFiscalViewChildInfo"/> by Id.
        /// </summary>
        /// <param name="id">Unique object identifier</param>
        public ContatoDadoFiscalViewChildInfo FindBy(Guid id)
        {
            // Linear scan of the items already loaded; it does not query the database.
            foreach (ContatoDadoFiscalViewChildInfo item in this)
                {
                if (item.Id.Equals(id))
                {
                    return item;
                }
            }
            // A missing Id throws ArgumentException rather than returning null, so callers must be
            // sure the item was loaded.
            throw new ArgumentException("Elemento não encontrado na lista");
        }

        /// <summary>
        /// Data portal command that runs count(*) over the view with the optional filter and
        /// exposes the result through Count.
        /// </summary>
        [Serializable()]
        private class GetCountCommand : Csla.CommandBase
        {
            private string _filter = string.Empty;
            private int _count = 0;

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
                    	throw new Csla.DatabaseConnectionException(cn.SqlConnection, ex);
                    }

                    using (OtmSqlCommand cmd = cn.CreateCommand())
                    {
                        string mySql = "SELECT count(*) FROM dbo.Financeiro_ContatosDadosFiscais_View WITH (NOLOCK)";
                        if (_filter != string.Empty)
                        {
                            mySql += " WHERE " + _filter;
                        }

                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = mySql;
                        // count(*) always yields one row, so the null check only guards the
                        // conversion; Count stays 0 if nothing comes back.
                        object myCount = cmd.ExecuteScalar();

                        if (myCount != null)
                        {
                            _count = System.Convert.ToInt32(myCount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Data portal command that reads the Id column from the first row matching the filter and
        /// exposes it through Id.
        /// </summary>
        [Serializable()]
        private class GetIdCommand : Csla.CommandBase
        {
            private string _filter = null;
            private Guid _id = Guid.Empty;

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
                    	throw new Csla.DatabaseConnectionException(cn.SqlConnection, ex);
                    }

                    using (OtmSqlCommand cmd = cn.CreateCommand())
                    {
                        string mySql = "SELECT Id FROM dbo.Financeiro_ContatosDadosFiscais_View WITH (NOLOCK)";
                        if (_filter != string.Empty)
                        {
                            mySql += " WHERE " + _filter;
                        }

                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = mySql;
                        // ExecuteScalar returns the first column of the first row. With several
                        // matches the Id comes from whichever row the server returns first; with
                        // no match it returns null and Id stays Guid.Empty.
                        object myID = cmd.ExecuteScalar();

                        if (myID != null)
                        {
                            _id = (Guid)myID;
                        }
                    }
                }
            }
        }

        #endregion


        #region IReportTotalRowCount Members

        /// <summary>
        /// Reported through IReportTotalRowCount; for paged results it can exceed Count, as set by
        /// ExecuteFetch.
        /// </summary>
        public int TotalRowCount
        {
            get { return _totalRowCount; }
        }
        #endregion


        #region Mensagens

        /// <summary>
        /// Each TryGet variant sets businessObject to null first and then calls the matching
        /// getter. On any exception it passes the exception and the Mensagem, by reference, to
        /// ExceptionHandlerBlock.CatchGetBlock instead of rethrowing. The returned Mensagem reports
        /// the outcome, and businessObject stays null on failure.
        /// </summary>
        public static Mensagem TryGet(string filter, out ContatoDadoFiscalViewListInfo businessObject)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;
            try
            {
                businessObject = ContatoDadoFiscalViewListInfo.Get(filter);
            }
            catch (Exception e)
            {
                ExceptionHandlerBlock.CatchGetBlock(e, ref msg);
            }
            return msg;
        }

        public static Mensagem TryGet(string filter, string sortOrder, out ContatoDadoFiscalViewListInfo businessObject)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;
            try
            {
                businessObject = ContatoDadoFiscalViewListInfo.Get(filter, sortOrder);
            }
            catch (Exception e)
            {
                ExceptionHandlerBlock.CatchGetBlock(e, ref msg);
            }
            return msg;
        }

        /// <summary>
        /// The only TryGet that passes a row range; the others fetch unpaged.
        /// </summary>
        public static Mensagem TryGet(string filter, string sortOrder, int rowStart, int rowEnd, out ContatoDadoFiscalViewListInfo businessObject)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;
            try
            {
                businessObject = ContatoDadoFiscalViewListInfo.Get(filter, sortOrder, rowStart, rowEnd);
            }
            catch (Exception e)
            {
                ExceptionHandlerBlock.CatchGetBlock(e, ref msg);
            }
            return msg;
        }

        public static Mensagem TryGetById(Guid id, out ContatoDadoFiscalViewListInfo businessObject)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;
            try
            {
                businessObject = ContatoDadoFiscalViewListInfo.GetById(id);
            }
            catch (Exception e)
            {
                ExceptionHandlerBlock.CatchGetBlock(e, ref msg);
            }
            return msg;
        }

        /// <summary>
        /// count is set to 0 before the call, so a failure leaves 0 alongside the Mensagem filled
        /// by CatchGetBlock.
        /// </summary>
        public static Mensagem TryGetCount(string filter, out int count)
        {
            Mensagem msg = new Mensagem();
            count = 0;
            try
            {
                count = ContatoDadoFiscalViewListInfo.GetCount(filter);
            }
            catch (Exception e)
            {
                ExceptionHandlerBlock.CatchGetBlock(e, ref msg);
            }

            return msg;
        }

        #endregion
    }
}
