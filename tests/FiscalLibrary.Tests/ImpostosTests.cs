/*
 * Checks how a service note computes its taxes and withholdings from the service value, the
 * taker's registration and the unit's fiscal data, and that the results survive a save and reload.
 * Each test creates its own provider and taker through the NotaFiscal base helpers and builds the
 * note with Nota, which fixes the federal rates and assigns ValorServicos last; that assignment
 * raises the recalculation the asserts read. Further tests cover IR accumulated over one day's
 * notes for the same taker, the links between a note and its retention bases, the alerts from
 * validating the taker's contact data, and the conditional extra description.
 */
using System;
using System.Linq;
using FiscalLibrary.NotaFiscal;
using FiscalLibrary.NotaFiscal.Retencoes;
using FiscalLibrary.NotaFiscal.RetencoesIRRF;
using FiscalLibrary.UnidadesOrganizacionaisDadosFiscais;
using TalberiaCoreSF;
using Xunit;

namespace FiscalLibrary.Tests
{
  /// <summary>The taxes and retentions of a note, its retention bases, the taker's validation, the additional description.</summary>
  public class ImpostosTests : NotaFiscal
  {
    /// <summary>A note with the unit's usual rates: PIS 0.65 %, COFINS 3 %, CSLL 1 %, IR 1.5 %.</summary>
    static Nfse Nota(Guid unidade, string prestador, Guid contato, string tomador, decimal valor, Action<Nfse> antes = null)
    {
      // The adjustment runs before ValorServicos is set, so flags such as TomadorRetemISS or
      // OptanteSimplesNacional are in place when the value triggers the calculation.
      Nfse n = NovaNfse(unidade, prestador, contato, tomador, 0.01m);
      n.AliquotaPis = 0.0065m;
      n.AliquotaCofins = 0.03m;
      n.AliquotaCsll = 0.01m;
      n.AliquotaIr = 0.015m;
      if (antes != null) antes(n);
      n.ValorServicos = valor;
      return n;
    }

    [Fact]
    public void TomadorEmpresa_RetemIrEPcc()
    {
      string prestador = NovoCnpj(), tomador = NovoCnpj();
      Guid unidade = CriarEmissor(prestador);
      // The note is built with a tiny value and the handler attached afterwards, so only the later
      // assignment of 1000 reaches the NfseRecalculada event.
      Nfse n = Nota(unidade, prestador, CriarTomador(tomador, "Cliente"), tomador, 0.02m);
      bool recalculada = false;
      n.NfseRecalculada += () => recalculada = true;
      n.ValorServicos = 1000m;

      Assert.True(recalculada);
      Assert.Equal(1000m, n.BaseCalculo);
      // On 1000 the ISS is 25, IR 15 at 1.5 %, PIS 6.50, CSLL 10 and COFINS 30; the net 938.50 is
      // 1000 minus the four federal withholdings only, as this ISS is not withheld.
      Assert.Equal(25.00m, n.ValorIss);
      Assert.Equal(15.00m, n.ValorIr);
      Assert.Equal(6.50m, n.ValorPis);
      Assert.Equal(10.00m, n.ValorCsll);
      Assert.Equal(30.00m, n.ValorCofins);
      Assert.Equal(938.50m, n.ValorLiquidoNfse);
      Assert.True(Nfse.TrySave(ref n).Sucesso);
      Assert.Equal(938.50m, Nfse.Get(n.Id).ValorLiquidoNfse);
    }

    [Fact]
    public void AbaixoDoMinimo_NaoRetem_ECofinsFicaComOArredondamento()
    {
      string prestador = NovoCnpj(), tomador = NovoCnpj();
      Guid unidade = CriarEmissor(prestador);
      Guid contato = CriarTomador(tomador, "Cliente");

      // At 200 no federal tax is withheld at all.
      Nfse pequena = Nota(unidade, prestador, contato, tomador, 200m);
      Assert.Equal(0m, pequena.ValorIr + pequena.ValorPis + pequena.ValorCofins + pequena.ValorCsll);

      // On 333.33, PIS at 0.65 % is 2.1666 and rounds to 2.17, CSLL at 1 % is 3.3333 and rounds to
      // 3.33; with COFINS at 10.00 the three add up to 15.50, which is 4.65 % of 333.33 rounded.
      Nfse quebrada = Nota(unidade, prestador, contato, tomador, 333.33m);
      Assert.Equal(2.17m, quebrada.ValorPis);
      Assert.Equal(3.33m, quebrada.ValorCsll);
      Assert.Equal(10.00m, quebrada.ValorCofins);
    }

    [Fact]
    public void TomadorPessoaFisica_NaoRetemIrNemPcc()
    {
      string prestador = NovoCnpj();
      Guid unidade = CriarEmissor(prestador);
      string cpf = NovoCpf();
      Nfse n = Nota(unidade, prestador, CriarTomador(cpf, "Fulano"), cpf, 1000m);
      Assert.Equal(TipoCadastroEnum.CPF, n.TomadorTipoCadastro);
      Assert.Equal(0m, n.ValorIr + n.ValorPis + n.ValorCofins + n.ValorCsll);
      Assert.Equal(1000m, n.ValorLiquidoNfse);

      // Cutting the CPF to 7 characters leaves no valid registration, so the taker type becomes
      // NA; the net stays 1000 since nothing is withheld.
      n.TomadorCpfCnpj = cpf.Substring(0, 7);
      Assert.Equal(TipoCadastroEnum.NA, n.TomadorTipoCadastro);
      Assert.Equal(1000m, n.ValorLiquidoNfse);
    }

    [Fact]
    public void IssRetidoPeloTomador()
    {
      string prestador = NovoCnpj(), tomador = NovoCnpj();
      Guid unidade = CriarEmissor(prestador, null, false);
      // ISS of 10 is 2.5 % of 400 and is withheld by the taker, so the net is 400 - 10 = 390 with
      // no federal tax taken.
      Nfse n = Nota(unidade, prestador, CriarTomador(tomador, "Cliente"), tomador, 400m, x => x.TomadorRetemISS = true);
      Assert.True(n.IssRetido);
      Assert.Equal(10.00m, n.ValorIssRetido);
      Assert.Equal(10.00m, n.ValorIss);
      Assert.Equal(390.00m, n.ValorLiquidoNfse);
    }

    [Fact]
    public void SimplesNacional_SoIssNosMunicipiosDaLista()
    {
      string prestador = NovoCnpj(), tomador = NovoCnpj();
      Guid unidade = CriarEmissor(prestador);
      Guid contato = CriarTomador(tomador, "Cliente");
      // For a Simples Nacional provider in the default municipality nothing at all is charged, ISS
      // included; moving the provider to 4307708 brings back ISS of 25 on 1000 while IR stays 0.
      Nfse poa = Nota(unidade, prestador, contato, tomador, 1000m, x => x.OptanteSimplesNacional = true);
      Assert.Equal(0m, poa.ValorIss + poa.ValorIr + poa.ValorPis + poa.ValorCofins + poa.ValorCsll);

      Nfse esteio = Nota(unidade, prestador, contato, tomador, 1000m, x => { x.OptanteSimplesNacional = true; x.PrestadorCodigoMunicipio = 4307708; });
      Assert.Equal(25.00m, esteio.ValorIss);
      Assert.Equal(0m, esteio.ValorIr);
    }

    [Fact]
    public void IrAcumuladoNoDia_VinculaBasesERedistribui()
    {
      string prestador = NovoCnpj(), tomador = NovoCnpj();
      Guid unidade = CriarEmissor(prestador, d => d.RetemIRAcumulativo = true);
      Guid contato = CriarTomador(tomador, "Cliente");
      // The first note of the day, 500, is below the IR limit on its own and withholds nothing.
      Nfse primeira = Nota(unidade, prestador, contato, tomador, 500m);
      Assert.Equal(0m, primeira.ValorIr);
      Assert.True(Nfse.TrySave(ref primeira).Sucesso);

      // The second note, 600, takes IR of 9.00 (1.5 % of 600) and the saved first note is updated
      // to 7.50 (1.5 % of 500), together 1.5 % of the day's 1100; the first note becomes a
      // retention base of the second.
      Nfse segunda = Nota(unidade, prestador, contato, tomador, 600m);
      Assert.Equal(9.00m, segunda.ValorIr);
      Assert.Equal(7.50m, Nfse.Get(primeira.Id).ValorIr);
      Assert.True(segunda.ExisteNfseBaseRetencao);
      Assert.Equal("1", segunda.NfseBaseRetencaoPorRps);
      Assert.True(Nfse.TrySave(ref segunda).Sucesso);

      // Given the current note's Id, the day and the first ten characters of each CNPJ, the list
      // holds only the first note, with its 500 and 7.50.
      RetencoesIrrfListInfo dia = RetencoesIrrfListInfo.Get(segunda.Id, DateTime.Today, prestador.Substring(0, 10), tomador.Substring(0, 10));
      Assert.Equal(primeira.Id, dia.Single().Id);
      Assert.Equal(500m, dia.ValorServicosTotal);
      Assert.Equal(7.50m, dia.ValorIrTotal);
      Assert.True(dia.PermiteRedistribuicaoImpostos);

      NfseBaseRetencaoViewListInfo bases;
      Assert.True(NfseBaseRetencaoViewListInfo.TryGetByNfseId(segunda.Id, out bases).Sucesso);
      Assert.Equal(primeira.Id, bases.Single().NfseBaseId);
      Assert.Equal(7.50m, bases[0].ValorIr);
      // Rows 2 to 3 of a one-row result form an empty page.
      Assert.Empty(NfseBaseRetencaoViewListInfo.Get(string.Format("NfseId = '{0}'", segunda.Id), string.Empty, 2, 3));
    }

    [Fact]
    public void IrAcumulado_SemRedistribuirQuandoUmaNotaJaFoiImpressa()
    {
      string prestador = NovoCnpj(), tomador = NovoCnpj();
      Guid unidade = CriarEmissor(prestador, d => d.RetemIRAcumulativo = true);
      Guid contato = CriarTomador(tomador, "Cliente");
      // With the first note already printed its IR stays 0, and the second note carries the whole
      // 16.50, which is 1.5 % of 500 + 600.
      Nfse primeira = Nota(unidade, prestador, contato, tomador, 500m, x => x.RpsImpresso = true);
      Assert.True(Nfse.TrySave(ref primeira).Sucesso);

      Nfse segunda = Nota(unidade, prestador, contato, tomador, 600m);
      Assert.Equal(16.50m, segunda.ValorIr);
      Assert.Equal(0m, Nfse.Get(primeira.Id).ValorIr);
    }

    [Fact]
    public void BaseRetencao_SalvaObtemExcluiERecusaRepetida()
    {
      string prestador = NovoCnpj(), tomador = NovoCnpj();
      Guid unidade = CriarEmissor(prestador, null, false);
      Nfse baseNota = Nota(unidade, prestador, CriarTomador(tomador, "Cliente"), tomador, 100m);
      Assert.True(Nfse.TrySave(ref baseNota).Sucesso);
      // The referring note id is a new Guid with no note saved under it; only NfseBaseId points at
      // a saved note.
      Guid nota = Guid.NewGuid();

      NfseBaseRetencao b = NfseBaseRetencao.New();
      b.NfseId = nota;
      b.NfseBaseId = baseNota.Id;
      Assert.True(NfseBaseRetencao.TrySave(ref b).Sucesso);
      Assert.Equal(baseNota.Id, NfseBaseRetencao.Get(b.Id).NfseBaseId);
      Assert.Equal(1, NfseBaseRetencaoViewListInfo.GetCount(string.Format("NfseId = '{0}'", nota)));

      NfseBaseRetencao repetida = NfseBaseRetencao.New();
      repetida.NfseId = nota;
      repetida.NfseBaseId = baseNota.Id;
      // The same pair of note and base is refused the second time with the message below.
      Mensagem m = NfseBaseRetencao.TrySave(ref repetida);
      Assert.False(m.Sucesso);
      Assert.Equal("Esta NFS-e já está vinculada como base de retenção.", m.Exception.Message);

      // Delete returns the removed count; DeleteAll then clears every base linked to the note id.
      Assert.Equal(1, NfseBaseRetencao.Delete(b.Id));
      b = NfseBaseRetencao.New();
      b.NfseId = nota;
      b.NfseBaseId = baseNota.Id;
      b.Save();
      NfseBaseRetencao.DeleteAll(nota);
      Assert.Equal(0, NfseBaseRetencaoViewListInfo.GetCount(string.Format("NfseId = '{0}'", nota)));
    }

    /// <summary>
    /// Builds a unit and a taker with the given adjustments, makes a note of 100 and runs the taker
    /// validation; on success it also checks the name, CEP, phone, e-mail and municipality copied
    /// from the contact into the note, and returns the message for the caller to compare.
    /// </summary>
    static Mensagem Validar(Action<UnidadeOrganizacionalDadoFiscal> unidadeAjuste, string tomador, Action<FiscalLibrary.ContatosDadosFiscais.ContatoDadoFiscal> contatoAjuste,
                            string inscricaoNoCadastro = "", string cep = "90010-000", string municipio = "Porto Alegre")
    {
      string prestador = NovoCnpj();
      Guid unidade = CriarEmissor(prestador, unidadeAjuste, false);
      Guid contato = CriarTomador(tomador, "Cliente Validado", contatoAjuste, inscricaoNoCadastro, cep, municipio);
      Nfse n = Nota(unidade, prestador, contato, tomador, 100m);
      Mensagem m = n.ValidarDadosContatoParaEmissaoNfse();
      if (m.Sucesso)
      {
        Assert.Equal("Cliente Validado", n.TomadorRazaoSocial);
        // The CEP 90010-000 arrives as the integer 90010000, without the hyphen.
        Assert.Equal(90010000, n.TomadorCep);
        Assert.Equal("5132221111", n.TomadorTelefone);
        Assert.Equal("cobranca@cliente.com", n.TomadorEmail);
        Assert.Equal(PortoAlegre, n.TomadorCodigoMunicipio);
      }
      return m;
    }

    [Fact]
    public void ValidacaoDoTomador_PreencheEAlerta()
    {
      // A valid taker yields an empty message; each later case breaks one rule and must yield
      // exactly one alert text.
      Assert.Equal("", Validar(null, NovoCnpj(), null).ToString());
      Assert.Equal(Mensagens.MensagemAlerta.NfseTomadorSemCep, Validar(null, NovoCnpj(), null, "", "").ToString());
      Assert.Equal(Mensagens.MensagemAlerta.NfseTomadorComCidadeUfInvalido,
        Validar(null, NovoCnpj(), c => c.MunicipioCodigoIBGE = 0, "", "90010-000", "Atlântida").ToString());
      // The unit accepts ISS withheld by takers of other municipalities and the contact withholds
      // ISS in 4307708 without a municipal registration.
      Assert.Equal(Mensagens.MensagemAlerta.NfseTomadorOutroMunicipioSemIM,
        Validar(d => d.TomadorOutroMunicipioRetemISS = true, NovoCnpj(), c => { c.RetemISS = true; c.MunicipioCodigoIBGE = 4307708; }).ToString());
      Assert.Equal(Mensagens.MensagemAlerta.NfseInscricaoMunicipalTomadorNaoInformada,
        Validar(null, NovoCnpj(), c => c.RetemISS = true).ToString());
      Assert.Equal(Mensagens.MensagemAlerta.NfseTomadorDeveReterISS,
        Validar(d => d.TomadorDoMunicipioRetemISS = true, NovoCnpj(), null).ToString());
      // For a person withholding ISS with registration 99, the default unit gives
      // NfsePessoaFisicaNaoRetemIss; with PessoaFisicaRetemISS on and the registration left out of
      // the contact record, NfsePessoaFisicaSemIM is raised instead.
      Assert.Equal(Mensagens.MensagemAlerta.NfsePessoaFisicaNaoRetemIss,
        Validar(null, NovoCpf(), c => { c.RetemISS = true; c.InscricaoMunicipal = "99"; }, "99").ToString());
      Assert.Equal(Mensagens.MensagemAlerta.NfsePessoaFisicaSemIM,
        Validar(d => d.PessoaFisicaRetemISS = true, NovoCpf(), c => { c.RetemISS = true; c.InscricaoMunicipal = "99"; }).ToString());
    }

    [Fact]
    public void DescricaoAdicional_SoQuandoACondicaoValeComAsTagsResolvidas()
    {
      string prestador = NovoCnpj(), tomador = NovoCnpj();
      Guid unidade = CriarEmissor(prestador, null, false);
      // The doubled braces in the format string store single braces, so the text holds the
      // expression {[Nfse.ValorServicos] * 0.1}; each row has an Ordem and a condition over note
      // fields.
      Sql("INSERT INTO Principal_DescricoesAdicionais (Id, Principal_UnidadesOrganizacionaisId, Ordem, Condicao, Descricao) VALUES ('{0}', '{1}', 1, '[Nfse.ValorServicos] > 1000', 'Tributos aproximados: R$ {{[Nfse.ValorServicos] * 0.1}}')", Guid.NewGuid(), unidade);
      Sql("INSERT INTO Principal_DescricoesAdicionais (Id, Principal_UnidadesOrganizacionaisId, Ordem, Condicao, Descricao) VALUES ('{0}', '{1}', 2, '[Nfse.ValorServicos] < 0', 'Nunca')", Guid.NewGuid(), unidade);
      Sql("INSERT INTO Principal_DescricoesAdicionais (Id, Principal_UnidadesOrganizacionaisId, Ordem, Condicao, Descricao) VALUES ('{0}', '{1}', 3, '[Nfse.IssRetido] = 0', 'ISS devido pelo prestador')", Guid.NewGuid(), unidade);
      Nfse n = Nota(unidade, prestador, CriarTomador(tomador, "Cliente"), tomador, 2000m);

      string texto;
      Assert.True(Nfse.ObterDiscriminacaoAdicional(n, out texto).Sucesso);
      // At 2000 the conditions > 1000 and IssRetido = 0 hold, the expression gives 200 written as
      // 200,00, each kept line ends with a newline, and the < 0 row is dropped.
      Assert.Equal("Tributos aproximados: R$ 200,00" + Environment.NewLine + "ISS devido pelo prestador" + Environment.NewLine, texto);

      n.ValorServicos = 500m;
      Nfse.ObterDiscriminacaoAdicional(n, out texto);
      // At 500 only the ISS row is left.
      Assert.Equal("ISS devido pelo prestador" + Environment.NewLine, texto);

      Sql("INSERT INTO Principal_DescricoesAdicionais (Id, Principal_UnidadesOrganizacionaisId, Ordem, Condicao, Descricao) VALUES ('{0}', '{1}', 4, '[Nfse.ValorServicos > 1', 'Mal formada')", Guid.NewGuid(), unidade);
      // A condition with an unclosed bracket makes the whole call fail, not just that row.
      Assert.False(Nfse.ObterDiscriminacaoAdicional(n, out texto).Sucesso);
    }
  }
}
