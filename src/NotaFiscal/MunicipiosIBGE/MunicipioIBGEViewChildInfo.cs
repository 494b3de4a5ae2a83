/*
 * Holds one read-only municipality row with its code, name and state, filled either from the
 * current row of a data reader or from a code alone. The factories are internal, so instances are
 * created by code in the same assembly. Fetch first reads the scalar columns and then runs the
 * child step.
 */
using System;
using System.Text;
using Csla;
using Csla.Data;

namespace FiscalLibrary.NotaFiscal.MunicipiosIBGE {
  [Serializable()]
  public class MunicipioIBGEViewChildInfo : ReadOnlyBase<MunicipioIBGEViewChildInfo> {

    #region Attributes
    int _codigo;
    #endregion

    #region Properties
    public int Codigo {
      get { return _codigo; }
    }

    string _municipio = string.Empty;
    public string Municipio {
      get { return _municipio; }
    }

    string _uf = string.Empty;
    public string Uf {
      get { return _uf; }
    }

    /// <summary>
    /// CSLA compares and hashes read-only objects by this value, so two instances with the same
    /// Codigo count as the same item.
    /// </summary>
    protected override object GetIdValue() {
      return _codigo;
    }
    #endregion

      #region Contructor

    /// <summary>
    /// Only the code is set here; name and state stay empty strings.
    /// </summary>
    internal static MunicipioIBGEViewChildInfo New(int codigo) {
      return new MunicipioIBGEViewChildInfo(codigo);
    }

    internal static MunicipioIBGEViewChildInfo Get(SafeDataReader dr) {
      return new MunicipioIBGEViewChildInfo(dr);
    }

    private MunicipioIBGEViewChildInfo(int codigo) {
      this._codigo = codigo;
    }

    private MunicipioIBGEViewChildInfo(SafeDataReader dr) {
      Fetch(dr);
    }

    private void Fetch(SafeDataReader dr) {
      FetchObject(dr);
      FetchChildren(dr);
    }

    private void FetchObject(SafeDataReader dr) {
      try {
        this._codigo = dr.GetInt32("Codigo");
        this._municipio = dr.GetString("Municipio");
        this._uf = dr.GetString("Uf"); 
      } catch (Exception ex) {
        throw new DataReaderException(ex);
      }
    }

    private void FetchChildren(SafeDataReader dr) {
    }
    #endregion
  }
}
