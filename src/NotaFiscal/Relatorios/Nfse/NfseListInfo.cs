using System;
using System.Data;
using System.Data.SqlClient;
using TalberiaCoreSF;
using Talberia;
using PrincipalLibrary;
using Csla;
using CoreLibrary;

namespace FiscalLibrary.NotaFiscal.Relatorios.Nfse
{
  /// <summary>
  /// Read-only list of rows from dbo.Fiscal_Nfse_Relatorio_View. It can be filtered and sorted, and
  /// it can be limited to a window of rows numbered from 1.
  /// </summary>
  [Serializable()]
  public class NfseListInfo : Csla.ReadOnlyListBase<NfseListInfo, NfseChildInfo>
  {
    private int _totalRowCount;

    #region Factory Methods

    private NfseListInfo()
    { /* require use of factory methods */ }

    /// <summary>
    /// RowStart and RowEnd of 0 mean the whole filtered view is read. No total count query is run.
    /// </summary>
    public static NfseListInfo Get()
    {
      return Get(string.Empty, string.Empty);
    }

    public static NfseListInfo Get(string filter)
    {
      return Get(filter, string.Empty);
    }

    public static NfseListInfo Get(string filter, string sortOrder)
    {
      return DataPortal.Fetch<NfseListInfo>(new FilterCriteria(filter, sortOrder, 0, 0, false));
    }

    /// <summary>
    /// Paged fetch. Rows are numbered by ROW_NUMBER starting at 1, so a rowStart of 0 is refused.
    /// rowEnd is inclusive, so rowStart 11 and rowEnd 20 ask for 10 rows.
    /// </summary>
    public static NfseListInfo Get(string filter, string sortOrder, int rowStart, int rowEnd)
    {
      if (rowStart == 0)
      {
        const string message = "RowStart deve ser maior que 0";
        throw new Exception(message);
      }

      if (rowEnd < rowStart)
      {
        const string message = "RowEnd deve ser maior que RowStart";
        throw new Exception(message);
      }

      // The sort becomes the ORDER BY inside ROW_NUMBER() OVER (...), which SQL Server requires,
      // so a paged fetch cannot run without one.
      if (sortOrder == string.Empty)
      {
        const string message = "SortOrder deve ser informado";
        throw new Exception(message);
      }

      // Only this overload asks ExecuteFetch to run the extra count query.
      return DataPortal.Fetch<NfseListInfo>(new FilterCriteria(filter, sortOrder, rowStart, rowEnd, true));
    }

    public SortedBindingList<NfseChildInfo> GetSortedList()
    {
      return new SortedBindingList<NfseChildInfo>(this);
    }

    public static int GetCount()
    {
      return GetCount(string.Empty);
    }

    /// <summary>
    /// The filter is a SQL predicate appended after WHERE as given. An empty string counts every
    /// row of the view.
    /// </summary>
    public static int GetCount(string filter)
    {
      // Create an instance of the business object that will
      // Execute the GetCount command on the server
      GetCountCommand command = new GetCountCommand(filter);

      // Use the DataPortal to execute the command 
      // on the server and return the results.
      command = DataPortal.Execute<GetCountCommand>(command);

      return command.Count;
    }

    /// <summary>
    /// Returns the Id from the first row the query yields. It stays Guid.Empty when no value comes
    /// back.
    /// </summary>
    public static Guid GetId(string filter)
    {
      // Create an instance of the business object that will
      // Execute the GetId command on the server
      GetIdCommand command = new GetIdCommand(filter);

      // Use the DataPortal to execute the command 
      // on the server and return the results.
      command = DataPortal.Execute<GetIdCommand>(command);

      return command.Id;
    }

    /// <summary>
    /// Criteria for the Fetch Method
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

    [Serializable()]
    private class GetCountCommand : CommandBase
    {
      private int _count;

      public int Count
      {
        get
        {
          return _count;
        }
      }

      private string _filter = string.Empty;

      // Create this instance based on the filter value
      public GetCountCommand(string filter)
      {
        _filter = filter;
      }

      #region Server side code
      // The DataPortal_Execute() override is our 
      // server side entry point.  The code in this method - and 
      // only the code in this method - is executed on the 
      // application server! When this command is executed, the
      // business object will be executed on the application
      // server.
      protected override void DataPortal_Execute()
      {
        // Open a conection with the database.
        using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
        {
          // Open the connection
          try
          {
            cn.Open();
          }
          catch (Exception ex)
          {
            throw new DatabaseConnectionException(cn.SqlConnection, ex);
          }

          // Get the total row count
          using (OtmSqlCommand cm = cn.CreateCommand())
          {
            string sqlCommandText = "SELECT count(*) FROM dbo.Fiscal_Nfse_Relatorio_View";

            if (_filter != string.Empty)
            {
              sqlCommandText += " WHERE " + _filter;
            }

            cm.CommandType = CommandType.Text;
            cm.CommandText = sqlCommandText;

            object result = cm.ExecuteScalar();

            if (result != null)
            {
              // count(*) yields a SQL int, so the boxed result unboxes directly to int.
              _count = (int)result;
            }
          }
        }
      }
      #endregion
    }

    [Serializable()]
    private class GetIdCommand : CommandBase
    {
      public Guid Id
      {
        get
        {
          return _id;
        }
      }

      private Guid _id = Guid.Empty;
      private string _filter = string.Empty;

      // Create this instance based on the filter value
      public GetIdCommand(string filter)
      {
        _filter = filter;
      }

      #region Server side code
      // The DataPortal_Execute() override is our 
      // server side entry point.  The code in this method - and 
      // only the code in this method - is executed on the 
      // application server! When this command is executed, the
      // business object will be executed on the application
      // server.
      protected override void DataPortal_Execute()
      {
        // Open a conection with the database.
        using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
        {
          // Open the connection
          try
          {
            cn.Open();
          }
          catch (Exception ex)
          {
            throw new DatabaseConnectionException(cn.SqlConnection, ex);
          }

          // Create the Command
          using (OtmSqlCommand cm = cn.CreateCommand())
          {
            string sqlCommandText = "SELECT Id FROM dbo.Fiscal_Nfse_Relatorio_View";

            if (_filter != string.Empty)
            {
              sqlCommandText += " WHERE " + _filter;
            }

            cm.CommandType = CommandType.Text;
            cm.CommandText = sqlCommandText;

            // get the object
            object result = cm.ExecuteScalar();

            if (result != null)
            {
              _id = (Guid)result;
            }
          }
        }
      }
      #endregion
    }

    #endregion

    #region Data Access

    private void DataPortal_Fetch(FilterCriteria criteria)
    {
      // Events are suspended and the list is opened for Add while loading. Both are restored only
      // after a successful fetch.
      this.RaiseListChangedEvents = false;
      this.IsReadOnly = false;

      // Open a conection with the database.
      using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
      {
        // Open the connection
        try
        {
          cn.Open();
        }
        catch (Exception ex)
        {
          throw new DatabaseConnectionException(cn.SqlConnection, ex);
        }

        // Call a Procedure for fetch all data 
        ExecuteFetch(cn, criteria);
      }

      this.IsReadOnly = true;
      this.RaiseListChangedEvents = true;
    }

    private void ExecuteFetch(OtmSqlConnection cn, FilterCriteria criteria)
    {
      string sqlWhereText = string.Empty;
      string sqlOrderText = string.Empty;

      // Monta o filtro (dentro do where) caso tenha sido preenchido
      if (criteria.Filter != string.Empty)
      {
        sqlWhereText = " WHERE " + criteria.Filter;
      }

      // Monta a ordenação (dentro do order by) caso tenha sido preenchida
      if (criteria.SortOrder != string.Empty)
      {
        sqlOrderText = " ORDER BY " + criteria.SortOrder;
      }

      // Monta o where e o order by se necessário
      string sqlText = string.Empty;
      // RowEnd > 0 selects the paged form. Example: RowStart 11 and RowEnd 20 give "SELECT TOP 20
      // ... WHERE Row >= 11 AND Row <= 20". TOP never cuts the window because RowEnd is at least
      // the window size.
      if (criteria.RowEnd > 0)
      {
        // The filter sits in the inner query, so row numbers count only the filtered rows. The
        // sort sits inside OVER, and the outer ORDER BY Row keeps that order.
        sqlText = string.Format(
          "SELECT TOP {3} * FROM (SELECT ROW_NUMBER() OVER ({0}) AS Row, * FROM dbo.Fiscal_Nfse_Relatorio_View{1}) as Result WHERE Row >= {2} AND Row <= {3} ORDER BY Row",
          sqlOrderText, sqlWhereText, criteria.RowStart, criteria.RowEnd
        );
      }
      else
      {
        sqlText = string.Format(
          "SELECT * FROM dbo.Fiscal_Nfse_Relatorio_View{0}{1}", sqlWhereText, sqlOrderText
        );
      }
      // Create the Command
      using (OtmSqlCommand cm = cn.CreateCommand())
      {
        cm.CommandType = CommandType.Text;
        cm.CommandText = sqlText;

        // Fetch the datasource
        using (Csla.Data.SafeDataReader dr = new Csla.Data.SafeDataReader(cm.ExecuteReader()))
        {
          while (dr.Read())
          {
            this.Add(NfseChildInfo.Get(dr));
          }
        }
      }

      // Retorna o valor total dos registros
      _totalRowCount = this.Count;

      // A full page means more rows may follow, so the count query runs, but only when
      // RetrieveTotalRowCount is set. A short page must be the last one, so the total is derived
      // instead: RowStart 21, RowEnd 30 and 4 rows returned give 4 + 21 - 1 = 24. For an unpaged
      // fetch the total is simply Count.
      if (criteria.RowStart > 0 && criteria.RowEnd > 0)
      {
        if ((criteria.RowEnd - criteria.RowStart + 1) == this.Count)
        {
          if (criteria.RetrieveTotalRowCount)
          {
            // GetCount goes through the DataPortal and opens its own connection while this fetch's
            // connection is still open.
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
    /// Set only by ExecuteFetch. See the rules above it for how paged fetches fill it.
    /// </summary>
    public int TotalRowCount
    {
      get
      {
        return _totalRowCount;
      }
    }

    #endregion
  }
}
