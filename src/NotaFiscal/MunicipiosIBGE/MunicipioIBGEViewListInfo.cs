/*
 * Loads read-only lists of rows from the Fiscal_MunicipiosIBGEView database view through the CSLA
 * data portal. It builds SELECT text from a caller-supplied WHERE fragment, an ORDER BY fragment
 * and an optional 1-based row range. Every Get overload packs these into a FilterCriteria that
 * DataPortal.Fetch hands to DataPortal_Fetch. That method opens the principal connection, lets
 * ExecuteFetch pick one of three query shapes and add one child per row, and then locks the list
 * again. TotalRowCount is worked out after the rows are read and may run GetCountCommand, the same
 * path GetCount uses, while the TryGet methods wrap these calls and report failures through a
 * Mensagem instead of throwing.
 */
using System;
using System.Data;

using Csla;
using Csla.Data;
using TalberiaCsla;
using CoreLibrary;
using TalberiaCoreSF;

namespace FiscalLibrary.NotaFiscal.MunicipiosIBGE
{
	/// <summary>
	/// Filter and sort strings become SQL text after WHERE and ORDER BY, so they must be written
	/// against the view's column names; instances come only from the static factory methods.
	/// </summary>
	[Serializable]
	public class MunicipioIBGEViewListInfo : ReadOnlyListBase<MunicipioIBGEViewListInfo, MunicipioIBGEViewChildInfo>
	{
        #region Fetch Methods

        private MunicipioIBGEViewListInfo()
        {
            /* require use of factory methods */
        }

        public static MunicipioIBGEViewListInfo GetByUf(string uf)
        {
            // Null becomes empty and each apostrophe is doubled so the value stays inside the
            // quoted literal; e.g. uf "SP" gives the filter " Uf = 'SP' ", sorted by Municipio.
            return Get(string.Format(" Uf = '{0}' ", (uf ?? string.Empty).Replace("'", "''")), " Municipio ASC ");
        }

        public static MunicipioIBGEViewListInfo GetPesquisaMunicipioByUf(string uf, string municipio)
        {
            // Both values pass through FilterParser.Parse before going into the literals, and the
            // % on both sides of LIKE matches municipio anywhere in the name.
            return Get(string.Format(" Uf = '{0}' AND Municipio LIKE '%{1}%' ", FilterParser.Parse(uf), FilterParser.Parse(municipio)), " Municipio ASC ");
        }
        
        public static MunicipioIBGEViewListInfo Get()
        {
            return Get(string.Empty, string.Empty);
        }
        
        public static MunicipioIBGEViewListInfo Get(string filter)
        {
            return Get(filter, string.Empty);
        }

        public static MunicipioIBGEViewListInfo Get(string filter, string sortOrder)
        {
            // A row range of 0,0 turns paging off and no separate count is asked for, so
            // TotalRowCount ends up equal to the number of rows loaded.
            return DataPortal.Fetch<MunicipioIBGEViewListInfo>(new FilterCriteria(filter, sortOrder, 0, 0, false));
        }

        public static MunicipioIBGEViewListInfo Get(string filter, string sortOrder, int rowStart, int rowEnd)
        {
            // rowStart and rowEnd are 1-based and inclusive; passing true lets ExecuteFetch run a
            // count query when a page comes back full.
            return DataPortal.Fetch<MunicipioIBGEViewListInfo>(new FilterCriteria(filter, sortOrder, rowStart, rowEnd, true));
        }

        public SortedBindingList<MunicipioIBGEViewChildInfo> GetSortedList()
        {
            return new SortedBindingList<MunicipioIBGEViewChildInfo>(this);
        }

        /// <summary>
        /// Criteria carried by DataPortal.Fetch to DataPortal_Fetch; it is serializable so the data
        /// portal can move it.
        /// </summary>
        [Serializable()]
        private class FilterCriteria
        {
            /// <summary>
            /// A RowEnd of 0 or less turns paging off; a RowStart of 1 selects the plain TOP query.
            /// </summary>
            public int RowStart;
            public int RowEnd;
            public string Filter = string.Empty;
            public string SortOrder = string.Empty;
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

        public static int GetCount()
        {
            return GetCount(string.Empty);
        }

        public static int GetCount(string filter)
        {
            // An empty filter counts every row of the view.
            return DataPortal.Execute<GetCountCommand>(new GetCountCommand(filter)).Count;
        }

        /// <summary>
        /// Runs SELECT count(*) on the view on the data portal side and carries the result back in
        /// Count.
        /// </summary>
        [Serializable()]
        private class GetCountCommand : CommandBase
        {
            private int _count;
            public int Count
            {
                get { return _count; }
                set { _count = value; }
            }
            string _filter = string.Empty;
            public GetCountCommand(string filter)
            {
                _filter = filter;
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

                    ExecuteFetch(cn, _filter);
                }
            }

            private void ExecuteFetch(OtmSqlConnection cn, string _filter)
            {
                using (OtmSqlCommand cm = cn.CreateCommand())
                {
                    string sql = "SELECT count(*) from Fiscal_MunicipiosIBGEView";

                    if (_filter != string.Empty)
                    {
                        sql = sql + " WHERE " + _filter;
                    }
                    
                    cm.CommandType = CommandType.Text;
                    cm.CommandText = sql;

                    try
                    {
                        //--Record count
                        _count = (int)cm.ExecuteScalar();
                    }
                    catch
                    {
                        // Any error from the count query leaves Count at 0 instead of throwing;
                        // only a failed connection open raises an exception here.
                        _count = 0;
                    }
                }
            }
        }

        private void DataPortal_Fetch(FilterCriteria criteria)
        {
            // Events are paused and the read-only flag is lifted so Add can fill the list; both
            // are set back once the fetch completes.
            RaiseListChangedEvents = false;
            IsReadOnly = false;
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

                ExecuteFetch(cn, criteria);
            }
            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }

        private void ExecuteFetch(OtmSqlConnection cn, FilterCriteria criteria)
        {
            string filter = string.Empty;
            if (criteria.Filter != string.Empty)
            {
                filter = " WHERE " + criteria.Filter;
            }

            string sortOrder = string.Empty;
            if (criteria.SortOrder != string.Empty)
            {
                sortOrder = " ORDER BY " + criteria.SortOrder;
            }

            string sql = string.Empty;
            // A positive RowEnd requests a page; otherwise the whole filtered and sorted view is
            // read.
            if (criteria.RowEnd > 0)
            {
                // Starting at row 1, TOP RowEnd is enough; e.g. rows 1..20 become SELECT TOP 20
                // with the filter and sort applied directly.
                if (criteria.RowStart == 1)
                {
                    //--Partial result set from first row
                    sql = string.Format
                    (
                       "SELECT TOP {0} * " +
                       "FROM dbo.Fiscal_MunicipiosIBGEView{1}{2}"
                    , criteria.RowEnd
                    , filter
                    , sortOrder);
                }
                else
                {
                    // Later pages number the rows with ROW_NUMBER in the requested order and keep
                    // Row from RowStart to RowEnd, so 21..40 returns rows 21 to 40; because
                    // ROW_NUMBER needs an ORDER BY, ORDER BY (SELECT NULL) stands in when no sort
                    // is given, which leaves the numbering order to the server.
                    sql = string.Format
                    (
                       "SELECT TOP {3} * " +
                       "FROM (SELECT ROW_NUMBER() OVER ({0}) AS Row, * " +
                       "FROM dbo.Fiscal_MunicipiosIBGEView{1}) as Result " +
                       "WHERE Row >= {2} AND Row <= {3} ORDER BY Row"
                    , (sortOrder != string.Empty ? sortOrder : " ORDER BY (SELECT NULL)")
                    , filter
                    , criteria.RowStart
                    , criteria.RowEnd);
                }
            }
            else
            {
                sql = string.Format(
                        "SELECT * FROM dbo.Fiscal_MunicipiosIBGEView{0}{1}"
                        , filter
                        , sortOrder);
            }

            using (OtmSqlCommand cmd = cn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
                {
                    while (dr.Read())
                    {
                        // Each reader row becomes one child through
                        // MunicipioIBGEViewChildInfo.Get.
                        Add(MunicipioIBGEViewChildInfo.Get(dr));
                    }
                }
            }

            // Without paging, the loaded count is already the total.
            _totalRowCount = Count;
            if (criteria.RowStart > 0 && criteria.RowEnd > 0)
            {
                // A full page means more rows may follow, so the real total is only known from a
                // count query; that query runs only when RetrieveTotalRowCount is set, and
                // otherwise TotalRowCount stays at the page size.
                if (criteria.RowEnd - criteria.RowStart + 1 == Count)
                {
                    //--the row count is equal to the number of requested rows
                    //--so we need to go get a separate total count
                    if (criteria.RetrieveTotalRowCount)
                    {
                        _totalRowCount = GetCount(criteria.Filter);
                    }
                }
                else
                {
                    // A short page is the last one, so the total is the rows before it plus those
                    // read; e.g. RowStart 21, RowEnd 40 and 7 rows read gives 27.
                    _totalRowCount = Count + criteria.RowStart - 1;
                }
            }
        }
        
        private int _totalRowCount;
        public int TotalRowCount
        {
            get { return _totalRowCount; }
        }

        #endregion //Fetch Methods

        #region TryCatch

        /// <summary>
        /// Calls Get() and returns the Mensagem; on any exception businessObject stays null and the
        /// exception is passed, with the Mensagem by ref, to ExceptionHandlerBlock.CatchGetBlock.
        /// </summary>
        public static Mensagem TryGet(out MunicipioIBGEViewListInfo businessObject)
        {
            Mensagem mensagem = new Mensagem();
            businessObject = null;
            try
            {
                businessObject = MunicipioIBGEViewListInfo.Get();
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }

        public static Mensagem TryGet(String filter, out MunicipioIBGEViewListInfo businessObject)
        {
            Mensagem mensagem = new Mensagem();
            businessObject = null;
            try
            {
                businessObject = MunicipioIBGEViewListInfo.Get(filter);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }

        public static Mensagem TryGet(String filter, String sortOrder, out MunicipioIBGEViewListInfo businessObject)
        {
            Mensagem mensagem = new Mensagem();
            businessObject = null;
            try
            {
                businessObject = MunicipioIBGEViewListInfo.Get(filter, sortOrder);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }

        public static Mensagem TryGet(String filter, String sortOrder, Int32 rowStart, Int32 rowEnd, out MunicipioIBGEViewListInfo businessObject)
        {
            Mensagem mensagem = new Mensagem();
            businessObject = null;
            try
            {
                businessObject = MunicipioIBGEViewListInfo.Get(filter, sortOrder, rowStart, rowEnd);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }

        /// <summary>
        /// Same pattern as TryGet, with count left at 0 on failure; query errors inside GetCount
        /// already yield 0, so what lands here comes from the connection or the data portal.
        /// </summary>
        public static Mensagem TryGetCount(out Int32 count)
        {
            Mensagem mensagem = new Mensagem();
            count = 0;
            try
            {
                count = MunicipioIBGEViewListInfo.GetCount();
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }

        public static Mensagem TryGetCount(string filter, out Int32 count)
        {
            Mensagem mensagem = new Mensagem();
            count = 0;
            try
            {
                count = MunicipioIBGEViewListInfo.GetCount(filter);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }

        #endregion //TryCatch
	}
}
