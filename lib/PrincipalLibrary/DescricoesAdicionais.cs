using System;
using System.Data;
using Csla;
using Csla.Data;
using CoreLibrary;
using TalberiaCoreSF;

namespace PrincipalLibrary.UnidadesOrganizacionais.DescricoesAdicionais
{
  /// <summary>
  /// A text a unit adds to its NFS-e descriptions when its condition holds: Principal_DescricoesAdicionais_View.
  /// </summary>
  [Serializable()]
  public class DescricoesAdicionaisViewChildInfo : ReadOnlyBase<DescricoesAdicionaisViewChildInfo>
  {
    Guid _id;
    bool _ativo;
    string _condicao = string.Empty, _descricao = string.Empty;

    public Guid Id { get { return _id; } }
    public bool Ativo { get { return _ativo; } }
    public string Condicao { get { return _condicao; } }
    public string Descricao { get { return _descricao; } }
    protected override object GetIdValue() { return _id; }

    private DescricoesAdicionaisViewChildInfo() { }

    internal static DescricoesAdicionaisViewChildInfo Get(SafeDataReader dr)
    {
      DescricoesAdicionaisViewChildInfo item = new DescricoesAdicionaisViewChildInfo();
      try
      {
        item._id = dr.GetGuid("Id");
        item._ativo = dr.GetBoolean("Ativo");
        item._condicao = dr.GetString("Condicao");
        item._descricao = dr.GetString("Descricao");
      }
      catch (Exception ex) { throw new DataReaderException(ex); }
      return item;
    }
  }

  [Serializable()]
  public class DescricoesAdicionaisViewListInfo : ReadOnlyListBase<DescricoesAdicionaisViewListInfo, DescricoesAdicionaisViewChildInfo>
  {
    private DescricoesAdicionaisViewListInfo() { }

    /// <summary>The unit's active additional descriptions, in their order.</summary>
    public static Mensagem TryGetByDescricoesAdicionaisAtiva(Guid unidadeOrganizacionalId, out DescricoesAdicionaisViewListInfo list)
    {
      Mensagem mensagem = new Mensagem();
      list = null;
      try
      {
        list = DataPortal.Fetch<DescricoesAdicionaisViewListInfo>(new FilterCriteria(unidadeOrganizacionalId));
      }
      catch (Exception ex)
      {
        ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
      }
      return mensagem;
    }

    [Serializable()]
    private class FilterCriteria
    {
      public Guid UnidadeOrganizacionalId;
      public FilterCriteria(Guid unidadeOrganizacionalId) { UnidadeOrganizacionalId = unidadeOrganizacionalId; }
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
          cm.CommandText = "Principal_DescricoesAdicionais_GetAtivas";
          cm.Parameters.AddWithValue("@UnidadeId", criteria.UnidadeOrganizacionalId);
          using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
          {
            IsReadOnly = false;
            while (dr.Read()) Add(DescricoesAdicionaisViewChildInfo.Get(dr));
            IsReadOnly = true;
          }
        }
      }
      RaiseListChangedEvents = true;
    }
  }
}
