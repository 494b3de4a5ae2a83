/*
 * Holds one read-only row from dbo.Fiscal_Nfse_Relatorio_View; NfseListInfo.ExecuteFetch calls Get
 * once for each reader row. The constructor runs Fetch, which copies the columns into fields
 * through FetchObject, while FetchChildren does nothing. The receipt date and amount received are
 * not read from the database and change only through AtualizarMovimentacao after loading. Derived
 * values, the masked CPF/CNPJ and the total withheld, are computed on each read from the stored
 * fields.
 */
using System;
using System.Data;
using CoreLibrary;
using PrincipalLibrary;

namespace FiscalLibrary.NotaFiscal.Relatorios.Nfse
{
  [Serializable()]
  public class NfseChildInfo : Csla.ReadOnlyBase<NfseChildInfo>
  {
    #region Attributes
    /// <summary>
    /// Overwritten by the Id column in FetchObject.
    /// </summary>
    private Guid _id = Guid.NewGuid();
    private Guid _unidadeOrganizacionalId = Guid.Empty;
    private string _nfseNumero = string.Empty;
    private string _nfseNumeroAbreviado = string.Empty;
    private string _nfseCodigoVerificacao = string.Empty;
    private string _rpsSerie = string.Empty;
    private Csla.SmartDate _nfseDataEmissao = new Csla.SmartDate(DateTime.Today);
    private int _rpsNumero;
    private Csla.SmartDate _rpsDataEmissao = new Csla.SmartDate(DateTime.Today);
    private Csla.SmartDate _dataVencimento = new Csla.SmartDate(DateTime.Today);
    private decimal _valorServicos;
    private decimal _valorPis;
    private decimal _valorCofins;
    private decimal _valorInss;
    private decimal _valorIr;
    private decimal _valorCsll;
    private decimal _valorIss;
    private decimal _valorLiquidoNfse;
    private decimal _valorIssRetido;
    private string _tomadorCpfCnpj = string.Empty;
    private string _tomadorRazaoSocial = string.Empty;
    /// <summary>
    /// Kept as text rather than a SmartDate, and left empty until AtualizarMovimentacao sets it;
    /// FetchObject never reads it.
    /// </summary>
    private string _dataRecebimento = string.Empty;
    private decimal _valorRecebido;
    #endregion

    #region Business Properties and Methods

    [System.ComponentModel.DataObjectField(true, false)]
    public Guid Id
    {
      get { return _id; }
    }

    public Guid UnidadeOrganizacionalId
    {
      get { return _unidadeOrganizacionalId; }
    }

    public string NfseNumero
    {
      get { return _nfseNumero; }
    }

    public string NfseNumeroAbreviado
    {
      get { return _nfseNumeroAbreviado; }
    }

    public string NfseCodigoVerificacao
    {
      get { return _nfseCodigoVerificacao; }
    }

    public string RpsSerie
    {
      get { return _rpsSerie; }
    }

    public DateTime NfseDataEmissao
    {
      get { return _nfseDataEmissao.Date; }
    }

    public string NfseDataEmissaoString
    {
      get { return _nfseDataEmissao.Text; }
    }

    public int RpsNumero
    {
      get { return _rpsNumero; }
    }

    public DateTime RpsDataEmissao
    {
      get { return _rpsDataEmissao.Date; }
    }

    public string RpsDataEmissaoString
    {
      get { return _rpsDataEmissao.Text; }
    }

    public DateTime DataVencimento
    {
      get { return _dataVencimento.Date; }
    }

    public string DataVencimentoString
    {
      get { return _dataVencimento.Text; }
    }

    public decimal ValorServicos
    {
      get { return _valorServicos; }
    }

    public decimal ValorPis
    {
      get { return _valorPis; }
    }

    public decimal ValorCofins
    {
      get { return _valorCofins; }
    }

    public decimal ValorInss
    {
      get { return _valorInss; }
    }

    public decimal ValorIr
    {
      get { return _valorIr; }
    }

    public decimal ValorCsll
    {
      get { return _valorCsll; }
    }

    public decimal ValorIss
    {
      get { return _valorIss; }
    }

    public decimal ValorLiquidoNfse
    {
      get { return _valorLiquidoNfse; }
    }

    public decimal ValorIssRetido
    {
      get { return _valorIssRetido; }
    }

    public string TomadorCpfCnpj
    {
      get { return _tomadorCpfCnpj; }
    }

    public string TomadorCpfCnpjFormatado
    {
      get 
      { 
        // Both a CPF-shaped mask and a CNPJ-shaped mask are passed; RenderMask decides which one
        // applies to the raw digits.
        return Talberia.MaskedString.RenderMask(
          _tomadorCpfCnpj,
          new string[] { "###.###.###-##", "##.###.###/####-##"});
      }
    }

    public string TomadorRazaoSocial
    {
      get { return _tomadorRazaoSocial; }
    }

    public decimal RetencoesTotal
    {
      // Difference between the gross and net amounts. For example, 1000.00 in services and 850.00
      // net give 150.00; the result is negative if net exceeds gross.
      get { return _valorServicos - _valorLiquidoNfse; }
    }

    public string DataRecebimento
    {
      get { return _dataRecebimento; }
    }

    public decimal ValorRecebido
    {
      get { return _valorRecebido; }
    }

    /// <summary>
    /// CSLA uses this value as the object's identity.
    /// </summary>
    protected override object GetIdValue()
    {
      return _id;
    }

    #endregion

    #region Factory Methods

    /// <summary>
    /// Internal, so only this assembly creates instances; the reader must already be positioned on
    /// a row.
    /// </summary>
    internal static NfseChildInfo Get(Csla.Data.SafeDataReader dr)
    {
      return new NfseChildInfo(dr);
    }

    private NfseChildInfo(Csla.Data.SafeDataReader dr)
    {
      Fetch(dr);
    }

    #endregion

    #region Private

    /// <summary>
    /// Runs FetchObject, then FetchChildren; the latter is empty, so all loaded state comes from
    /// the single current row.
    /// </summary>
    private void Fetch(Csla.Data.SafeDataReader dr)
    {
      // Fetch object fields
      FetchObject(dr);
      // Fetch child collections
      FetchChildren(dr);
    }

    private void FetchObject(Csla.Data.SafeDataReader dr)
    {
      try
      {
        _id = dr.GetGuid("Id");
        _unidadeOrganizacionalId = dr.GetGuid("UnidadeOrganizacionalId");
        _nfseNumero = dr.GetString("NfseNumero");
        _nfseNumeroAbreviado = dr.GetString("NfseNumeroAbreviado");
        _nfseCodigoVerificacao = dr.GetString("NfseCodigoVerificacao");
        _rpsSerie = dr.GetString("RpsSerie");
        // Passing the field's own EmptyIsMin keeps the same empty-date convention for a null
        // column that the initial value uses.
        _nfseDataEmissao = dr.GetSmartDate("NfseDataEmissao", _nfseDataEmissao.EmptyIsMin);
        _rpsNumero = dr.GetInt32("RpsNumero");
        _rpsDataEmissao = dr.GetSmartDate("RpsDataEmissao", _rpsDataEmissao.EmptyIsMin);
        _dataVencimento = dr.GetSmartDate("DataVencimento", _dataVencimento.EmptyIsMin);
        _valorServicos = dr.GetDecimal("ValorServicos");
        _valorPis = dr.GetDecimal("ValorPis");
        _valorCofins = dr.GetDecimal("ValorCofins");
        _valorInss = dr.GetDecimal("ValorInss");
        _valorIr = dr.GetDecimal("ValorIr");
        _valorCsll = dr.GetDecimal("ValorCsll");
        _valorIss = dr.GetDecimal("ValorIss");
        _valorLiquidoNfse = dr.GetDecimal("ValorLiquidoNfse");
        _valorIssRetido = dr.GetDecimal("ValorIssRetido");
        _tomadorCpfCnpj = dr.GetString("TomadorCpfCnpj");
        _tomadorRazaoSocial = dr.GetString("TomadorRazaoSocial");
      }
      catch (Exception ex)
      {
        // A missing column or a type mismatch surfaces as a DataReaderException wrapping the
        // original error, and the instance is not created.
        throw new Csla.DataReaderException(ex);
      }
    }

    private void FetchChildren(Csla.Data.SafeDataReader dr)
    {
    }

    #endregion


    /// <summary>
    /// Sets the receipt date and amount received after loading. Nothing is checked or persisted
    /// here, and each call replaces the earlier values.
    /// </summary>
    public void AtualizarMovimentacao(string data, decimal credito)
    {
      _dataRecebimento = data;
      _valorRecebido = credito;
    }
  }
}
