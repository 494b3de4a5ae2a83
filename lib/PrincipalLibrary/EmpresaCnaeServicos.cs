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
    Guid _id;
    string _codigo = string.Empty, _descricao = string.Empty, _itemListaServico = string.Empty, _descricaoSubItem = string.Empty;
    decimal _aliquota;
    bool _retemPCC, _retemIR;

    public Guid Id { get { return _id; } }
    public string Codigo { get { return _codigo; } }
    public string Descricao { get { return _descricao; } }
    public string ItemListaServico { get { return _itemListaServico; } }
    public string DescricaoSubItem { get { return _descricaoSubItem; } }
    /// <summary>The ISS rate in percent.</summary>
    public decimal Aliquota { get { return _aliquota; } }
    public bool RetemPCC { get { return _retemPCC; } }
    public bool RetemIR { get { return _retemIR; } }
    protected override object GetIdValue() { return _id; }

    private EmpresaCnaeServicoViewChildInfo() { }

    internal static EmpresaCnaeServicoViewChildInfo Get(SafeDataReader dr)
    {
      EmpresaCnaeServicoViewChildInfo item = new EmpresaCnaeServicoViewChildInfo();
      try
      {
        item._id = dr.GetGuid("Id");
        item._codigo = dr.GetString("Codigo");
        item._descricao = dr.GetString("Descricao");
        item._itemListaServico = dr.GetString("ItemListaServico");
        item._descricaoSubItem = dr.GetString("DescricaoSubItem");
        item._aliquota = dr.GetDecimal("Aliquota");
        item._retemPCC = dr.GetBoolean("RetemPCC");
        item._retemIR = dr.GetBoolean("RetemIR");
      }
      catch (Exception ex) { throw new DataReaderException(ex); }
      return item;
    }
  }

  [Serializable()]
  public class EmpresaCnaeServicoViewListInfo : ReadOnlyListBase<EmpresaCnaeServicoViewListInfo, EmpresaCnaeServicoViewChildInfo>
  {
    private EmpresaCnaeServicoViewListInfo() { }

    /// <summary>The service of the unit's CNAE with that municipal tax code.</summary>
    public static EmpresaCnaeServicoViewListInfo GetByCnaeServico(Guid empresaCnaeId, string codigoTributacaoMunicipio)
    {
      return DataPortal.Fetch<EmpresaCnaeServicoViewListInfo>(new FilterCriteria(empresaCnaeId, codigoTributacaoMunicipio));
    }

    [Serializable()]
    private class FilterCriteria
    {
      public Guid EmpresaCnaeId;
      public string Codigo;
      public FilterCriteria(Guid empresaCnaeId, string codigo) { EmpresaCnaeId = empresaCnaeId; Codigo = codigo; }
    }

    private void DataPortal_Fetch(FilterCriteria criteria)
    {
      RaiseListChangedEvents = false;
      using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
      {
        try { cn.Open(); } catch (Exception ex) { throw new DatabaseConnectionException(cn.SqlConnection, ex); }
        using (OtmSqlCommand cm = cn.CreateCommand())
        {
          cm.CommandType = CommandType.StoredProcedure;
          cm.CommandText = "Principal_EmpresasCnaesServicos_GetByCnaeServico";
          cm.Parameters.AddWithValue("@EmpresaCnaeId", criteria.EmpresaCnaeId);
          cm.Parameters.AddWithValue("@Codigo", criteria.Codigo);
          using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
          {
            IsReadOnly = false;
            while (dr.Read()) Add(EmpresaCnaeServicoViewChildInfo.Get(dr));
            IsReadOnly = true;
          }
        }
      }
      RaiseListChangedEvents = true;
    }
  }
}
