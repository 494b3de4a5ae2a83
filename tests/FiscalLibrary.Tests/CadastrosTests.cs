using System;
using System.Linq;
using FiscalLibrary.NotaFiscal.CodigoVerificacao;
using FiscalLibrary.NotaFiscal.NaturezaOperacao;
using FiscalLibrary.NotaFiscal.ParametrosGalroNix;
using FiscalLibrary.NotaFiscal.RegimeEspecialTributacao;
using FiscalLibrary.NotaFiscal.Series;
using TalberiaCoreSF;
using Xunit;

namespace FiscalLibrary.Tests
{
  /// <summary>The registers an NFS-e draws on: series, verification codes, natures, regimes, GalroNix parameters.</summary>
  public class CadastrosTests : Ambiente
  {
    /// <summary>
    /// The save must succeed, so later steps act on a stored series. It passes s by ref, so the
    /// caller gets whatever the save leaves there.
    /// </summary>
    static NfseSerie CriarSerie(Guid unidade, string nome, bool ativo = true)
    {
      NfseSerie s = NfseSerie.New();
      s.Principal_UnidadeOrganizacionalId = unidade;
      s.NomeSerie = nome;
      s.Descricao = "Série " + nome;
      s.Ativo = ativo;
      Assert.True(NfseSerie.TrySave(ref s).Sucesso);
      return s;
    }

    [Fact]
    public void Serie_SalvaAlteraObtemPesquisaEExclui()
    {
      // The CNPJ repeats across runs, but every query below filters by the new unit id, so the
      // counts stay at two.
      Guid unidade = CriarUnidade("55.666.777/0001-81");
      NfseSerie a = CriarSerie(unidade, "A");
      NfseSerie b = CriarSerie(unidade, "B");
      b.Descricao = "Serviços";
      Assert.True(NfseSerie.TrySave(ref b).Sucesso);
      Assert.Equal("Serviços", NfseSerie.Get(b.Id).Descricao);
      Assert.Equal("A", NfseSerie.ObterNome(a.Id));

      NfseSeriePesquisa pesquisa = NfseSeriePesquisa.New();
      pesquisa.UnidadeOrganizacionalId = unidade;
      // The last two arguments are the first and last row, 1-based and inclusive. Rows 1..1 in
      // descending order give B.
      NfseSerieViewListInfo pagina = NfseSerieViewListInfo.Get(pesquisa.GetFilter(), "NomeSerie DESC", 1, 1);
      Assert.Equal("B", pagina.Single().NomeSerie);
      // Rows 2..2 of two rows give exactly one.
      Assert.Single(NfseSerieViewListInfo.Get(pesquisa.GetFilter(), string.Empty, 2, 2));
      Assert.Equal(2, NfseSerieViewListInfo.GetCount(pesquisa.GetFilter()));
      NfseSerieViewListInfo daUnidade;
      Assert.True(NfseSerieViewListInfo.TryGetByUnidadeOrganizacional(unidade, out daUnidade).Sucesso);
      Assert.Equal(2, daUnidade.Count);

      Assert.True(NfseSerie.TryDelete(a.Id).Sucesso);
      NfseSerie apagada;
      // After a delete, TryGet fails with this exact text rather than throwing.
      Assert.Equal("Registro não encontrado: NfseSerie.", NfseSerie.TryGet(a.Id, out apagada).ToString());
    }

    [Fact]
    public void Serie_UltimaDaUnidadeEUnidadeInexistente_Recusadas()
    {
      NfseSerie unica = CriarSerie(CriarUnidade("66.777.888/0001-81"), "U");
      // A unit must keep at least one series, so deleting its only one is refused.
      Mensagem m = NfseSerie.TryDelete(unica.Id);
      Assert.False(m.Sucesso);
      Assert.Contains("Não é possível excluir a última série", m.ToString());

      NfseSerie orfa = NfseSerie.New();
      // A unit id with no row is refused on save.
      orfa.Principal_UnidadeOrganizacionalId = Guid.NewGuid();
      orfa.NomeSerie = "X";
      m = NfseSerie.TrySave(ref orfa);
      Assert.False(m.Sucesso);
      Assert.Contains("A unidade organizacional da série não existe.", m.ToString());
    }

    [Fact]
    public void SerieListValue_MantemAtualInativa()
    {
      Guid unidade = CriarUnidade("11.222.333/0001-81");
      NfseSerie ativa = CriarSerie(unidade, "A1");
      NfseSerie inativa = CriarSerie(unidade, "I1", false);

      // With only the unit given, inactive series are left out.
      Assert.Equal(new[] { "A1" }, NfseSerieListValue.Get(unidade).Select(x => x.Value).ToArray());
      // Given an initial item and a current id, the inactive current series is kept so a record
      // that points at it can still show it. The initial item comes first, then A1, then I1.
      NfseSerieListValue combo = NfseSerieListValue.Get("(nenhuma)", inativa.Id, unidade);
      Assert.Equal(new[] { "(nenhuma)", "A1", "I1" }, combo.Select(x => x.Value).ToArray());
      Assert.Equal(inativa.Id, combo[2].Key);
      Assert.Equal(ativa.Id, combo[1].Key);
    }

    [Fact]
    public void CodigoVerificacao_SalvaObtemPesquisaEExclui()
    {
      Guid serie = Guid.NewGuid();
      // The key is number plus series. The series id has no stored row, and the save still
      // succeeds.
      RpsCodigoVerificacao c = RpsCodigoVerificacao.New(15, serie);
      c.CodigoVerificacao = "ABC-123";
      Assert.True(RpsCodigoVerificacao.TrySave(ref c).Sucesso);

      Assert.Equal("ABC-123", RpsCodigoVerificacao.Get(15, serie).CodigoVerificacao);
      RpsCodigoVerificacaoViewList lista = RpsCodigoVerificacaoViewList.GetByRpsNumeroRpsSerie(15, serie);
      Assert.Equal("ABC-123", lista.Single().CodigoVerificacao);
      Assert.Equal(15, RpsCodigoVerificacaoViewList.GetRpsNumero(string.Format("RpsSerieId = '{0}'", serie)));
      Assert.Equal(1, RpsCodigoVerificacaoViewList.GetCount(string.Format("RpsSerieId = '{0}'", serie)));
      // Rows 2..3 of a single row are empty.
      Assert.Empty(RpsCodigoVerificacaoViewList.Get(string.Format("RpsSerieId = '{0}'", serie), string.Empty, 2, 3));
      Assert.Equal("ABC-123", lista.FindBy(15).CodigoVerificacao);
      // A missing number throws instead of returning null.
      Assert.Throws<ArgumentException>(() => lista.FindBy(16));

      Assert.True(RpsCodigoVerificacao.TryDelete(15, serie).Sucesso);
      // Get on a deleted key returns an object with HasData false, not an error.
      Assert.False(RpsCodigoVerificacao.Get(15, serie).HasData);
    }

    [Fact]
    public void CodigoVerificacao_NumeroRepetido_Recusado()
    {
      Guid serie = Guid.NewGuid();
      RpsCodigoVerificacao c = RpsCodigoVerificacao.New(7, serie);
      c.CodigoVerificacao = "X1";
      Assert.True(RpsCodigoVerificacao.TrySave(ref c).Sucesso);

      RpsCodigoVerificacao repetido = RpsCodigoVerificacao.New(7, serie);
      repetido.CodigoVerificacao = "X2";
      Mensagem m = RpsCodigoVerificacao.TrySave(ref repetido);
      Assert.False(m.Sucesso);
      // A number repeated in the same series is refused, and the reason is in the exception.
      Assert.Equal("O Número RPS '7' já existe no sistema.", m.Exception.Message);
    }

    [Fact]
    public void Naturezas_PorCodigoEPorPadraoDoMunicipio()
    {
      // The description keeps {0} for the municipality. Get returns it unfilled, while the list
      // fills it in, as shown with Porto Alegre.
      Assert.Equal("Tributação fora do município de {0}", NaturezaOperacaoInfo.Get(2).Descricao);
      NaturezaOperacaoInfo inexistente;
      Assert.False(NaturezaOperacaoInfo.TryGet(999, out inexistente).Sucesso);

      // With an initial item and a municipality: the item goes at index 0, followed by only codes
      // under 51.
      NaturezaOperacaoListValue geral = NaturezaOperacaoListValue.Get("Selecione", "Porto Alegre");
      Assert.Equal("Selecione", geral[0].Value);
      Assert.Equal("Tributação no município de Porto Alegre", geral.Value(1));
      Assert.True(geral.Skip(1).All(x => x.Key < 51));

      // With a municipality alone, the list holds only that municipality's own codes, and each
      // municipality has its own set.
      NaturezaOperacaoListValue esteio = NaturezaOperacaoListValue.Get("Esteio");
      Assert.Equal(new[] { 51, 52, 58, 59, 61, 62, 63, 64, 68, 69, 71, 78 }, esteio.Select(x => x.Key).ToArray());
      Assert.Equal("Tributado em Esteio", esteio.Value(51));

      NaturezaOperacaoListValue passoFundo = NaturezaOperacaoListValue.Get("Passo Fundo");
      Assert.Contains(53, passoFundo.Select(x => x.Key));
      Assert.DoesNotContain(59, passoFundo.Select(x => x.Key));

      Assert.True(NaturezaOperacaoListValue.Get("Serra").All(x => x.Key >= 511));
    }

    [Fact]
    public void RegimesEspeciais_ComESemItemInicial()
    {
      RegimeEspecialTributacaoListValue lista = RegimeEspecialTributacaoListValue.Get();
      RegimeEspecialTributacaoListValue comInicial = RegimeEspecialTributacaoListValue.Get("Nenhum");
      // The initial item adds exactly one entry, at index 0.
      Assert.Equal(lista.Count + 1, comInicial.Count);
      Assert.Equal("Nenhum", comInicial.Value(0));
    }

    [Fact]
    public void GalroNix_NovoSalvaObtemPorUnidadeEExclui()
    {
      Guid unidade = CriarUnidade("22.333.444/0001-81", "Passo Fundo");
      ParametrosGalroNix p;
      Assert.True(ParametrosGalroNix.TryNew(out p).Sucesso);
      // TryNew starts Ambiente at 2.
      Assert.Equal(2, p.Ambiente);
      p.UnidadeOrganizacionalId = unidade;
      p.DiretorioPadrao = @"D:\GalroNix";
      p.NomeCertificado = "certificado.pfx";
      Assert.True(ParametrosGalroNix.TrySave(ref p).Sucesso);

      ParametrosGalroNix lido;
      Assert.True(ParametrosGalroNix.TryGetPorUnOrganizacional(unidade, out lido).Sucesso);
      Assert.Equal("certificado.pfx", lido.NomeCertificado);
      // Derived from DiretorioPadrao, e.g. D:\GalroNix gives D:\GalroNix\Esquemas\. The coat of
      // arms takes the unit's municipality without spaces: Passo Fundo gives PassoFundo.jpg.
      Assert.Equal(@"D:\GalroNix\Esquemas\", lido.DiretorioEsquemas);
      Assert.Equal(@"D:\GalroNix\Templates\Impressao\Brasoes\PassoFundo.jpg", lido.BrasaoCidade);
      Assert.Equal(1, ParametrosGalroNixViewListInfo.GetCount(string.Format(@"UnidadeOrganizacionalId = '{0}' AND DiretorioPadrao = 'D:\GalroNix'", unidade)));
      // Rows 2..3 of one row are empty.
      Assert.Empty(ParametrosGalroNixViewListInfo.Get(string.Format("UnidadeOrganizacionalId = '{0}'", unidade), string.Empty, 2, 3));

      Assert.True(ParametrosGalroNix.TryDelete(p.Id).Sucesso);
      Assert.False(ParametrosGalroNix.TryGet(p.Id, out lido).Sucesso);
    }

    [Fact]
    public void GalroNix_UnidadeInexistente_Recusada()
    {
      ParametrosGalroNix p = ParametrosGalroNix.New();
      p.UnidadeOrganizacionalId = Guid.NewGuid();
      p.DiretorioPadrao = @"D:\GalroNix";
      Mensagem m = ParametrosGalroNix.TrySave(ref p);
      Assert.False(m.Sucesso);
      Assert.Contains("A unidade organizacional dos parâmetros não existe.", m.ToString());
    }
  }
}
