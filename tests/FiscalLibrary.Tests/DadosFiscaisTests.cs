/*
 * Exercises the fiscal data of organizational units and of contacts through save, load, change,
 * list and delete round trips. The unit tests start from NovoDadoFiscal and then check values the
 * library derives on load, such as the PIS rate and the municipal NFS-e pattern chosen from the
 * municipality code. The contact tests also cover a save refused for a missing CPF/CNPJ, retention
 * flags dropped for a person, and a paged, counted search over the contact view.
 */
using System;
using System.Linq;
using FiscalLibrary.ContatosDadosFiscais;
using FiscalLibrary.UnidadesOrganizacionaisDadosFiscais;
using PrincipalLibrary.UnidadesOrganizacionais.PadraoNfse;
using TalberiaCoreSF;
using Xunit;

namespace FiscalLibrary.Tests
{
  public class DadosFiscaisTests : Ambiente
  {
    /// <summary>
    /// Builds an unsaved record with series A, the NFS-e pattern Outro and takers in the unit's
    /// municipality withholding ISS; callers then change only the field their test is about.
    /// </summary>
    static UnidadeOrganizacionalDadoFiscal NovoDadoFiscal(Guid unidade, int municipioIBGE)
    {
      UnidadeOrganizacionalDadoFiscal d = UnidadeOrganizacionalDadoFiscal.New();
      d.Principal_UnidadeOrganizacionalId = unidade;
      d.MunicipioCodigoIBGE = municipioIBGE;
      d.SerieRPS = "A";
      d.PadraoNfse = "Outro";
      d.TomadorDoMunicipioRetemISS = true;
      return d;
    }

    [Fact]
    public void Unidade_SalvaAlteraObtemEExclui()
    {
      string cnpj = NovoCnpj();
      Guid unidade = CriarUnidade(cnpj);
      UnidadeOrganizacionalDadoFiscal d = NovoDadoFiscal(unidade, 4307708);
      Assert.True(UnidadeOrganizacionalDadoFiscal.TrySave(ref d).Sucesso);

      d = UnidadeOrganizacionalDadoFiscal.Get(unidade);
      Assert.True(d.HasData);
      // NovoDadoFiscal never assigns AliquotaPIS, so 0.0065 is filled in by the save or the load;
      // the pattern PadraoEsteio and the GalroNix flag follow from municipality 4307708.
      Assert.Equal(0.0065m, d.AliquotaPIS);
      Assert.Equal(PadraoNfseMunicipio.PadraoMunicipio.PadraoEsteio, d.PadraoMunicipio);
      Assert.True(d.EmpresaUtilizaPadraoGalroNix);
      // Changing only the municipality code and saving again switches the derived pattern, as the
      // next TryGet shows with PadraoAbrasf.
      d.MunicipioCodigoIBGE = 3557105;
      Assert.True(UnidadeOrganizacionalDadoFiscal.TrySave(ref d).Sucesso);

      Assert.True(UnidadeOrganizacionalDadoFiscal.TryGet(unidade, out d).Sucesso);
      Assert.Equal(PadraoNfseMunicipio.PadraoMunicipio.PadraoAbrasf, d.PadraoMunicipio);
      Assert.True(d.EmpresaPodeEmitirRPS);
      // EmpresaPodeEmitirRPS is read without saving, so it is computed from PadraoNfse on the
      // object itself; the Otimiza pattern turns it off.
      d.PadraoNfse = "Otimiza";
      Assert.False(d.EmpresaPodeEmitirRPS);

      UnidadeOrganizacionalDadoFiscalViewListInfo lista;
      // The view is searched by the unit's CNPJ and must hold exactly one row, carrying the
      // changed municipality.
      Assert.True(UnidadeOrganizacionalDadoFiscalViewListInfo.TryGetByCpfCnpj(cnpj, out lista).Sucesso);
      Assert.Equal(3557105, lista.Single().MunicipioCodigoIBGE);
      Assert.True(lista[0].TomadorDoMunicipioRetemISS);

      // Delete returns the number of removed rows, so 1 means the record existed once; TryGet then
      // reports failure instead of an empty record.
      Assert.Equal(1, UnidadeOrganizacionalDadoFiscal.Delete(unidade));
      Assert.False(UnidadeOrganizacionalDadoFiscal.TryGet(unidade, out d).Sucesso);
    }

    [Fact]
    public void Unidade_QueEmiteNfseSemCnaeESerie_NaoSalva()
    {
      UnidadeOrganizacionalDadoFiscal d = NovoDadoFiscal(CriarUnidade("22.333.444/0001-81"), 4314100);
      // With EmiteNfse on, an empty series and the missing CNAE each add an error to the same
      // message, so both texts appear, while no PIS rate error is expected.
      d.SerieRPS = string.Empty;
      d.EmiteNfse = true;

      Mensagem m = UnidadeOrganizacionalDadoFiscal.TrySave(ref d);
      Assert.False(m.Sucesso);
      Assert.Contains("CNAE é obrigatório", m.ToString());
      Assert.Contains("Série RPS é obrigatória", m.ToString());
      Assert.DoesNotContain("Alíquota PIS", m.ToString());
    }

    [Fact]
    public void Unidade_QueEmiteNfseSemSerieId_NaoSalva()
    {
      UnidadeOrganizacionalDadoFiscal d = NovoDadoFiscal(CriarUnidade(NovoCnpj()), 4314100);
      // CNAE, service CNAE and operation nature are filled, leaving the series identifier missing;
      // SerieRPS still holds A, so the check that ends the message is on the series id, not on the
      // series letter.
      d.CnaeId = d.CnaeServicoId = Guid.NewGuid();
      d.CodigoNaturezaOperacaoPrincipal = 1;
      d.EmiteNfse = true;
      Mensagem m = UnidadeOrganizacionalDadoFiscal.TrySave(ref d);
      Assert.False(m.Sucesso);
      Assert.EndsWith("Cód. Série RPS é obrigatória", m.ToString());
    }

    [Fact]
    public void Contato_SalvaAlteraObtemEExclui()
    {
      Guid contato = CriarContato("33.444.555/0001-81", "Cliente Ltda");
      ContatoDadoFiscal c = ContatoDadoFiscal.New();
      c.ContatoId = contato;
      c.CPF_CNPJ = "33.444.555/0001-81";
      c.MunicipioCodigoIBGE = 4314902;
      c.RetemIR = true;
      c.RetemPCC = true;
      Assert.True(ContatoDadoFiscal.TrySave(ref c).Sucesso);

      // The record is read back before changing it; CPF_CNPJ is assigned again before each save,
      // since a save without it is refused, as the CPF test shows.
      c = ContatoDadoFiscal.Get(contato);
      Assert.True(c.HasData && c.RetemIR && c.RetemPCC);
      c.CPF_CNPJ = "33.444.555/0001-81";
      c.PrazoFaturamento = 30;
      Assert.True(ContatoDadoFiscal.TrySave(ref c).Sucesso);
      Assert.Equal(30, ContatoDadoFiscal.Get(contato).PrazoFaturamento);

      c = ContatoDadoFiscal.Get(contato);
      c.CPF_CNPJ = "33.444.555/0001-81";
      // Delete only marks the loaded object; the row goes away when Save runs, which is why
      // HasData is false afterwards.
      c.Delete();
      c.Save();
      Assert.False(ContatoDadoFiscal.Get(contato).HasData);
    }

    [Fact]
    public void Contato_PessoaFisicaNaoRetemEFaltaCpfRecusa()
    {
      string cpf = NovoCpf();
      Guid contato = CriarContato(cpf, "Fulano");
      ContatoDadoFiscal c = ContatoDadoFiscal.New();
      c.ContatoId = contato;
      c.RetemIR = c.RetemPCC = c.RetemISS = true;

      // A contact whose fiscal data has no CPF_CNPJ is refused, and the text comes in Exception
      // rather than as a validation rule.
      Mensagem m = ContatoDadoFiscal.TrySave(ref c);
      Assert.False(m.Sucesso);
      Assert.Equal("INFORMAR O CPFCNPJ NOS DADOS FISCAIS", m.Exception.Message);

      c.CPF_CNPJ = cpf;
      // Once the CPF is given the save succeeds, yet the reload shows all three retention flags
      // false for this person.
      Assert.True(ContatoDadoFiscal.TrySave(ref c).Sucesso);
      c = ContatoDadoFiscal.Get(contato);
      Assert.False(c.RetemIR || c.RetemPCC || c.RetemISS);

      c.CPF_CNPJ = cpf;
      // With a municipal registration, RetemISS is kept for the person after saving.
      c.InscricaoMunicipal = "12345";
      c.RetemISS = true;
      Assert.True(ContatoDadoFiscal.TrySave(ref c).Sucesso);
      Assert.True(ContatoDadoFiscal.Get(contato).RetemISS);
    }

    [Fact]
    public void ContatoView_PesquisaPaginaContaEValoresDerivados()
    {
      // The unique prefix makes the LIKE filter match only the three contacts created here.
      string marca = "Pesquisa" + Novo();
      Guid[] ids = new Guid[3];
      for (int i = 0; i < 3; i++)
      {
        // Three CNPJs sharing one company root, one per contact; each fiscal record is stored with
        // Save rather than TrySave.
        string cnpj = new[] { "44.555.666/0001-81", "44.555.666/0002-62", "44.555.666/0003-43" }[i];
        ids[i] = CriarContato(cnpj, marca + " " + i);
        ContatoDadoFiscal c = ContatoDadoFiscal.New();
        c.ContatoId = ids[i];
        c.CPF_CNPJ = cnpj;
        c.Save();
      }
      string filtro = string.Format("Nome_RazaoSocial LIKE '{0}%'", marca);

      // Rows are counted from 1 and inclusive: sorted descending the names are marca 2, marca 1,
      // marca 0, so rows 2 to 3 give marca 1 and marca 0, while TotalRowCount still counts all 3
      // matches.
      ContatoDadoFiscalViewListInfo pagina = ContatoDadoFiscalViewListInfo.Get(filtro, "Nome_RazaoSocial DESC", 2, 3);
      Assert.Equal(new[] { marca + " 1", marca + " 0" }, pagina.Select(x => x.Nome_RazaoSocial).ToArray());
      Assert.Equal(3, pagina.TotalRowCount);
      // An empty sort order is accepted by Get and still returns the two rows of the range.
      Assert.Equal(2, ContatoDadoFiscalViewListInfo.Get(filtro, string.Empty, 2, 3).Count);
      Assert.Equal(3, ContatoDadoFiscalViewListInfo.GetCount(filtro));
      // GetId returns the Id of the row the filter selects, here the third contact.
      Assert.Equal(ids[2], ContatoDadoFiscalViewListInfo.GetId(string.Format("Nome_RazaoSocial = '{0} 2'", marca)));

      Assert.Equal(marca + " 0", ContatoDadoFiscalViewListInfo.GetById(ids[0]).Single().Nome_RazaoSocial);
    }
  }
}
