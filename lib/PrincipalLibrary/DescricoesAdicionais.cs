/*
 * Reads the additional descriptions of one organisational unit as a read-only CSLA list.
 * TryGetByDescricoesAdicionaisAtiva hands a FilterCriteria with the unit id to DataPortal.Fetch,
 * which runs the list's private DataPortal_Fetch. That method calls the stored procedure
 * Principal_DescricoesAdicionais_GetAtivas and turns each row into a child through the child's
 * internal Get. Failures are not thrown; they come back in the returned Mensagem.
 */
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
    #region Business Properties
    bool _ativo;
    string _condicao = string.Empty;
    string _descricao = string.Empty;

    public bool Ativo { get { return _ativo; } }
    public string Condicao { get { return _condicao; } }
    public string Descricao { get { return _descricao; } }
    #endregion

    #region Factory Methods
    private DescricoesAdicionaisViewChildInfo() { }

    /// <summary>
    /// Internal, so children are only built from a reader positioned on a row by the list's fetch.
    /// </summary>
    internal static DescricoesAdicionaisViewChildInfo Get(SafeDataReader dr)
    {
      DescricoesAdicionaisViewChildInfo item = new DescricoesAdicionaisViewChildInfo();
      item.Fetch(dr);
      return item;
    }
    #endregion

    #region Data Access
    private void Fetch(SafeDataReader dr)
    {
      try
      {
        // SafeDataReader gives false or empty strings for null columns, so a null Condicao reads
        // as "".
        _ativo = dr.GetBoolean("Ativo");
        _condicao = dr.GetString("Condicao");
        _descricao = dr.GetString("Descricao");
      }
      catch (Exception ex)
      {
        throw new DataReaderException(ex);
      }
    }
    #endregion
  }

  [Serializable()]
  public class DescricoesAdicionaisViewListInfo : ReadOnlyListBase<DescricoesAdicionaisViewListInfo, DescricoesAdicionaisViewChildInfo>
  {
    #region Factory Methods
    private DescricoesAdicionaisViewListInfo() { }

    /// <summary>The unit's active additional descriptions, in their order.</summary>
    public static Mensagem TryGetByDescricoesAdicionaisAtiva(Guid unidadeOrganizacionalId, out DescricoesAdicionaisViewListInfo list)
    {
      Mensagem mensagem = new Mensagem();
      // Set before the try so the out parameter is assigned even on failure. Callers must test the
      // Mensagem, because the list is null when it failed.
      list = null;
      try
      {
        list = DataPortal.Fetch<DescricoesAdicionaisViewListInfo>(new FilterCriteria(unidadeOrganizacionalId));
      }
      catch (Exception ex)
      {
        // Turns the exception into the returned Mensagem instead of letting it propagate.
        ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
      }
      return mensagem;
    }
    #endregion

    #region Data Access
    [Serializable()]
    private class FilterCriteria
    {
      public Guid UnidadeOrganizacionalId;

      public FilterCriteria(Guid unidadeOrganizacionalId)
      {
        UnidadeOrganizacionalId = unidadeOrganizacionalId;
      }
    }

    private void DataPortal_Fetch(FilterCriteria criteria)
    {
      // Turns off list-change notifications while rows are added, so bound views are not notified
      // once per row; they are turned back on at the end.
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
          cm.CommandText = "Principal_DescricoesAdicionais_GetAtivas";
          cm.Parameters.AddWithValue("@UnidadeId", criteria.UnidadeOrganizacionalId);
          using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
          {
            // The read-only flag is lifted only to allow Add and is set again once the reader is
            // exhausted. No rows gives an empty list, not null.
            IsReadOnly = false;
            while (dr.Read())
              Add(DescricoesAdicionaisViewChildInfo.Get(dr));
            IsReadOnly = true;
          }
        }
      }
      RaiseListChangedEvents = true;
    }
    #endregion
  }
}
