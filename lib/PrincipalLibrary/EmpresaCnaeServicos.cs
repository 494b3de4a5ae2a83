/*
 * Finds the municipal service codes registered under one CNAE of a unit, each with its ISS rate
 * and withholding flags, as a read-only CSLA list. GetByCnaeServico sends the CNAE id and the
 * municipal tax code through DataPortal.Fetch. The list's private DataPortal_Fetch then calls the
 * stored procedure Principal_EmpresasCnaesServicos_GetByCnaeServico and adds one child per row.
 * Errors are thrown to the caller, not wrapped in a Mensagem.
 */
using System;
using System.Data;
using Csla;
using Csla.Data;
using CoreLibrary;

namespace PrincipalLibrary.UnidadesOrganizacionais.EmpresaCnaeServicos
{
  /// <summary>A municipal service code of a unit's CNAE, with its ISS rate: Principal_EmpresasCnaesServicos_View.</summary>
  [Serializable()]
  public class EmpresaCnaeServicoViewChildInfo : ReadOnlyBase<EmpresaCnaeServicoViewChildInfo>
  {
    #region Business Properties
    string _codigo = string.Empty;
    string _descricao = string.Empty;
    string _itemListaServico = string.Empty;
    string _descricaoSubItem = string.Empty;
    /// <summary>
    /// A stored 2.0 means 2 percent, which is 0.02 as a fraction. SafeDataReader turns a null
    /// column into 0.
    /// </summary>
    decimal _aliquota;
    /// <summary>
    /// These flags belong to the service row. SafeDataReader reads null as false, so a service with
    /// no value counts as not withholding.
    /// </summary>
    bool _retemPCC;
    bool _retemIR;

    public string Codigo { get { return _codigo; } }
    public string Descricao { get { return _descricao; } }
    public string ItemListaServico { get { return _itemListaServico; } }
    public string DescricaoSubItem { get { return _descricaoSubItem; } }
    /// <summary>The ISS rate in percent.</summary>
    public decimal Aliquota { get { return _aliquota; } }
    public bool RetemPCC { get { return _retemPCC; } }
    public bool RetemIR { get { return _retemIR; } }
    #endregion

    #region Factory Methods
    private EmpresaCnaeServicoViewChildInfo() { }

    /// <summary>
    /// Only the list's fetch calls this, one row at a time.
    /// </summary>
    internal static EmpresaCnaeServicoViewChildInfo Get(SafeDataReader dr)
    {
      EmpresaCnaeServicoViewChildInfo item = new EmpresaCnaeServicoViewChildInfo();
      item.Fetch(dr);
      return item;
    }
    #endregion

    #region Data Access
    private void Fetch(SafeDataReader dr)
    {
      try
      {
        _codigo = dr.GetString("Codigo");
        _descricao = dr.GetString("Descricao");
        _itemListaServico = dr.GetString("ItemListaServico");
        _descricaoSubItem = dr.GetString("DescricaoSubItem");
        _aliquota = dr.GetDecimal("Aliquota");
        _retemPCC = dr.GetBoolean("RetemPCC");
        _retemIR = dr.GetBoolean("RetemIR");
      }
      catch (Exception ex)
      {
        // Any column problem becomes DataReaderException and aborts the whole list fetch.
        throw new DataReaderException(ex);
      }
    }
    #endregion
  }

  [Serializable()]
  public class EmpresaCnaeServicoViewListInfo : ReadOnlyListBase<EmpresaCnaeServicoViewListInfo, EmpresaCnaeServicoViewChildInfo>
  {
    #region Factory Methods
    private EmpresaCnaeServicoViewListInfo() { }

    /// <summary>The service of the unit's CNAE with that municipal tax code.</summary>
    public static EmpresaCnaeServicoViewListInfo GetByCnaeServico(Guid empresaCnaeId, string codigoTributacaoMunicipio)
    {
      // The search is by CNAE id, not CNAE code, so the caller first needs the unit's CNAE row. No
      // match gives an empty list.
      return DataPortal.Fetch<EmpresaCnaeServicoViewListInfo>(new FilterCriteria(empresaCnaeId, codigoTributacaoMunicipio));
    }
    #endregion

    #region Data Access
    [Serializable()]
    private class FilterCriteria
    {
      public Guid EmpresaCnaeId;
      public string Codigo;

      public FilterCriteria(Guid empresaCnaeId, string codigo)
      {
        EmpresaCnaeId = empresaCnaeId;
        Codigo = codigo;
      }
    }

    /// <summary>
    /// The load follows the same pattern as the other lists: notifications off, read-only flag
    /// lifted during Add, both restored at the end.
    /// </summary>
    private void DataPortal_Fetch(FilterCriteria criteria)
    {
      RaiseListChangedEvents = false;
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

        using (OtmSqlCommand cm = cn.CreateCommand())
        {
          cm.CommandType = CommandType.StoredProcedure;
          cm.CommandText = "Principal_EmpresasCnaesServicos_GetByCnaeServico";
          cm.Parameters.AddWithValue("@EmpresaCnaeId", criteria.EmpresaCnaeId);
          cm.Parameters.AddWithValue("@Codigo", criteria.Codigo);
          using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
          {
            IsReadOnly = false;
            while (dr.Read())
              Add(EmpresaCnaeServicoViewChildInfo.Get(dr));
            IsReadOnly = true;
          }
        }
      }
      RaiseListChangedEvents = true;
    }
    #endregion
  }
}
