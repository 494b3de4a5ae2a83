/*
 * Checks the parts of the fiscal library that build text and values from fields alone: the SQL
 * filter each search object writes, the maps between stored codes, enums and display names, and
 * two NFS-e helpers for the note number and business days. Every expected filter is compared as an
 * exact string, so clause order, quote doubling, LIKE wildcards, line breaks and trailing spaces
 * all matter.
 */
using System;
using FiscalLibrary.NotaFiscal;
using FiscalLibrary.NotaFiscal.Lotes;
using FiscalLibrary.NotaFiscal.MunicipiosIBGE;
using FiscalLibrary.NotaFiscal.ParametrosGalroNix;
using FiscalLibrary.NotaFiscal.Series;
using Xunit;

namespace FiscalLibrary.Tests
{
  /// <summary>The jobs that need no database: the search filters, the code lists and the NFS-e helpers.</summary>
  public class FiltrosEListasTests : Ambiente
  {
    [Fact]
    public void NfsePesquisa_MontaFiltroComAspasEIntervaloDeDatas()
    {
      NfsePesquisa p = NfsePesquisa.New();
      p.TomadorRazaoSocial = "Padaria D'Ouro";
      p.NfseDataEmissaoDe = "01/02/2026";
      p.NfseDataEmissaoAte = "28/02/2026";

      // The start date becomes >= that day at midnight and the end date becomes < the next day, so
      // 28/02/2026 yields 2026-03-01 and the whole last day is included; the apostrophe in D'Ouro
      // is doubled for SQL.
      Assert.Equal("NfseDataEmissao >= '2026-02-01T00:00:00' AND NfseDataEmissao < '2026-03-01T00:00:00' AND TomadorRazaoSocial LIKE '%Padaria D''Ouro%'",
                   p.GetFilter());
    }

    [Fact]
    public void NfsePesquisa_FiltroGenericoProcuraCnpjFormatado()
    {
      NfsePesquisa p = NfsePesquisa.New();
      // A 14-digit value is also searched in TomadorCpfCnpj in punctuated form,
      // 11.222.333/0001-81, while the other columns get the raw digits.
      p.GenericFilter = "11222333000181";
      string filtro = p.GetFilter();
      Assert.StartsWith("(NfseNumero LIKE '%11222333000181%' OR ", filtro);
      Assert.Contains("TomadorCpfCnpj LIKE '%11.222.333/0001-81%' OR ", filtro);
      Assert.EndsWith("NomeIdentificacaoRapida LIKE '%11222333000181%')", filtro);
    }

    [Fact]
    public void FiltroGenerico_IgualACadaChamadaEGuardaOTextoDigitado()
    {
      NfsePesquisa nfse = NfsePesquisa.New();
      nfse.GenericFilter = "D'Alva";
      string filtro = nfse.GetFilter();
      Assert.Contains("TomadorRazaoSocial LIKE '%D''Alva%'", filtro);
      // Calling GetFilter twice gives the same text and GenericFilter keeps what was typed, so the
      // quote doubling goes only into the output, never back into the property.
      Assert.Equal(filtro, nfse.GetFilter());
      Assert.Equal("D'Alva", nfse.GenericFilter);

      RpsLotePesquisa lote = RpsLotePesquisa.New();
      lote.GenericFilter = "D'Alva";
      filtro = lote.GetFilter();
      Assert.Equal(filtro, lote.GetFilter());
      Assert.Equal("D'Alva", lote.GenericFilter);
    }

    [Fact]
    public void RpsLotePesquisa_MontaFiltro()
    {
      RpsLotePesquisa p = RpsLotePesquisa.New();
      Guid unidade = Guid.NewGuid();
      p.StatusRegistro = "E";
      p.UnidadeOrganizacionalId = unidade;
      // Equal start and end days give a one-day window from 10/03 to 11/03; StatusRegistro is
      // matched with LIKE but without wildcards, and the unit id by equality.
      p.GeradoDataHoraDe = "10/03/2026";
      p.GeradoDataHoraAte = "10/03/2026";
      p.NomeFantasia = "O'Brien";

      Assert.Equal(string.Format("GeradoDataHora >= '2026-03-10T00:00:00' AND GeradoDataHora < '2026-03-11T00:00:00' AND StatusRegistro LIKE 'E' AND UnidadeOrganizacionalId = '{0}' AND NomeFantasia LIKE '%O''Brien%'", unidade),
                   p.GetFilter());

      // A partial date is kept in the property as typed instead of being rejected.
      p.GeradoDataHoraAte = "10/0";
      Assert.Equal("10/0", p.GeradoDataHoraAte);
    }

    [Fact]
    public void NfseSeriePesquisa_EMunicipioIBGEPesquisa_MontamFiltros()
    {
      NfseSeriePesquisa serie = NfseSeriePesquisa.New();
      serie.GenericFilter = "A'1";
      // These two filters join clauses with OR or AND followed by CRLF and end with a space; Uf
      // gets no wildcards, while Municipio and the generic text get % on both sides.
      Assert.Equal("(NomeSerie LIKE '%A''1%' OR\r\nDescricao LIKE '%A''1%' )", serie.GetFilter());

      MunicipioIBGEPesquisa municipio = MunicipioIBGEPesquisa.New();
      municipio.Municipio = "d'Oeste";
      municipio.Uf = "SP";
      Assert.Equal("Municipio LIKE '%d''Oeste%' AND\r\nUf LIKE 'SP' ", municipio.GetFilter());
    }

    [Fact]
    public void ListasDeStatusEModo_ChaveEnumTexto()
    {
      Assert.Equal("LG", NfseStatusRegistroListValue.GetKey(NfseStatusRegistro.LoteGerado));
      Assert.Equal(NfseStatusRegistro.Rejeitado, NfseStatusRegistroListValue.GetTipo("R"));
      Assert.Equal(NfseStatusRegistroListValue.GetName("A"), NfseStatusRegistroListValue.GetName(NfseStatusRegistro.Aceito));
      // Each list maps a short stored key to its enum and display name in both directions; an
      // unknown key like X, or an empty key for GetName, throws a plain Exception.
      Assert.Throws<Exception>(() => NfseStatusRegistroListValue.GetTipo("X"));

      Assert.Equal("P", RpsLoteStatusRegistroListValue.GetKey(RpsLoteStatusRegistro.Pendente));
      Assert.Equal(RpsLoteStatusRegistro.Cancelado, RpsLoteStatusRegistroListValue.GetTipo("C"));
      Assert.Throws<Exception>(() => RpsLoteStatusRegistroListValue.GetName(""));

      Assert.Equal(RpsLoteModoComunicacao.Sincrono, RpsLoteModoComunicacaoListValue.GetTipo("S"));
      Assert.Equal("A", RpsLoteModoComunicacaoListValue.GetKey(RpsLoteModoComunicacao.Assincrono));
    }

    [Fact]
    public void ListasFixas_UfAmbienteECertificado()
    {
      // The text passed in becomes the entry for the empty key, beside the state codes.
      UfListValue ufs = UfListValue.GetUfListValue("Selecione");
      Assert.Equal("Selecione", ufs.Value(string.Empty));
      Assert.True(ufs.ContainsKey("RS"));

      NFSeX.Ambiente ambiente = NFSeX.Ambiente.Homologacao;
      // Environment and certificate type round-trip through a numeric code; code 3 has no
      // environment and throws.
      Assert.Equal(ambiente, ParametrosGalroNixAmbienteListValue.GetEnum(ParametrosGalroNixAmbienteListValue.GetCodigo(ambiente)));
      Assert.Throws<Exception>(() => ParametrosGalroNixAmbienteListValue.GetEnum(3));
      NFSeX.TipoCertificado tipo = NFSeX.TipoCertificado.Memory;
      Assert.Equal(tipo, ParametrosGalroNixTipoCertificadoListValue.GetEnum(ParametrosGalroNixTipoCertificadoListValue.GetCodigo(tipo)));
    }

    [Fact]
    public void Nfse_NumeroAbreviadoEDiaUtil()
    {
      // A 15-character number is shown as its first four characters, a slash, and the rest without
      // leading zeros; a short number is returned unchanged.
      Assert.Equal("2026/123", Nfse.ObterNfseNumeroAbreviado("202600000000123"));
      Assert.Equal("123", Nfse.ObterNfseNumeroAbreviado("123"));
      // 12 and 13 December 2026 are a Saturday and a Sunday and both move to Monday the 14th;
      // Thursday the 10th is already a business day and is kept.
      Assert.Equal(new DateTime(2026, 12, 14), Nfse.CalcularDiaUtil(new DateTime(2026, 12, 12)));
      Assert.Equal(new DateTime(2026, 12, 14), Nfse.CalcularDiaUtil(new DateTime(2026, 12, 13)));
      Assert.Equal(new DateTime(2026, 12, 10), Nfse.CalcularDiaUtil(new DateTime(2026, 12, 10)));
    }
  }
}
