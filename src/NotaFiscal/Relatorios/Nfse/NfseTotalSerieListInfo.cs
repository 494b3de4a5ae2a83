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
  /// Totals per RPS series for a date range, loaded from the Fiscal_Nfse_GetValoresTotais stored
  /// procedure.
  /// </summary>
  public class NfseTotalSerieListInfo : Csla.ReadOnlyListBase<NfseTotalSerieListInfo, NfseTotalSerieChildInfo>
  {
    private int _totalRowCount;

    #region Factory Methods

    private NfseTotalSerieListInfo()
    { /* require use of factory methods */ }

    /// <summary>
    /// The dates and the series are passed as procedure parameters, not concatenated into SQL text.
    /// </summary>
    public static NfseTotalSerieListInfo Get(DateTime dataInicial, DateTime dataFinal, string rpsSerie)
    {
      return DataPortal.Fetch<NfseTotalSerieListInfo>(
        new FilterCriteria(dataInicial, dataFinal, rpsSerie)
      );
    }

    /// <summary>
    /// Criteria for the Fetch Method
    /// </summary>
    [Serializable()]
    private class FilterCriteria
    {
      /// <summary>
      /// The Today defaults are always overwritten by the constructor, the only one provided.
      /// </summary>
      public DateTime DataInicial = DateTime.Today;
      public DateTime DataFinal = DateTime.Today;
      public string RpsSerie = string.Empty;    

      public FilterCriteria(DateTime dataInicial, DateTime dataFinal, string rpsSerie)
      {
        this.DataInicial = dataInicial;
        this.DataFinal = dataFinal;
        this.RpsSerie = rpsSerie;
      }
    }

    /// <summary>
    /// Queries dbo.RpsView. The filter is a SQL predicate appended after WHERE as given, and an
    /// empty string counts every row.
    /// </summary>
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
        using (OtmSqlConnection cn = new OtmSqlConnection(CoreLibrary.CoreDatabase.PrincipalConnections))
        {
          // Open the connection
          try
          {
            cn.Open();
          }
          catch (Exception ex)
          {
            throw new Csla.DatabaseConnectionException(cn.SqlConnection, ex);
          }

          // Get the total row count
          using (OtmSqlCommand cm = cn.CreateCommand())
          {
            string sqlCommandText = "SELECT count(*) FROM dbo.RpsView";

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

    /// <summary>
    /// Returns the Id from the first row of dbo.RpsView that the query yields. It stays Guid.Empty
    /// when no value comes back.
    /// </summary>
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
        using (OtmSqlConnection cn = new OtmSqlConnection(CoreLibrary.CoreDatabase.PrincipalConnections))
        {
          // Open the connection
          try
          {
            cn.Open();
          }
          catch (Exception ex)
          {
            throw new Csla.DatabaseConnectionException(cn.SqlConnection, ex);
          }

          // Create the Command
          using (OtmSqlCommand cm = cn.CreateCommand())
          {
            string sqlCommandText = "SELECT Id FROM dbo.RpsView";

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
      using (OtmSqlConnection cn = new OtmSqlConnection(CoreLibrary.CoreDatabase.PrincipalConnections))
      {
        // Open the connection
        try
        {
          cn.Open();
        }
        catch (Exception ex)
        {
          throw new Csla.DatabaseConnectionException(cn.SqlConnection, ex);
        }

        // Call a Procedure for fetch all data 
        ExecuteFetch(cn, criteria);
      }

      this.IsReadOnly = true;
      this.RaiseListChangedEvents = true;
    }

    private void ExecuteFetch(OtmSqlConnection cn, FilterCriteria criteria)
    {
      using (OtmSqlCommand cm = cn.CreateCommand())
      {
        cm.CommandType = CommandType.StoredProcedure;
        // The procedure returns one row per series. Its columns must match the names read by
        // NfseTotalSerieChildInfo.FetchObject.
        cm.CommandText = "Fiscal_Nfse_GetValoresTotais";

        // Parameters
        cm.Parameters.AddWithValue("@DataInicial", criteria.DataInicial);
        cm.Parameters.AddWithValue("@DataFinal", criteria.DataFinal);
        cm.Parameters.AddWithValue("@RpsSerie", criteria.RpsSerie);

        // Fetch the datasource
        using (Csla.Data.SafeDataReader dr = new Csla.Data.SafeDataReader(cm.ExecuteReader()))
        {
          while (dr.Read())
          {
            this.Add(NfseTotalSerieChildInfo.Get(dr));
          }
        }
      }
    }

    public int TotalRowCount
    {
      get
      {
        return _totalRowCount;
      }
    }

    /// <summary>
    /// Turns any failure of Get into a Mensagem instead of an exception. businessObject stays null
    /// when Get throws.
    /// </summary>
    public static Mensagem TryGet(
       DateTime dataInicial, DateTime dataFinal, string rpsSerie,
       out NfseTotalSerieListInfo businessObject)
    {
      Mensagem msgRetorno = new Mensagem();
      businessObject = null;
      try
      {
        businessObject = Get(dataInicial, dataFinal, rpsSerie);
      }
      catch (Exception ex)
      {
        ExceptionHandlerBlock.CatchGetBlock(ex, ref msgRetorno);
      }
      return msgRetorno;
    }

    #endregion
  }
}
