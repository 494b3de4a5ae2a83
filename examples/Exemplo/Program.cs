// FiscalLibrary as its callers use it: a municipality, a unit with its fiscal data and a series, a contact with
// its fiscal data, an NFS-e created for the unit, saved and found again, and a batch that registers its protocol.
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Security.Principal;
using CoreLibrary;
using FiscalLibrary.ContatosDadosFiscais;
using FiscalLibrary.NotaFiscal;
using FiscalLibrary.NotaFiscal.Lotes;
using FiscalLibrary.NotaFiscal.MunicipiosIBGE;
using FiscalLibrary.NotaFiscal.Series;
using FiscalLibrary.UnidadesOrganizacionaisDadosFiscais;
using TalberiaCoreSF;

static class Exemplo
{
  static void Main()
  {
    CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("pt-BR");
    // Sets the principal that CSLA exposes as the current user, with this identity name and
    // exactly these three roles.
    Csla.ApplicationContext.User = new GenericPrincipal(new GenericIdentity("exemplo"),
      new[] { "Financeiro_RpsGet", "Financeiro_SerieAdd", "Financeiro_RpsUpdate" });

    // The municipality of the service.
    MunicipioIBGE municipio;
    // The lookup comes first so a rerun reuses the existing row. The record is created and saved
    // with its state and name only when TryGet does not succeed.
    if (!MunicipioIBGE.TryGet(4314902, out municipio).Sucesso)
    {
      municipio = MunicipioIBGE.New(4314902);
      municipio.Uf = "RS";
      municipio.Municipio = "Porto Alegre";
      municipio.Save();
    }

    // The unit, its CNAE and the contact belong to PrincipalLibrary's registry, kept by another module.
    Guid unidade = Guid.NewGuid(), cnae = Guid.NewGuid(), contato = Guid.NewGuid();
    // Each Guid is inserted into the SQL text by Sql's string.Format, inside quotes, in its
    // default hyphenated form.
    Sql("INSERT INTO Principal_UnidadesOrganizacionais (Id, NomeFantasia, NomeRazaoSocial, CpfCnpj, Logradouro, Numero, Bairro, Municipio, Uf, Cep, Email, Telefone1DDD, Telefone1) " +
        "VALUES ('{0}', 'Talberia Sistemas', 'Talberia Sistemas Ltda', '11.222.333/0001-81', 'Rua dos Andradas', '1000', 'Centro', 'Porto Alegre', 'RS', '90020-000', 'nfse@talberia.com.br', '51', '30304040')", unidade);
    Sql("INSERT INTO Principal_EmpresasCnaes VALUES ('{0}', '{1}', 6204000, 'Consultoria em tecnologia da informação')", cnae, unidade);
    Sql("INSERT INTO Principal_EmpresasCnaesServicos VALUES ('{0}', '{1}', '010700', 'Suporte técnico em informática', '1.07', 'Suporte técnico', 2.0, 1, 1)", Guid.NewGuid(), cnae);
    Sql("INSERT INTO Principal_Contatos (Id, CPF_CNPJ, Nome_RazaoSocial, InscricaoMunicipal, CEP, Logradouro, Numero, Bairro, Municipio, UF, Telefone1DDD, Telefone1, Email) " +
        "VALUES ('{0}', '33.444.555/0001-81', 'Mercado Central S.A.', '998877', '90010-000', 'Av. Borges de Medeiros', '500', 'Centro', 'Porto Alegre', 'RS', '51', '32221111', 'fiscal@mercado.com.br')", contato);

    NfseSerie serie = NfseSerie.New();
    serie.Principal_UnidadeOrganizacionalId = unidade;
    serie.NomeSerie = "A";
    serie.Descricao = "Serviços";
    Verificar(NfseSerie.TrySave(ref serie), "série");

    UnidadeOrganizacionalDadoFiscal dadoFiscal = UnidadeOrganizacionalDadoFiscal.New();
    dadoFiscal.Principal_UnidadeOrganizacionalId = unidade;
    dadoFiscal.MunicipioCodigoIBGE = 4314902;
    dadoFiscal.SerieRPS = "A";
    dadoFiscal.Nfse_SerieId = serie.Id;
    dadoFiscal.PadraoNfse = "Outro";
    Verificar(UnidadeOrganizacionalDadoFiscal.TrySave(ref dadoFiscal), "dados fiscais da unidade");

    ContatoDadoFiscal contatoFiscal = ContatoDadoFiscal.New();
    contatoFiscal.ContatoId = contato;
    contatoFiscal.CPF_CNPJ = "33.444.555/0001-81";
    contatoFiscal.MunicipioCodigoIBGE = 4314902;
    contatoFiscal.RetemIR = true;
    contatoFiscal.RetemPCC = true;
    Verificar(ContatoDadoFiscal.TrySave(ref contatoFiscal), "dados fiscais do contato");

    // The NFS-e, as the issuing screen fills it.
    Nfse nfse;
    Verificar(Nfse.TryNew(out nfse, unidade), "nova NFS-e");
    nfse.PrestadorCnpj = "11.222.333/0001-81";
    nfse.PrestadorInscricaoMunicipal = "123456";
    nfse.RpsSerie = "A";
    nfse.ContatoId = contato;
    // The contact was stored with a masked CNPJ, while the tomador gets the bare 14 digits. The
    // check that follows returns a Mensagem that Verificar turns into an exception.
    nfse.TomadorCpfCnpj = "33444555000181";
    Verificar(nfse.ValidarDadosContatoParaEmissaoNfse(), "tomador");
    nfse.CodigoNaturezaOperacao = 1;
    nfse.CodigoCnae = 6204000;
    nfse.CodigoTributacaoMunicipio = "010700";
    nfse.ServicoUf = "RS";
    nfse.ServicoMunicipio = "Porto Alegre";
    nfse.Descricao = "Suporte técnico mensal";
    // The rates are copied from the unit's saved fiscal data. This program sets none of them, so
    // they are whatever that save left.
    nfse.AliquotaPis = dadoFiscal.AliquotaPIS;
    nfse.AliquotaCofins = dadoFiscal.AliquotaCOFINS;
    nfse.AliquotaCsll = dadoFiscal.AliquotaCS;
    nfse.AliquotaIr = dadoFiscal.AliquotaIR;
    nfse.ValorServicos = 2500m;
    Verificar(Nfse.TrySave(ref nfse), "NFS-e");

    NfsePesquisa pesquisa = NfsePesquisa.New();
    pesquisa.TomadorRazaoSocial = "Mercado";
    // The date is passed as text, so its format follows the pt-BR culture set at the start.
    pesquisa.RpsDataEmissaoDe = DateTime.Today.ToString("d");
    NfseViewListInfo notas = NfseViewListInfo.Get(pesquisa.GetFilter(), "RpsNumero", true);
    foreach (NfseViewChildInfo nota in notas)
      Console.WriteLine("RPS {0} série {1} de {2:d} para {3}: serviços {4:C}", nota.RpsNumero, nota.RpsSerie, nota.RpsDataEmissao, nota.TomadorRazaoSocial, nota.ValorServicos);
    Console.WriteLine("Impostos: ISS {0:C}, IR {1:C}, PIS {2:C}, COFINS {3:C}, CSLL {4:C}; líquido {5:C}",
      nfse.ValorIss, nfse.ValorIr, nfse.ValorPis, nfse.ValorCofins, nfse.ValorCsll, nfse.ValorLiquidoNfse);
    Console.WriteLine("Totais: {0} nota(s), serviços {1:C}, líquido {2:C}, PCC {3:C}",
      notas.Totalizadores.NumeroRegistros, notas.Totalizadores.ValorTotal, notas.Totalizadores.ValorLiquidoTotal, notas.Totalizadores.ValorTotalPCC);

    // The batch that takes the note to the municipality.
    RpsLote lote = RpsLote.New();
    lote.UnidadeOrganizacionalId = unidade;
    lote.Versao = "2.02";
    lote.PrestadorCnpj = nfse.PrestadorCnpj;
    lote.PrestadorInscricaoMunicipal = nfse.PrestadorInscricaoMunicipal;
    lote.QuantidadeRps = 1;
    Verificar(RpsLote.TrySave(ref lote), "lote");
    // The batch is saved first so that lote.Id is the stored one. The note then points at it,
    // takes the LoteGerado status and is saved again.
    nfse.RpsLoteId = lote.Id;
    nfse.StatusRegistro = NfseStatusRegistro.LoteGerado;
    Verificar(Nfse.TrySave(ref nfse), "NFS-e no lote");
    lote.RegistrarProtocoloNumero("2026000123", true);
    // Batch and note are both read back with Get, so this line shows their stored status rather
    // than the objects in memory.
    Console.WriteLine("Lote {0} {1}, protocolo {2}; NFS-e: {3}", lote.NumeroLote, RpsLote.Get(lote.Id).StatusRegistroString,
      lote.ProtocoloNumero, NfseStatusRegistroListValue.GetName(Nfse.Get(nfse.Id).StatusRegistro));
  }

  static void Verificar(Mensagem mensagem, string passo)
  {
    // Concatenating the Mensagem calls its ToString. The exception names the step and stops Main
    // at the first failed step.
    if (!mensagem.Sucesso) throw new InvalidOperationException(passo + ": " + mensagem);
  }

  static void Sql(string sql, params object[] valores)
  {
    // Fills the {n} placeholders with string.Format and runs the text on a new connection from
    // CoreDatabase.PrincipalConnections. The using blocks dispose the command and the connection
    // even when the command throws.
    using (SqlConnection cn = new SqlConnection(CoreDatabase.PrincipalConnections))
    using (SqlCommand cm = new SqlCommand(string.Format(sql, valores), cn))
    {
      cn.Open();
      cm.ExecuteNonQuery();
    }
  }
}
