using System;
using System.Threading;
using System.Data.SqlClient;
using System.Globalization;
using System.Security.Principal;
using CoreLibrary;
using Xunit;

// The tests share one database: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FiscalLibrary.Tests
{
  /// <summary>The callers' setting: pt-BR, and a signed-in user with the roles the library checks.</summary>
  public abstract class Ambiente
  {
    /// <summary>
    /// The default culture reaches threads created later, such as pool threads the library may use,
    /// so their dates and numbers parse as pt-BR.
    /// </summary>
    static Ambiente()
    {
      CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("pt-BR");
    }

    /// <summary>
    /// Setting the default does not change a thread whose culture was already set, so the thread
    /// building each test is set here as well.
    /// </summary>
    protected Ambiente()
    {
      CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("pt-BR");
    }

    protected static void Usuario(params string[] papeis)
    {
      // The roles given are the only ones the library's checks will find; calling with none leaves
      // the user with no roles.
      Csla.ApplicationContext.User = new GenericPrincipal(new GenericIdentity("teste"), papeis);
    }

    /// <summary>Runs SQL on the test database, for the rows that belong to other parts of the product.</summary>
    protected static void Sql(string sql, params object[] valores)
    {
      // Values are put in by string.Format, so any literal brace in the SQL must be doubled, as
      // the descriptions inserted in ImpostosTests are.
      using (SqlConnection cn = new SqlConnection(CoreDatabase.PrincipalConnections))
      using (SqlCommand cm = new SqlCommand(string.Format(sql, valores), cn))
      {
        cn.Open();
        cm.ExecuteNonQuery();
      }
    }

    /// <summary>An organisational unit of PrincipalLibrary's registry.</summary>
    protected static Guid CriarUnidade(string cnpj, string municipio = "Porto Alegre", string uf = "RS")
    {
      Guid id = Guid.NewGuid();
      Sql("INSERT INTO Principal_UnidadesOrganizacionais (Id, NomeFantasia, NomeRazaoSocial, CpfCnpj, Logradouro, Numero, Bairro, Municipio, Uf, Cep, Email, Telefone1DDD, Telefone1) " +
          "VALUES ('{0}', 'Unidade {1}', 'Unidade {1} Ltda', '{1}', 'Rua A', '10', 'Centro', '{2}', '{3}', '90000-000', 'nfse@unidade.com', '51', '33334444')", id, cnpj, municipio, uf);
      return id;
    }

    /// <summary>A contact of PrincipalLibrary's registry.</summary>
    protected static Guid CriarContato(string cpfCnpj, string nome, string inscricaoMunicipal = "", string municipio = "Porto Alegre", string cep = "90010-000")
    {
      Guid id = Guid.NewGuid();
      Sql("INSERT INTO Principal_Contatos (Id, CPF_CNPJ, Nome_RazaoSocial, InscricaoMunicipal, CEP, Logradouro, Numero, Bairro, Municipio, UF, Telefone1DDD, Telefone1, Email, EmailCobranca) " +
          "VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', 'Av. Brasil', '100', 'Centro', '{5}', 'RS', '51', '32221111', '', 'cobranca@cliente.com;outro@cliente.com')", id, cpfCnpj, nome, inscricaoMunicipal, cep, municipio);
      return id;
    }

    /// <summary>A valid CNPJ not used before in this run.</summary>
    protected static string NovoCnpj()
    {
      // Eight digits from Novo, branch 0001, then two check digits. The weights are 5..2,9..2 for
      // the first and 6..2,9..2 for the second; a remainder under 2 gives 0. Example:
      // 11.222.333/0001 gives sum 102, remainder 3, digit 8, then 120, remainder 10, digit 1,
      // which is 11.222.333/0001-81.
      string d = (Novo() % 100000000).ToString("D8") + "0001";
      for (int n = 12; n <= 13; n++)
      {
        int soma = 0;
        for (int i = 0; i < n; i++) soma += (d[i] - '0') * (i < n - 8 ? n - 7 - i : n + 1 - i);
        // Adding an int to a string appends its digit.
        d += soma % 11 < 2 ? 0 : 11 - soma % 11;
      }
      return string.Format("{0}.{1}.{2}/{3}-{4}", d.Substring(0, 2), d.Substring(2, 3), d.Substring(5, 3), d.Substring(8, 4), d.Substring(12));
    }

    /// <summary>A valid CPF not used before in this run.</summary>
    protected static string NovoCpf()
    {
      // Nine digits padded with zeros, then two check digits with weights 10..2 and 11..2 and the
      // same remainder rule as the CNPJ.
      string d = (Novo() % 1000000000).ToString("D9");
      for (int n = 9; n <= 10; n++)
      {
        int soma = 0;
        for (int i = 0; i < n; i++) soma += (d[i] - '0') * (n + 1 - i);
        d += soma % 11 < 2 ? 0 : 11 - soma % 11;
      }
      return string.Format("{0}.{1}.{2}-{3}", d.Substring(0, 3), d.Substring(3, 3), d.Substring(6, 3), d.Substring(9));
    }

    /// <summary>
    /// A start between 9,000,000 and 9,899,990 that depends on the clock, so runs against the
    /// shared database seldom reuse numbers. Uniqueness is only assured within a run.
    /// </summary>
    static int _codigo = 9000000 + (int)(DateTime.Now.Ticks % 90000) * 10;
    /// <summary>A number not used before in this run.</summary>
    protected static int Novo() { return Interlocked.Increment(ref _codigo); }
  }
}
