/*
 * Holds one row of per-series totals returned by the stored procedure
 * Fiscal_Nfse_GetValoresTotais; NfseTotalSerieListInfo.ExecuteFetch creates one through Get for
 * each reader row. The constructor's Fetch copies the aggregate columns into fields once. The
 * properties only expose those fields, except for the total withheld, which is derived from gross
 * and net.
 */
using System;
using System.Data;
using FiscalLibrary.NotaFiscal;
using CoreLibrary;
using PrincipalLibrary;

namespace FiscalLibrary.NotaFiscal.Relatorios.Nfse
{
  [Serializable()]
  public class NfseTotalSerieChildInfo : Csla.ReadOnlyBase<NfseTotalSerieChildInfo>
  {
    #region Attributes
    /// <summary>
    /// Never read from the reader, so each instance gets its own new Guid and no two rows share an
    /// identity.
    /// </summary>
    private Guid _id = Guid.NewGuid();
    private decimal _valorServicosTotal;
    private decimal _valorPisTotal;
    private decimal _valorCofinsTotal;
    private decimal _valorIrTotal;
    private decimal _valorCsllTotal;
    private decimal _valorIssTotal;
    private decimal _outrasRetencoesTotal;
    private decimal _valorLiquidoNfseTotal;
    private string _rpsSerieTotal = string.Empty;
    private int _numeroRegistrosTotal;
    #endregion

    #region Business Properties and Methods

    [System.ComponentModel.DataObjectField(true, false)]
    public Guid Id
    {
      get { return _id; }
    }

    public string RpsSerieTotal
    {
      get { return _rpsSerieTotal; }
    }

    public decimal ValorServicosTotal
    {
      get { return _valorServicosTotal; }
    }

    public decimal ValorPisTotal
    {
      get { return _valorPisTotal; }
    }

    public decimal ValorCofinsTotal
    {
      get { return _valorCofinsTotal; }
    }

    public decimal ValorIrTotal
    {
      get { return _valorIrTotal; }
    }

    public decimal ValorCsllTotal
    {
      get { return _valorCsllTotal; }
    }

    public decimal ValorIssTotal
    {
      get { return _valorIssTotal; }
    }

    public decimal OutrasRetencoesTotal
    {
      get { return _outrasRetencoesTotal; }
    }

    public decimal ValorLiquidoNfseTotal
    {
      get { return _valorLiquidoNfseTotal; }
    }

    public decimal RetencaoTotal
    {
      get
      {
        // Gross minus net. For example, 5000.00 in services and 4200.00 net give 800.00 withheld
        // for the series.
        return _valorServicosTotal - _valorLiquidoNfseTotal;
      }
    }

    public int NumeroRegistrosTotal
    {
      get { return _numeroRegistrosTotal; }
    }

    protected override object GetIdValue()
    {
      return _id;
    }

    #endregion

    #region Factory Methods

    /// <summary>
    /// Expects a reader already advanced to a row; it reads the current row but does not move the
    /// reader.
    /// </summary>
    internal static NfseTotalSerieChildInfo Get(Csla.Data.SafeDataReader dr)
    {
      return new NfseTotalSerieChildInfo(dr);
    }

    private NfseTotalSerieChildInfo(Csla.Data.SafeDataReader dr)
    {
      Fetch(dr);
    }

    #endregion

    #region Private

    private void Fetch(Csla.Data.SafeDataReader dr)
    {
      // Fetch object fields
      FetchObject(dr);
      // Fetch child collections
      FetchChildren(dr);
    }

    /// <summary>
    /// The column names are the procedure's aliases (Servico, Liquido, TotalRegistro and so on),
    /// not the property names, so renaming either side breaks this mapping.
    /// </summary>
    private void FetchObject(Csla.Data.SafeDataReader dr)
    {
      try
      {
        _rpsSerieTotal = dr.GetString("RpsSerie");
        _valorServicosTotal = dr.GetDecimal("Servico");
        _valorIssTotal = dr.GetDecimal("Iss");
        _valorIrTotal = dr.GetDecimal("Ir");
        _valorPisTotal = dr.GetDecimal("Pis");
        _valorCofinsTotal = dr.GetDecimal("Cofins");
        _valorCsllTotal = dr.GetDecimal("Csll");
        _valorLiquidoNfseTotal = dr.GetDecimal("Liquido");
        _numeroRegistrosTotal = dr.GetInt32("TotalRegistro");
      }
      catch (Exception ex)
      {
        // A failure while reading any column is rethrown as a DataReaderException, so a partly
        // read row never reaches the list.
        throw new Csla.DataReaderException(ex);
      }
    }

    private void FetchChildren(Csla.Data.SafeDataReader dr)
    {
    }

    #endregion
  }
}
