/*
 * Exercises the IBGE municipality record against its test database. Records are created by code,
 * read back by code or by state and name, renamed, deleted and cleared. The list, search, paging
 * and count queries are then checked against rows the tests insert. Criar is the shared setup
 * step: it saves one record under a code from Novo and returns that code.
 */
using System;
using System.Linq;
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
      // The lookup by state and new name finds the same code, so Save on a loaded record updates
      // it in place rather than adding a second one.
      Assert.True(MunicipioIBGE.TryGet("RS", "Santa Bárbara d'Oeste", out porNome).Sucesso);
      Assert.Equal(codigo, porNome.Codigo);
    }

    [Fact]
    public void TryGet_MunicipioInexistente_DizNaoEncontrado()
    {
      MunicipioIBGE m;
      // Code 1 is expected to have no record; Excluir_SoOMunicipioExcluido relies on the same
      // assumption.
      TalberiaCoreSF.Mensagem mensagem = MunicipioIBGE.TryGet(1, out m);
      Assert.False(mensagem.Sucesso);
      Assert.Equal("Registro não encontrado: MunicipioIBGE.", mensagem.ToString());
    }

    [Fact]
    public void ListasPorUf_ListValueEPesquisa()
    {
      // The suffix is 'A' plus Novo() mod 26. For example, a result of 27 gives 27 % 26 = 1 and
      // the state "TB".
      string uf = "T" + (char)('A' + Novo() % 26);
      Criar(uf, "Cidade B");
      Criar(uf, "Cidade A");
      Criar(uf, "Vila C");

      MunicipioIBGEListValue lista = MunicipioIBGEListValue.Get("Selecione", uf);
      // Entries come back sorted by name, with the caption "Selecione" first, whatever the
      // insertion order B, A, C.
      Assert.Equal(new[] { "Selecione", "Cidade A", "Cidade B", "Vila C" }, lista.Select(i => i.Value).ToArray());

      Assert.Equal(new[] { "Cidade A", "Cidade B", "Vila C" }, MunicipioIBGEViewListInfo.GetByUf(uf).Select(i => i.Municipio).ToArray());
      // Only names matching "Cidade" are kept, so "Vila C" drops out while the order stays
      // alphabetical.
      Assert.Equal(new[] { "Cidade A", "Cidade B" }, MunicipioIBGEViewListInfo.GetPesquisaMunicipioByUf(uf, "Cidade").Select(i => i.Municipio).ToArray());
      // A state with an apostrophe appended yields an empty result rather than an error.
      Assert.Empty(MunicipioIBGEViewListInfo.GetPesquisaMunicipioByUf(uf + "'", "Cidade"));
    }

    [Fact]
    public void PaginaOrdenada_ComTotalEContagemDoFiltro()
    {
      string uf = "P" + (char)('A' + Novo() % 26);
      for (int i = 1; i <= 5; i++) Criar(uf, "Municipio " + i);
      MunicipioIBGEPesquisa pesquisa = MunicipioIBGEPesquisa.New();
      pesquisa.Uf = uf;
      string filtro = pesquisa.GetFilter();

      // The two numbers are inclusive first and last row positions. In the descending order 5, 4,
      // 3, 2, 1, rows 2 to 3 are "Municipio 4" and "Municipio 3". TotalRowCount still counts all
      // five filtered rows.
      MunicipioIBGEViewListInfo pagina = MunicipioIBGEViewListInfo.Get(filtro, "Municipio DESC", 2, 3);
      Assert.Equal(new[] { "Municipio 4", "Municipio 3" }, pagina.Select(i => i.Municipio).ToArray());
      Assert.Equal(5, pagina.TotalRowCount);
      Assert.Equal(2, MunicipioIBGEViewListInfo.Get(filtro, string.Empty, 2, 3).Count);

      Assert.Equal(5, MunicipioIBGEViewListInfo.GetCount(filtro));
      int count;
      // The filter is plain condition text that can be extended with AND; '%5' matches only
      // "Municipio 5".
      Assert.True(MunicipioIBGEViewListInfo.TryGetCount(filtro + " AND Municipio LIKE '%5'", out count).Sucesso);
      Assert.Equal(1, count);
    }

    [Fact]
    public void Excluir_SoOMunicipioExcluido()
    {
      int fica = Criar("AM", "Fica");
      int sai = Criar("AM", "Sai");
      MunicipioIBGE m = MunicipioIBGE.Get(sai);
      m.Delete();
      // Delete only marks the record; the row is gone once Save runs.
      m.Save();
      Assert.False(MunicipioIBGE.Get(sai).HasData);
      Assert.True(MunicipioIBGE.Get(fica).HasData);

      MunicipioIBGE semRegistro = MunicipioIBGE.Get(1);
      semRegistro.Delete();
      // Deleting a code that has no record leaves the other rows untouched.
      semRegistro.Save();
      Assert.True(MunicipioIBGE.Get(fica).HasData);
    }

    [Fact]
    public void Clear_EsvaziaATabela()
    {
      Criar("MG", "Qualquer");
      Assert.True(MunicipioIBGE.TryClear().Sucesso);
      // GetCount without a filter counts every row in the table.
      Assert.Equal(0, MunicipioIBGEViewListInfo.GetCount());
    }
  }
}
