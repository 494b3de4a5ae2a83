/*
 * Loads a read-only list of byte codes and descriptions from the stored procedure
 * Fiscal_RegimeEspecialTributacao_GetListValue, optionally preceded by an entry the caller
 * supplies under key 0. Get builds a FilterCriteria and passes it to the CSLA data portal, which
 * calls DataPortal_Fetch to fill the list. TryGet wraps Get so that failures come back in a
 * Mensagem instead of as an exception.
 */
using System;
using System.Data;
using CoreLibrary;
using PrincipalLibrary;

namespace FiscalLibrary.NotaFiscal.RegimeEspecialTributacao
{
  [Serializable()]
  public class RegimeEspecialTributacaoListValue : Csla.NameValueListBase<byte, string>
  {
    #region Variables

    #endregion

    #region Properties and Methods

    #endregion

    #region Factory Method

    /// <summary>
    /// Private, so callers must go through Get or TryGet and let the data portal create and fill
    /// the instance.
    /// </summary>
    private RegimeEspecialTributacaoListValue()
    { /* Require use of factory methods */ }

    public static RegimeEspecialTributacaoListValue Get()
    {
      return Csla.DataPortal.Fetch<RegimeEspecialTributacaoListValue>(new FilterCriteria());
    }

    public static RegimeEspecialTributacaoListValue Get(string initialValue)
    {
      return Csla.DataPortal.Fetch<RegimeEspecialTributacaoListValue>(new FilterCriteria(initialValue));
    }

    /// <summary>
    /// Criteria for the Fetch Method
    /// </summary>
    [Serializable()]
    private class FilterCriteria
    {
      public string InitialValue = string.Empty;
      /// <summary>
      /// The parameterless constructor leaves this false, so no extra entry is added; the string
      /// constructor sets it even for an empty or null value.
      /// </summary>
      public bool InitialValueEnabled = false;

      public FilterCriteria(string initialValue)
      {
        this.InitialValue = initialValue;
        this.InitialValueEnabled = true;
      }

      public FilterCriteria()
      {
      }
    }

    #endregion

    #region Data Access


    private void DataPortal_Fetch(FilterCriteria criteria)
    {
      // Change notifications are suppressed while the list is rebuilt and are restored only after
      // the reader and connection are disposed.
      this.RaiseListChangedEvents = false;

      // Open a conection with the database.
      using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
      using (OtmSqlCommand cm = cn.CreateCommand())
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

        // Configure the SQL Command
        cm.CommandType = CommandType.StoredProcedure;
        cm.CommandText = "Fiscal_RegimeEspecialTributacao_GetListValue";

        // Fetch the results
        using (Csla.Data.SafeDataReader data = new Csla.Data.SafeDataReader(cm.ExecuteReader()))
        {
          // The list is read-only outside fetching, so Add would fail without this; it is locked
          // again once all rows are in.
          this.IsReadOnly = false;

          if (criteria.InitialValueEnabled)
          {
            this.Add(new NameValuePair(0, criteria.InitialValue));
          }

          while (data.Read())
          {
            this.Add(new NameValuePair(
              data.GetByte("Codigo"), data.GetString("Descricao")
            ));
          }
          this.IsReadOnly = true;
        }
      }
      this.RaiseListChangedEvents = true;
    }

    public static TalberiaCoreSF.Mensagem TryGet(out RegimeEspecialTributacaoListValue businessObject)
    {
      TalberiaCoreSF.Mensagem msgRetorno = new TalberiaCoreSF.Mensagem();
      businessObject = null;
      try
      {
        businessObject = Get();
      }
      catch (Exception ex)
      {
        // The exception is not rethrown: the handler records it in msgRetorno and businessObject
        // stays null, so callers must check the message.
        TalberiaCoreSF.ExceptionHandlerBlock.CatchGetBlock(ex, ref msgRetorno);
      }
      return msgRetorno;
    }

    public static TalberiaCoreSF.Mensagem TryGet(string initialValue, out RegimeEspecialTributacaoListValue businessObject)
    {
      TalberiaCoreSF.Mensagem msgRetorno = new TalberiaCoreSF.Mensagem();
      businessObject = null;
      try
      {
        businessObject = Get(initialValue);
      }
      catch (Exception ex)
      {
        TalberiaCoreSF.ExceptionHandlerBlock.CatchGetBlock(ex, ref msgRetorno);
      }
      return msgRetorno;
    }

    #endregion
  }
}
