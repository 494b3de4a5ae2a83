/*
 * Shared fixture for the NFS-e tests. Before each test it sets the "Financeiro_RpsGet" role and
 * makes sure an IBGE record for Porto Alegre exists. Its helpers create an issuing unit with
 * fiscal data and one CNAE service, and a client contact with fiscal data. NovaNfse builds a
 * filled-in NFS-e from those that is ready for TrySave.
 */
using System;
using FiscalLibrary.ContatosDadosFiscais;
using FiscalLibrary.NotaFiscal;
using FiscalLibrary.NotaFiscal.MunicipiosIBGE;
using FiscalLibrary.UnidadesOrganizacionaisDadosFiscais;
using Xunit;

namespace FiscalLibrary.Tests
{
  /// <summary>A unit with its fiscal data and a CNAE service (ISS 2.5 %), and a contact with its fiscal data.</summary>
  public abstract class NotaFiscal : Ambiente
  {
    /// <summary>
    /// This IBGE code is used for the unit, the contact and the note's municipality fields.
    /// </summary>
    protected const int PortoAlegre = 4314902;

    protected NotaFiscal()
    {
      Usuario("Financeiro_RpsGet");
      MunicipioIBGE m;
      // xUnit builds a new instance per test, so this check runs before each one and recreates the
      // record if Clear_EsvaziaATabela has emptied the table.
      if (!MunicipioIBGE.TryGet(PortoAlegre, out m).Sucesso)
      {
        m = MunicipioIBGE.New(PortoAlegre);
        m.Uf = "RS";
        m.Municipio = "Porto Alegre";
        m.Save();
      }
    }

    protected static Guid CriarEmissor(string cnpj, Action<UnidadeOrganizacionalDadoFiscal> ajustar = null, bool servicoRetem = true)
    {
      Guid unidade = CriarUnidade(cnpj);
      UnidadeOrganizacionalDadoFiscal d = UnidadeOrganizacionalDadoFiscal.New();
      d.Principal_UnidadeOrganizacionalId = unidade;
      d.MunicipioCodigoIBGE = PortoAlegre;
      d.SerieRPS = "A";
      d.PadraoNfse = "Outro";
      // ajustar runs after the defaults and before the save, so it can override any of them.
      if (ajustar != null) ajustar(d);
      Assert.True(UnidadeOrganizacionalDadoFiscal.TrySave(ref d).Sucesso);
      Guid cnae = Guid.NewGuid();
      // These inserts use positional VALUES and depend on the tables' column order. In the service
      // row, 2.5 is the ISS rate in percent, and the last two values both follow servicoRetem.
      Sql("INSERT INTO Principal_EmpresasCnaes VALUES ('{0}', '{1}', 6204000, 'Consultoria em TI')", cnae, unidade);
      Sql("INSERT INTO Principal_EmpresasCnaesServicos VALUES ('{0}', '{1}', '010700', 'Suporte técnico em informática', '1.07', 'Suporte técnico', 2.5, {2}, {2})", Guid.NewGuid(), cnae, servicoRetem ? 1 : 0);
      return unidade;
    }

    protected static Guid CriarTomador(string cpfCnpj, string nome, Action<ContatoDadoFiscal> ajustar = null, string inscricaoMunicipal = "", string cep = "90010-000", string municipio = "Porto Alegre")
    {
      Guid contato = CriarContato(cpfCnpj, nome, inscricaoMunicipal, municipio, cep);
      ContatoDadoFiscal c = ContatoDadoFiscal.New();
      c.ContatoId = contato;
      c.CPF_CNPJ = cpfCnpj;
      c.InscricaoMunicipal = inscricaoMunicipal;
      // The fiscal record gets the Porto Alegre code whatever municipio is passed, unless ajustar
      // changes it; the municipio text only goes to CriarContato.
      c.MunicipioCodigoIBGE = PortoAlegre;
      if (ajustar != null) ajustar(c);
      Assert.True(ContatoDadoFiscal.TrySave(ref c).Sucesso);
      return contato;
    }

    /// <summary>A note of the unit to the contact, filled as the NFS-e screen fills it.</summary>
    protected static Nfse NovaNfse(Guid unidade, string prestadorCnpj, Guid contato, string tomadorCpfCnpj, decimal valor, string serie = "A")
    {
      Nfse n;
      // TryNew fills the provider from the unit first, and the assignments below add the provider,
      // client and service fields the tests save with.
      Assert.True(Nfse.TryNew(out n, unidade).Sucesso);
      n.PrestadorCnpj = prestadorCnpj;
      n.PrestadorInscricaoMunicipal = "123456";
      n.RpsSerie = serie;
      n.ContatoId = contato;
      n.TomadorRazaoSocial = "Cliente";
      n.TomadorEndereco = "Av. Brasil";
      n.TomadorBairro = "Centro";
      n.TomadorMunicipio = "Porto Alegre";
      n.TomadorUf = "RS";
      n.CodigoCnae = 6204000;
      // Code 010700 matches the service row CriarEmissor inserts, which supplies the ISS rate and
      // the list item.
      n.CodigoTributacaoMunicipio = "010700";
      n.Descricao = "Suporte técnico";
      n.ServicoUf = "RS";
      n.ServicoMunicipio = "Porto Alegre";
      n.TomadorCpfCnpj = tomadorCpfCnpj;
      n.ValorServicos = valor;
      return n;
    }
  }
}
