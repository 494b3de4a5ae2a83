/*
 * Loads one contact of the registry by CPF/CNPJ as a read-only CSLA object. ObterPorCpfCnpj strips
 * the mask, then DataPortal.Fetch creates an instance and runs its private DataPortal_Fetch. That
 * method runs the stored procedure Principal_Contatos_GetByCpfCnpj and copies one row into the
 * fields. Derived properties such as PessoaJuridica, TelefoneCompleto1 and EmailParaNfse are
 * computed on each read from those fields.
 */
using System;
using System.Data;
using Csla;
using Csla.Data;
using CoreLibrary;

namespace PrincipalLibrary.Contatos
{
  /// <summary>A contact (customer, supplier...) of the registry: Principal_Contatos.</summary>
  [Serializable()]
  public class Contato : ReadOnlyBase<Contato>
  {
    #region Business Properties
    Guid _id;
    /// <summary>
    /// Every string field starts empty, so a contact with no row found returns empty strings, not
    /// null.
    /// </summary>
    string _cpfCnpj = string.Empty, _nomeRazaoSocial = string.Empty, _inscricaoMunicipal = string.Empty, _cep = string.Empty;
    string _logradouro = string.Empty, _numero = string.Empty, _complemento = string.Empty, _bairro = string.Empty;
    string _municipio = string.Empty, _uf = string.Empty, _telefone1DDD = string.Empty, _telefone1 = string.Empty;
    string _email = string.Empty, _emailCobranca = string.Empty;

    public Guid Id { get { return _id; } }
    public string CpfCnpj { get { return _cpfCnpj; } }
    public string NomeRazaoSocial { get { return _nomeRazaoSocial; } }
    public string InscricaoMunicipal { get { return _inscricaoMunicipal; } }
    public string Cep { get { return _cep; } }
    public string Logradouro { get { return _logradouro; } }
    public string Numero { get { return _numero; } }
    public string Complemento { get { return _complemento; } }
    public string Bairro { get { return _bairro; } }
    public string Municipio { get { return _municipio; } }
    public string UF { get { return _uf; } }

    /// <summary>A company has a 14-digit CNPJ; a person an 11-digit CPF.</summary>
    public bool PessoaJuridica { get { return Digitos(_cpfCnpj).Length == 14; } }

    public string TelefoneCompleto1
    {
      // Empty when there is no phone. Otherwise DDD 51 and number 32221111 give "(51) 32221111".
      get { return _telefone1 == string.Empty ? string.Empty : string.Format("({0}) {1}", _telefone1DDD, _telefone1); }
    }

    /// <summary>The first e-mail, or the first billing e-mail when there is none.</summary>
    public string EmailParaNfse
    {
      get { return (_email != string.Empty ? _email : _emailCobranca).Split(';')[0]; }
    }
    #endregion

    #region Factory Methods
    private Contato() { }

    /// <summary>Finds the contact by CPF/CNPJ, masked or not.</summary>
    public static bool ObterPorCpfCnpj(string cpfCnpj, out Contato contato)
    {
      // The criterion carries digits only, so masked and unmasked input find the same row. The
      // return value is HasData, and the caller must check it before using the contact.
      contato = DataPortal.Fetch<Contato>(new Criteria(Digitos(cpfCnpj)));
      return contato.HasData;
    }

    static string Digitos(string valor)
    {
      // Null becomes empty. Only dots, dashes and slashes are removed: "11.222.333/0001-81"
      // becomes "11222333000181", while inner spaces or other characters stay.
      return (valor ?? string.Empty).Trim().Replace(".", "").Replace("-", "").Replace("/", "");
    }
    #endregion

    #region Data Access
    [Serializable()]
    private class Criteria
    {
      public string CpfCnpj;
      public Criteria(string cpfCnpj) { CpfCnpj = cpfCnpj; }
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
          // Connection failures are rethrown as DatabaseConnectionException carrying the
          // connection, separate from read errors.
          throw new DatabaseConnectionException(cn.SqlConnection, ex);
        }

        using (OtmSqlCommand cm = cn.CreateCommand())
        {
          cm.CommandType = CommandType.StoredProcedure;
          cm.CommandText = "Principal_Contatos_GetByCpfCnpj";
          cm.Parameters.AddWithValue("@CpfCnpj", criteria.CpfCnpj);
          using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
          {
            // When ReadData returns false the method leaves every field at its default: Guid.Empty
            // and empty strings.
            if (!ReadData(dr)) return;
            // Any failure while copying a column, such as a missing name or a wrong type, is
            // rethrown as DataReaderException.
            try
            {
              _id = dr.GetGuid("Id");
              _cpfCnpj = dr.GetString("CPF_CNPJ");
              _nomeRazaoSocial = dr.GetString("Nome_RazaoSocial");
              _inscricaoMunicipal = dr.GetString("InscricaoMunicipal");
              _cep = dr.GetString("CEP");
              _logradouro = dr.GetString("Logradouro");
              _numero = dr.GetString("Numero");
              _complemento = dr.GetString("Complemento");
              _bairro = dr.GetString("Bairro");
              _municipio = dr.GetString("Municipio");
              _uf = dr.GetString("UF");
              _telefone1DDD = dr.GetString("Telefone1DDD");
              _telefone1 = dr.GetString("Telefone1");
              _email = dr.GetString("Email");
              _emailCobranca = dr.GetString("EmailCobranca");
            }
            catch (Exception ex) { throw new DataReaderException(ex); }
          }
        }
      }
    }
    #endregion
  }
}
