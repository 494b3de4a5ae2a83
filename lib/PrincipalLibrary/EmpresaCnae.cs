/*
 * Finds the CNAEs of one organisational unit that have a given CNAE code, as a read-only CSLA
 * list. GetByCodigoCnae passes the code and unit id to DataPortal.Fetch. The list's private
 * DataPortal_Fetch then calls the stored procedure Principal_EmpresasCnaes_GetByCodigoCnae and
 * builds one child per row through the child's internal Get. There is no Try wrapper, so
 * connection and read errors reach the caller as exceptions.
 */
using System;
using System.Data;
using Csla;
using Csla.Data;
using CoreLibrary;

namespace PrincipalLibrary.UnidadesOrganizacionais.EmpresaCnae
{
  /// <summary>A CNAE (economic activity) of an organisational unit: Principal_EmpresasCnaes_View.</summary>
  [Serializable()]
  public class EmpresaCnaeViewChildInfo : ReadOnlyBase<EmpresaCnaeViewChildInfo>
  {
    #region Business Properties
    Guid _id;
    /// <summary>
    /// Read from a single column that the view already composes; this class does not combine code
    /// and description itself.
    /// </summary>
    string _codigoCnaeDescricao = string.Empty;

    public Guid Id { get { return _id; } }
    public string CodigoCnaeDescricao { get { return _codigoCnaeDescricao; } }
    #endregion

    #region Factory Methods
    private EmpresaCnaeViewChildInfo() { }

    /// <summary>
    /// Used only by the list's fetch, with the reader already on a row.
    /// </summary>
    internal static EmpresaCnaeViewChildInfo Get(SafeDataReader dr)
    {
      EmpresaCnaeViewChildInfo item = new EmpresaCnaeViewChildInfo();
      item.Fetch(dr);
      return item;
    }
    #endregion

    #region Data Access
    private void Fetch(SafeDataReader dr)
    {
      try
      {
        _id = dr.GetGuid("Id");
        _codigoCnaeDescricao = dr.GetString("CodigoCnaeDescricao");
      }
      catch (Exception ex)
      {
        // Column errors become DataReaderException, which the caller of GetByCodigoCnae receives
        // directly.
        throw new DataReaderException(ex);
      }
    }
    #endregion
  }

  [Serializable()]
  public class EmpresaCnaeViewListInfo : ReadOnlyListBase<EmpresaCnaeViewListInfo, EmpresaCnaeViewChildInfo>
  {
    #region Factory Methods
    private EmpresaCnaeViewListInfo() { }

    /// <summary>The unit's CNAE with that code.</summary>
    public static EmpresaCnaeViewListInfo GetByCodigoCnae(int codigoCnae, Guid unidadeOrganizacionalId)
    {
      // The result holds zero or more children, so callers check Count rather than null. An
      // unknown code or a CNAE of another unit gives an empty list.
      return DataPortal.Fetch<EmpresaCnaeViewListInfo>(new FilterCriteria(codigoCnae, unidadeOrganizacionalId));
    }
    #endregion

    #region Data Access
    [Serializable()]
    private class FilterCriteria
    {
      public int CodigoCnae;
      public Guid UnidadeOrganizacionalId;

      public FilterCriteria(int codigoCnae, Guid unidadeOrganizacionalId)
      {
        CodigoCnae = codigoCnae;
        UnidadeOrganizacionalId = unidadeOrganizacionalId;
      }
    }

    /// <summary>
    /// Notifications are suspended and the read-only flag is lifted only while rows are added. Both
    /// are restored once the reader is exhausted.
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
          cm.CommandText = "Principal_EmpresasCnaes_GetByCodigoCnae";
          // The code goes as an int, such as 6204000, together with the unit id, so the same code
          // on another unit does not match.
          cm.Parameters.AddWithValue("@CodigoCnae", criteria.CodigoCnae);
          cm.Parameters.AddWithValue("@UnidadeId", criteria.UnidadeOrganizacionalId);
          using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
          {
            IsReadOnly = false;
            while (dr.Read())
              Add(EmpresaCnaeViewChildInfo.Get(dr));
            IsReadOnly = true;
          }
        }
      }
      RaiseListChangedEvents = true;
    }
    #endregion
  }
}
