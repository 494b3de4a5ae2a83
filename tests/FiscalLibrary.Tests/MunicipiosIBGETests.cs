using FiscalLibrary.NotaFiscal.MunicipiosIBGE;
using Xunit;

namespace FiscalLibrary.Tests
{
  public class MunicipiosIBGETests : Ambiente
  {
    static int Criar(string uf, string nome)
    {
      int codigo = Novo();
      MunicipioIBGE m = MunicipioIBGE.New(codigo);
      m.Uf = uf;
      m.Municipio = nome;
      m.Save();
      return codigo;
    }

    [Fact]
    public void SalvaEAltera_ObtemPorCodigoEPorUfNome()
    {
      int codigo = Criar("RS", "Esteio Teste");

      MunicipioIBGE m = MunicipioIBGE.Get(codigo);
      Assert.True(m.HasData);
      Assert.Equal("Esteio Teste", m.Municipio);
      m.Municipio = "Santa Bárbara d'Oeste";
      m.Save();

      MunicipioIBGE porNome;
      Assert.True(MunicipioIBGE.TryGet("RS", "Santa Bárbara d'Oeste", out porNome).Sucesso);
      Assert.Equal(codigo, porNome.Codigo);
    }
  }
}
