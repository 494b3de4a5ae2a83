/*
 * Loads one organisational unit by its id as a read-only CSLA object with its names, address and
 * contact fields. Get goes through DataPortal.Fetch to the private DataPortal_Fetch, which runs
 * the stored procedure Principal_UnidadesOrganizacionais_Get and copies one row. Get lets errors
 * propagate. TryGet reports both failures and a missing row through the returned Mensagem instead.
 */
using System;
using System.Data;
using Csla;
using Csla.Data;
using CoreLibrary;
using TalberiaCoreSF;

namespace PrincipalLibrary.UnidadesOrganizacionais
{
  /// <summary>An organisational unit (a company or branch): Principal_UnidadesOrganizacionais.</summary>
  [Serializable()]
  public class UnidadeOrganizacional : ReadOnlyBase<UnidadeOrganizacional>
  {
    #region Business Properties
    /// <summary>
    /// All strings start empty and stay so when no row is read, so the properties never return
    /// null.
    /// </summary>
    string _nomeFantasia = string.Empty, _nomeRazaoSocial = string.Empty, _logradouro = string.Empty, _numero = string.Empty;
    string _complemento = string.Empty, _bairro = string.Empty, _municipio = string.Empty, _uf = string.Empty, _cep = string.Empty;
    string _email = string.Empty, _telefone1DDD = string.Empty, _telefone1 = string.Empty;

    public string NomeFantasia { get { return _nomeFantasia; } }
    public string NomeRazaoSocial { get { return _nomeRazaoSocial; } }
    public string Logradouro { get { return _logradouro; } }
    public string Numero { get { return _numero; } }
    public string Complemento { get { return _complemento; } }
    public string Bairro { get { return _bairro; } }
    public string Municipio { get { return _municipio; } }
    public string Uf { get { return _uf; } }
    public string Cep { get { return _cep; } }
    public string Email { get { return _email; } }
    public string Telefone1DDD { get { return _telefone1DDD; } }
    public string Telefone1 { get { return _telefone1; } }
    #endregion

    #region Factory Methods
    private UnidadeOrganizacional() { }

    public static UnidadeOrganizacional Get(Guid id)
    {
      // Exceptions from the connection, the procedure or the reader reach the caller. A missing id
      // does not throw; it returns an object without data.
      return DataPortal.Fetch<UnidadeOrganizacional>(new Criteria(id));
    }

    public static Mensagem TryGet(Guid id, out UnidadeOrganizacional businessObject)
    {
      Mensagem mensagem = new Mensagem();
      // Assigned first so the out parameter is set when the fetch throws; in that case it stays
      // null.
      businessObject = null;
      try
      {
        businessObject = Get(id);
      }
      catch (Exception ex)
      {
        // The handler fills the Mensagem, and the method returns at once without touching
        // businessObject.
        ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
        return mensagem;
      }
      // A missing row returns a non-null but empty object together with a failing Mensagem. The
      // format receives the type name, here "UnidadeOrganizacional".
      if (!businessObject.HasData)
        mensagem = new Mensagem(string.Format(MensagemErroSF.RegistroNaoEncontrado, businessObject.GetType().Name));
      return mensagem;
    }
    #endregion

    #region Data Access
    [Serializable()]
    private class Criteria
    {
      public Guid Id;
      public Criteria(Guid id) { Id = id; }
    }

    private void DataPortal_Fetch(Criteria criteria)
    {
      using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
      {
        try
        {
          cn.Open();
        }
        catch (Exception ex)
        {
          // Only opening the connection is wrapped as DatabaseConnectionException; failures of the
          // procedure call itself propagate unchanged.
          throw new DatabaseConnectionException(cn.SqlConnection, ex);
        }

        using (OtmSqlCommand cm = cn.CreateCommand())
        {
          cm.CommandType = CommandType.StoredProcedure;
          cm.CommandText = "Principal_UnidadesOrganizacionais_Get";
          cm.Parameters.AddWithValue("@Id", criteria.Id);
          using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
          {
            // When ReadData returns false every field keeps its empty default.
            if (!ReadData(dr)) return;
            try
            {
              _nomeFantasia = dr.GetString("NomeFantasia");
              _nomeRazaoSocial = dr.GetString("NomeRazaoSocial");
              _logradouro = dr.GetString("Logradouro");
              _numero = dr.GetString("Numero");
              _complemento = dr.GetString("Complemento");
              _bairro = dr.GetString("Bairro");
              _municipio = dr.GetString("Municipio");
              _uf = dr.GetString("Uf");
              _cep = dr.GetString("Cep");
              _email = dr.GetString("Email");
              _telefone1DDD = dr.GetString("Telefone1DDD");
              _telefone1 = dr.GetString("Telefone1");
            }
            catch (Exception ex) { throw new DataReaderException(ex); }
          }
        }
      }
    }
    #endregion
  }
}
