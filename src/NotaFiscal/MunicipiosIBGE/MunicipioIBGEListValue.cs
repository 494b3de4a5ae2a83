/*
 * Loads the municipalities of one state as a read-only list of integer code and name pairs through
 * a CSLA data portal fetch. Each public Get packs its arguments into a private criteria object,
 * and the portal hands that object to DataPortal_Fetch. DataPortal_Fetch runs a stored procedure
 * filtered by the state and fills the list, optionally starting with a placeholder entry.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Csla;
using Csla.Data;
using CoreLibrary;

namespace FiscalLibrary.NotaFiscal.MunicipiosIBGE {
  [Serializable()]
  public class MunicipioIBGEListValue : NameValueListBase<int, string> {
    #region Constructor
    private MunicipioIBGEListValue() { }
    #endregion

    #region Get
    public static MunicipioIBGEListValue Get(string uf) {
      return DataPortal.Fetch<MunicipioIBGEListValue>(new FilterCriteria(uf));
    }

    public static MunicipioIBGEListValue Get(string initialValue, string uf) {
      return DataPortal.Fetch<MunicipioIBGEListValue>(new FilterCriteria(initialValue, uf));
    }
    #endregion

    #region DataPortal_Fetch
    [Serializable]
    private class FilterCriteria {
      /// <summary>
      /// Only the two-argument constructor sets this flag, so Get(uf) yields a list without the
      /// placeholder entry.
      /// </summary>
      public bool InitialValueEnabled = false;
      public string InitialValue = string.Empty;
      public string Uf = string.Empty;

      public FilterCriteria(string initialValue, string uf) {
        this.InitialValue = initialValue;
        this.Uf = uf;
        this.InitialValueEnabled = true;
      }

      public FilterCriteria(string uf) {
        this.Uf = uf;        
      }
    }
  
    private void DataPortal_Fetch(FilterCriteria criteria) {
      this.RaiseListChangedEvents = false;

      using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections)) {
        using (OtmSqlCommand cm = cn.CreateCommand()) {
          cn.Open();
          cm.CommandType = System.Data.CommandType.StoredProcedure;
          cm.CommandText = "Fiscal_MunicipioIBGE_GetList";
          cm.Parameters.AddWithValue("@Uf", criteria.Uf);
          using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader())) {
            // The list is read-only outside this block, so it is unlocked just for the Add calls
            // and locked again after the last row.
            this.IsReadOnly = false;

            if (criteria.InitialValueEnabled) {
              // Key 0 comes before every database row. For example, Get("Selecione", "RS") gives
              // (0, "Selecione") followed by the state's municipalities.
              this.Add(new NameValuePair(0, criteria.InitialValue));
            } 
            while (dr.Read()) {
              this.Add(new NameValuePair(dr.GetInt32("Codigo"), dr.GetString("Municipio")));
            }
            this.IsReadOnly = true;
          }
        }
      }

      this.RaiseListChangedEvents = true;
    }
    #endregion
  }
}
