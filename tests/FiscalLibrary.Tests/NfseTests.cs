/*
 * Checks the NFS-e record end to end on top of the NotaFiscal fixture. TryNew fills the provider
 * from the issuing unit, and TrySave numbers the RPS per series while enforcing validation and
 * version checks. The list classes apply filters built by NfsePesquisa, inclusive row ranges, sort
 * orders, totals and the current user's roles. Each test creates its own unit and contact under
 * fresh CNPJs and saves notes through NovaNfse before querying them.
 */
using System;
using System.IO;
using System.Linq;
using FiscalLibrary.NotaFiscal;
using FiscalLibrary.NotaFiscal.Relatorios.Nfse;
using NaturezaOperacao = FiscalLibrary.NotaFiscal.NaturezaOperacao;
using TalberiaCoreSF;
using Xunit;

namespace FiscalLibrary.Tests
{
  public class NfseTests : NotaFiscal
  {
    [Fact]
    public void TryNew_PreencheOPrestadorEAsConsultasDosCampos()
    {
      string cnpj = NovoCnpj();
      Guid unidade = CriarEmissor(cnpj, d => d.CodigoRegimeEspecialTributacao = 3);

      Nfse n;
      Assert.True(Nfse.TryNew(out n, unidade).Sucesso);
      // TryNew copies the provider's name, phone and municipality code from the unit's own
      // records.
      Assert.Equal("Unidade " + cnpj + " Ltda", n.PrestadorRazaoSocial);
      Assert.Equal("(51)33334444", n.PrestadorTelefone);
      Assert.Equal(PortoAlegre, n.PrestadorCodigoMunicipio);

      n.CodigoNaturezaOperacao = 2;
      // The description is looked up from the code and comes back with its {0} placeholder
      // unfilled.
      Assert.Equal("Tributação fora do município de {0}", n.NaturezaOperacaoDescricao);
      n.CodigoRegimeEspecialTributacao = 3;
      Assert.Equal("Sociedade de profissionais", n.RegimeEspecialTributacaoDescricao);
      n.ServicoUf = "RS";
      n.ServicoMunicipio = "porto alegre";
      // Setting state and name resolves the IBGE code; the lowercase name still finds the record
      // the fixture saved as "Porto Alegre".
      Assert.Equal(PortoAlegre, n.ServicoCodigoMunicipio);

      n.CodigoCnae = 6204000;
      Assert.Equal("Consultoria em TI", n.CodigoCnaeDescricao);
      n.CodigoTributacaoMunicipio = "010700";
      // These values come from the service row CriarEmissor inserts for 010700. The stored rate
      // 2.5 is read as 0.025, a percentage divided by 100. Both retention flags were inserted as 1
      // because servicoRetem defaults to true.
      Assert.Equal(0.025m, n.AliquotaIss);
      Assert.Equal("1.07", n.CodigoItemListaServico);
      Assert.Equal("Suporte técnico em informática", n.CodigoTributacaoMunicipioDescricao);
      Assert.True(n.ServicoCnaeRetemPCC);
      Assert.True(n.ServicoCnaeRetemIR);
    }

    [Fact]
    public void SalvaAlteraObtemEExclui()
    {
      string cnpj0 = NovoCnpj();
      string cnpj1 = NovoCnpj();
      Guid unidade = CriarEmissor(cnpj0);
      Guid contato = CriarTomador(cnpj1, "Cliente");
      Nfse n = NovaNfse(unidade, cnpj0, contato, cnpj1, 1000m);
      // On success the message text is empty. The first save assigns RPS number 1, and the tag
      // joins "Rps", series A and that number.
      Assert.Equal("", Nfse.TrySave(ref n).ToString());
      Assert.Equal(1, n.RpsNumero);
      Assert.Equal("RpsA1", n.RpsIdTag);

      Nfse segunda = NovaNfse(unidade, cnpj0, contato, cnpj1, 500m);
      Assert.True(Nfse.TrySave(ref segunda).Sucesso);
      // A second note of the same unit and series gets the next number, 2.
      Assert.Equal(2, segunda.RpsNumero);

      Nfse lida = Nfse.Get(n.Id);
      Assert.True(lida.HasData);
      Assert.Equal(cnpj1, lida.TomadorCpfCnpj);
      Assert.Equal(1000m, lida.ValorServicos);
      Assert.Equal(NfseStatusRegistro.Gerado, lida.StatusRegistro);
      lida.Descricao = "Suporte técnico mensal";
      // TrySave takes the note by ref, and saving lida twice in a row succeeds, unlike the stale
      // copy in VersaoDesatualizada_Recusada.
      Assert.True(Nfse.TrySave(ref lida).Sucesso);
      lida.OutrasInformacoes = "Segunda alteração";
      Assert.True(Nfse.TrySave(ref lida).Sucesso);
      // Discriminacao is built from Descricao followed by CRLF; OutrasInformacoes does not appear
      // in it.
      Assert.Equal("Suporte técnico mensal\r\n", Nfse.Get(n.Id).Discriminacao);

      // Both the static TryDelete and Delete remove by Id. Afterwards TryGet fails with the
      // not-found text and Get returns an object whose HasData is false.
      Assert.True(Nfse.TryDelete(n.Id).Sucesso);
      Nfse apagada;
      Assert.Equal("Registro não encontrado: Nfse.", Nfse.TryGet(n.Id, out apagada).ToString());
      Nfse.Delete(segunda.Id);
      Assert.False(Nfse.Get(segunda.Id).HasData);
    }

    [Fact]
    public void VersaoDesatualizada_Recusada()
    {
      string cnpj0 = NovoCnpj();
      string cnpj1 = NovoCnpj();
      Guid unidade = CriarEmissor(cnpj0);
      Guid contato = CriarTomador(cnpj1, "Cliente");
      Nfse n = NovaNfse(unidade, cnpj0, contato, cnpj1, 100m);
      Assert.True(Nfse.TrySave(ref n).Sucesso);

      // These are two copies of the same saved version. The first save moves the stored version
      // on, so saving the second copy is refused with the concurrency message.
      Nfse primeira = Nfse.Get(n.Id), segunda = Nfse.Get(n.Id);
      primeira.OutrasInformacoes = "primeira";
      Assert.True(Nfse.TrySave(ref primeira).Sucesso);
      segunda.OutrasInformacoes = "segunda";
      Mensagem m = Nfse.TrySave(ref segunda);
      Assert.False(m.Sucesso);
      Assert.Equal("Falha ao salvar o registro: A NFS-e foi alterada ou excluída por outro usuário. Carregue-a novamente.", m.ToString());
    }

    [Fact]
    public void NotaInvalida_NaoSalva()
    {
      string cnpj0 = NovoCnpj();
      Guid unidade = CriarEmissor(cnpj0);
      // A Guid.Empty contact, an empty client name and a zero value each break a rule, and all
      // broken rules come back together in one message.
      Nfse n = NovaNfse(unidade, cnpj0, Guid.Empty, cnpj0, 0m);
      n.TomadorRazaoSocial = string.Empty;
      // 1990 characters alone are within 2000, but with the 24-character Descricao added the text
      // passes the limit, so the rule counts the combined text.
      n.DescricaoAdicional = new string('x', 1990);
      n.Descricao = "Suporte técnico completo";
      // Three months back lands in a month whose taxes are treated as already collected.
      n.Competencia = DateTime.Today.AddMonths(-3);

      Mensagem m = Nfse.TrySave(ref n);
      Assert.False(m.Sucesso);
      string texto = m.ToString();
      Assert.StartsWith("O registro não é válido:", texto);
      Assert.Contains("ContatoId", texto);
      Assert.Contains("TomadorRazaoSocial", texto);
      Assert.Contains("O valor de serviços deve ser maior que zero.", texto);
      Assert.Contains("não pode ultrapassar 2000 caracteres", texto);
      Assert.Contains("recolhimento dos impostos para este mês de competência já foi feito", texto);

      n.Competencia = DateTime.Today.AddDays(1);
      // BrokenRulesCollection is re-evaluated on the property set, without TrySave. Tomorrow
      // breaks the no-future rule, while today breaks no competência rule.
      Assert.Contains("A data da competência não pode ser superior a data do dia da emissão.", n.BrokenRulesCollection.ToString());
      n.Competencia = DateTime.Today;
      Assert.DoesNotContain("competência", n.BrokenRulesCollection.ToString());
    }

    [Fact]
    public void Localiza_PorSerieENumero_EProximoNumeroDaSerie()
    {
      string cnpj0 = NovoCnpj();
      string cnpj1 = NovoCnpj();
      Guid unidade = CriarEmissor(cnpj0);
      Guid contato = CriarTomador(cnpj1, "Cliente");
      Nfse a = NovaNfse(unidade, cnpj0, contato, cnpj1, 10m, "B");
      Assert.True(Nfse.TrySave(ref a).Sucesso);

      Nfse achada;
      Assert.True(Nfse.ObterPorSerieNumeroUnidade("B", 1, unidade, out achada).Sucesso);
      Assert.Equal(a.Id, achada.Id);
      // The overload without a series still finds the note by number within the unit.
      Assert.True(Nfse.ObterPorSerieNumeroUnidade(1, unidade, out achada).Sucesso);
      Assert.Equal(a.Id, achada.Id);
      Nfse nenhuma;
      Assert.Equal("Nenhuma NFS-e encontrada com o número de RPS 99.", Nfse.ObterPorSerieNumeroUnidade(99, unidade, out nenhuma).ToString());

      // Series C has no notes, so the number restarts at 1.
      achada.AtualizarNumeroRpsConformeSerie("C");
      Assert.Equal(1, achada.RpsNumero);
      Nfse b = NovaNfse(unidade, cnpj0, contato, cnpj1, 10m, "B");
      Assert.True(Nfse.TrySave(ref b).Sucesso);
      b.AtualizarNumeroRpsConformeSerie("B");
      Assert.Equal(2, b.RpsNumero);
      achada.AtualizarNumeroRpsConformeSerie("B");
      // b, saved second in series B, stays at 2. achada, moved to C beforehand, gets 3, the number
      // after 1 and 2 already in B.
      Assert.Equal(3, achada.RpsNumero);
    }

    [Fact]
    public void Pesquisa_PaginaTotaisEPapelDoUsuario()
    {
      string cnpj0 = NovoCnpj();
      string cnpj1 = NovoCnpj();
      string cnpj2 = NovoCnpj();
      Guid unidade = CriarEmissor(cnpj0);
      Guid outra = CriarEmissor(cnpj1);
      Guid contato = CriarTomador(cnpj2, "Mercado Central");
      for (int i = 1; i <= 3; i++)
      {
        Nfse n = NovaNfse(unidade, cnpj0, contato, cnpj2, 100m * i);
        Assert.True(Nfse.TrySave(ref n).Sucesso);
      }
      Nfse daOutra = NovaNfse(outra, cnpj1, contato, cnpj2, 50m);
      Assert.True(Nfse.TrySave(ref daOutra).Sucesso);

      NfsePesquisa pesquisa = NfsePesquisa.New();
      pesquisa.TomadorCpfCnpj = cnpj2;
      // The date goes into the filter as text in the current culture's short date format.
      pesquisa.RpsDataEmissaoDe = DateTime.Today.ToString("d");
      string filtro = pesquisa.GetFilter();

      // With a role naming this unit, queries whose last argument is false return only its three
      // notes and leave out the other unit's 50 note.
      Usuario("Financeiro_UnidadeOrganizacionalGet_" + unidade);
      NfseViewListInfo todas = NfseViewListInfo.Get(filtro, "ValorServicos DESC", false);
      // The values come back sorted 300, 200, 100, and Totalizadores sums those three: 3 rows,
      // 600.
      Assert.Equal(new[] { 300m, 200m, 100m }, todas.Select(x => x.ValorServicos).ToArray());
      Assert.Equal(3, todas.Totalizadores.NumeroRegistros);
      Assert.Equal(600m, todas.Totalizadores.ValorTotal);
      Assert.True(todas.ExisteNotaFiscalEmitida);
      // The quick name comes from the contact ("Mercado Central"), not from TomadorRazaoSocial,
      // which NovaNfse sets to "Cliente".
      Assert.Equal("Mercado Central", todas[0].NomeIdentificacaoRapida);

      // Row positions are inclusive, so rows 2 to 3 of RpsNumero 1, 2, 3 give 2 and 3.
      // TotalRowCount is the three filtered notes.
      NfseViewListInfo pagina = NfseViewListInfo.Get(filtro + " AND UnidadeOrganizacionalId = '" + unidade + "'", "RpsNumero", 2, 3, false);
      Assert.Equal(new[] { 2, 3 }, pagina.Select(x => x.RpsNumero).ToArray());
      Assert.Equal(3, pagina.TotalRowCount);
      pagina = NfseViewListInfo.Get(filtro, "ValorServicos", 1, 2, false);
      Assert.Equal(new[] { 100m, 200m }, pagina.Select(x => x.ValorServicos).ToArray());
      Assert.Equal(3, pagina.TotalRowCount);
      // With true the role limit is not applied: four notes match, so rows 2 to 4 give 3. GetCount
      // and GetId also see the other unit's note.
      Assert.Equal(3, NfseViewListInfo.Get(filtro, string.Empty, 2, 4, true).Count);
      Assert.Equal(4, NfseViewListInfo.GetCount(filtro));
      Assert.Equal(daOutra.Id, NfseViewListInfo.GetId(filtro + " AND ValorServicos = 50"));
      Assert.Equal(4, NfseViewListInfo.Get(filtro, true).Count);

      Usuario("Financeiro_RpsGet");
      // A role that names no unit gives no rows at all.
      Assert.Empty(NfseViewListInfo.Get(filtro, false));
    }

    [Fact]
    public void Pesquisa_StatusExato()
    {
      string cnpj0 = NovoCnpj();
      string cnpj1 = NovoCnpj();
      Guid unidade = CriarEmissor(cnpj0);
      Guid contato = CriarTomador(cnpj1, "Cliente");
      Nfse gerada = NovaNfse(unidade, cnpj0, contato, cnpj1, 100m);
      Assert.True(Nfse.TrySave(ref gerada).Sucesso);
      Nfse emLote = NovaNfse(unidade, cnpj0, contato, cnpj1, 200m);
      emLote.StatusRegistro = NfseStatusRegistro.LoteGerado;
      Assert.True(Nfse.TrySave(ref emLote).Sucesso);

      NfsePesquisa pesquisa = NfsePesquisa.New();
      pesquisa.UnidadeOrganizacionalId = unidade.ToString();
      // "G" matches only Gerado; the note saved as LoteGerado in the same unit is left out.
      pesquisa.StatusRegistro = "G";
      Assert.Equal(gerada.Id, NfseViewListInfo.Get(pesquisa.GetFilter(), true).Single().Id);
    }

    [Fact]
    public void BuscasProntas_PorLoteSerieNumeroETomador()
    {
      string cnpj0 = NovoCnpj();
      string cnpj1 = NovoCnpj();
      Guid unidade = CriarEmissor(cnpj0);
      Guid contato = CriarTomador(cnpj1, "Cliente");
      Nfse n = NovaNfse(unidade, cnpj0, contato, cnpj1, 75m, "Z");
      // NfseNumero is set before saving so the lookup by NFS-e number below can find the note.
      n.NfseNumero = "202600000000042";
      Assert.True(Nfse.TrySave(ref n).Sucesso);

      NfseViewListInfo lista;
      Assert.True(NfseViewListInfo.GetByRpsSerieRpsNumeroUnidade("Z", 1, unidade, out lista, true).Sucesso);
      Assert.Equal(n.Id, lista.Single().Id);
      Assert.True(NfseViewListInfo.GetByTomadorRpsSerieRpsNumeroUnidade(cnpj1, "Z", 1, unidade, out lista, true).Sucesso);
      Assert.Single(lista);
      Assert.True(NfseViewListInfo.GetByRpsSerieNfseNumeroUnidade("Z", "202600000000042", unidade, out lista, true).Sucesso);
      Assert.Equal("2026/42", lista.Single().NfseNumeroAbreviado);
      // An unknown batch Id counts as success and yields an empty list, not a failure.
      Assert.True(NfseViewListInfo.ObterPorRpsLoteId(Guid.NewGuid(), out lista, true).Sucesso);
      Assert.Empty(lista);
    }

    [Fact]
    public void NotasQueReteramPCC_SoAsComRetencao()
    {
      string cnpj0 = NovoCnpj();
      string cnpj1 = NovoCnpj();
      Guid unidade = CriarEmissor(cnpj0);
      Guid contato = CriarTomador(cnpj1, "Cliente");
      Nfse com = NovaNfse(unidade, cnpj0, contato, cnpj1, 1000m);
      // Only the note with a PIS value counts as having withheld PCC. ValorTotalPCC sums just its
      // 6.5.
      com.ValorPis = 6.5m;
      Assert.True(Nfse.TrySave(ref com).Sucesso);
      Nfse sem = NovaNfse(unidade, cnpj0, contato, cnpj1, 1000m);
      Assert.True(Nfse.TrySave(ref sem).Sucesso);

      NfseViewListInfo lista = NfseViewListInfo.Get(string.Format("UnidadeOrganizacionalId = '{0}'", unidade), true);
      Assert.Equal(com.Id, lista.NotasFiscaisReteramPCC().Single().Id);
      Assert.Equal(6.5m, lista.Totalizadores.ValorTotalPCC);
    }

    [Fact]
    public void EspelhoXml_ObtemESalvaEmArquivo()
    {
      string cnpj0 = NovoCnpj();
      string cnpj1 = NovoCnpj();
      // The mirror's TryGet below runs under this role.
      Usuario("Financeiro_RpsXmlEspelhoViewGroup");
      Guid unidade = CriarEmissor(cnpj0);
      Guid contato = CriarTomador(cnpj1, "Cliente");
      Nfse n = NovaNfse(unidade, cnpj0, contato, cnpj1, 10m);
      n.XmlEspelho = "<Rps><Numero>1</Numero></Rps>";
      Assert.True(Nfse.TrySave(ref n).Sucesso);

      NfseXmlEspelho espelho;
      Assert.True(NfseXmlEspelho.TryGet(n.Id, out espelho).Sucesso);
      string arquivo = Path.GetTempFileName();
      espelho.SalvarXmlEmArquivo(arquivo);
      // The file holds exactly the stored XML, with no declaration or reformatting added.
      Assert.Equal("<Rps><Numero>1</Numero></Rps>", File.ReadAllText(arquivo));
      File.Delete(arquivo);
      // An Id with no note makes TryGet fail.
      Assert.False(NfseXmlEspelho.TryGet(Guid.NewGuid(), out espelho).Sucesso);
    }

    [Fact]
    public void Relatorios_ListaComCpfCnpjMascaradoETotaisPorSerie()
    {
      string cnpj0 = NovoCnpj();
      Guid unidade = CriarEmissor(cnpj0);
      string cpf = NovoCpf();
      Guid contato = CriarTomador(cpf, "Fulano");
      // The series is "R" plus Novo() mod 1000 (for example 1234 gives "R234") and is used by both
      // report filters below.
      string serie = "R" + (Novo() % 1000);
      Nfse n = NovaNfse(unidade, cnpj0, contato, cpf, 200m, serie);
      n.ValorIr = 3m;
      Assert.True(Nfse.TrySave(ref n).Sucesso);
      Nfse m = NovaNfse(unidade, cnpj0, contato, cpf, 300m, serie);
      Assert.True(Nfse.TrySave(ref m).Sucesso);

      NfseListInfo relatorio = NfseListInfo.Get(string.Format("RpsSerie = '{0}'", serie), "RpsNumero");
      Assert.Equal(cpf, relatorio[0].TomadorCpfCnpjFormatado);
      // Row 0 is RpsNumero 1, the 200 note carrying IR 3, and its retentions are the gap between
      // service value and net value.
      Assert.Equal(relatorio[0].ValorServicos - relatorio[0].ValorLiquidoNfse, relatorio[0].RetencoesTotal);
      relatorio[0].AtualizarMovimentacao("10/12/2026", 197m);
      // AtualizarMovimentacao sets ValorRecebido on the list item to the amount given, here 197 =
      // 200 − 3.
      Assert.Equal(197m, relatorio[0].ValorRecebido);
      Assert.Equal(2, NfseListInfo.GetCount(string.Format("RpsSerie = '{0}'", serie)));

      NfseTotalSerieListInfo totais = NfseTotalSerieListInfo.Get(DateTime.Today, DateTime.Today, serie);
      NfseTotalSerieChildInfo total = totais.Single();
      // Both notes are issued today, so the today-to-today range holds them: 200 + 300 = 500, IR 3
      // from the first only, and 2 rows.
      Assert.Equal(500m, total.ValorServicosTotal);
      Assert.Equal(3m, total.ValorIrTotal);
      Assert.Equal(2, total.NumeroRegistrosTotal);
    }

    [Fact]
    public void Naturezas_ParaANfseConformeOPadraoEOSimples()
    {
      string cnpj0 = NovoCnpj();
      Nfse n;
      Assert.True(Nfse.TryNew(out n, CriarEmissor(cnpj0)).Sucesso);
      // With the unit's own Porto Alegre as provider city, every offered code is below 51.
      Assert.True(NaturezaOperacao.NaturezaOperacaoListValue.Get(n).All(x => x.Key < 51));

      n.PrestadorMunicipio = "Esteio";
      // Naming "Esteio" as the provider city switches the list to the 51–71 set, and
      // OptanteSimplesNacional adds 58, 68 and 78.
      Assert.Equal(new[] { 51, 52, 61, 62, 63, 64, 71 }, NaturezaOperacao.NaturezaOperacaoListValue.Get(n).Select(x => x.Key).ToArray());
      n.OptanteSimplesNacional = true;
      Assert.Equal(new[] { 51, 52, 58, 61, 62, 63, 64, 68, 71, 78 }, NaturezaOperacao.NaturezaOperacaoListValue.Get(n).Select(x => x.Key).ToArray());
      // Entry 51's text has the provider's municipality filled into it.
      Assert.Equal("Tributado em Esteio", NaturezaOperacao.NaturezaOperacaoListValue.Get(n).Value(51));
    }
  }
}
