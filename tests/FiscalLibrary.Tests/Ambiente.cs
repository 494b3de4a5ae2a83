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
    static Ambiente()
    {
      CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("pt-BR");
    }

    protected Ambiente()
    {
      CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("pt-BR");
    }

    protected static void Usuario(params string[] papeis)
    {
      Csla.ApplicationContext.User = new GenericPrincipal(new GenericIdentity("teste"), papeis);
    }

    /// <summary>Runs SQL on the test database, for the rows that belong to other parts of the product.</summary>
    protected static void Sql(string sql, params object[] valores)
    {
      using (SqlConnection cn = new SqlConnection(CoreDatabase.PrincipalConnections))
      using (SqlCommand cm = new SqlCommand(string.Format(sql, valores), cn))
      {
        cn.Open();
        cm.ExecuteNonQuery();
      }
    }

    static int _codigo = 9000000 + (int)(DateTime.Now.Ticks % 90000) * 10;
    /// <summary>A number not used before in this run.</summary>
    protected static int Novo() { return Interlocked.Increment(ref _codigo); }
  }
}
