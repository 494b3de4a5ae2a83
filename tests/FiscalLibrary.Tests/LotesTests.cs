/*
 * Drives RPS batches through storage: creation with per-unit numbering, status changes and their
 * guards, registering the delivery protocol, paged search and the stored XML copy. NovoLote saves
 * a minimal valid batch, and the tests that need notes create the emitter, taker and notes through
 * the NotaFiscal base helpers. Registering a protocol updates the batch and every note linked to
 * it, so those notes are saved with the batch id before the call.
 */
using System;
using System.IO;
using System.Linq;
using FiscalLibrary.NotaFiscal;
using FiscalLibrary.NotaFiscal.Lotes;
using TalberiaCoreSF;
using Xunit;

namespace FiscalLibrary.Tests
{
  public class LotesTests : NotaFiscal
  {
    /// <summary>
    /// Saves a synchronous version 2.02 batch with a fixed request XML; the assert inside stops the
    /// calling test if the save fails.
    /// </summary>
    static RpsLote NovoLote(Guid unidade, string cnpj)
    {
      RpsLote lote = RpsLote.New();
      lote.UnidadeOrganizacionalId = unidade;
      lote.Versao = "2.02";
      lote.PrestadorCnpj = cnpj;
      lote.PrestadorInscricaoMunicipal = "123456";
      lote.ModoComunicacao = RpsLoteModoComunicacao.Sincrono;
      lote.XmlEspelhoSolicitacao = "<EnviarLoteRpsEnvio/>";
      Assert.True(RpsLote.TrySave(ref lote).Sucesso);
      return lote;
    }

    [Fact]
    public void Lote_SalvaNumeraAlteraObtemEExclui()
    {
      string cnpj = NovoCnpj();
      Guid unidade = CriarEmissor(cnpj);
      RpsLote primeiro = NovoLote(unidade, cnpj);
      RpsLote segundo = NovoLote(unidade, cnpj);
      // Numbers count up per unit from 1, and IdTag is Lote followed by the number.
      Assert.Equal(1, primeiro.NumeroLote);
      Assert.Equal(2, segundo.NumeroLote);
      Assert.Equal("Lote2", segundo.IdTag);
      Assert.Equal(DateTime.Today, primeiro.GeradoDataHora.Date);

      RpsLote lido = RpsLote.Get(primeiro.Id);
      Assert.Equal(RpsLoteModoComunicacao.Sincrono, lido.ModoComunicacao);
      Assert.Equal(RpsLoteStatusRegistro.Pendente, lido.StatusRegistro);
      // Moving to Aceito and saving stamps ProcessadoDataHora with the current date.
      lido.StatusRegistro = RpsLoteStatusRegistro.Aceito;
      Assert.True(RpsLote.TrySave(ref lido).Sucesso);
      lido = RpsLote.Get(primeiro.Id);
      Assert.Equal(DateTime.Today, lido.ProcessadoDataHora.Date);
      Assert.Equal(2, RpsLote.ObterNumeroLote(segundo.Id));
      // An unknown batch id yields number 0 instead of an error.
      Assert.Equal(0, RpsLote.ObterNumeroLote(Guid.NewGuid()));

      Assert.True(RpsLote.TryDelete(segundo.Id).Sucesso);
      RpsLote apagado;
      // After TryDelete, TryGet reports the record as not found with the text below.
      Assert.Equal("Registro não encontrado: RpsLote.", RpsLote.TryGet(segundo.Id, out apagado).ToString());
    }

    [Fact]
    public void Lote_GuardasEValidacao()
    {
      string cnpj = NovoCnpj();
      RpsLote lote = NovoLote(CriarEmissor(cnpj), cnpj);
      lote.ProtocoloNumero = "P-1";
      // Once set, the protocol number can't be cleared; the setter throws.
      Exception ex = Assert.Throws<Exception>(() => lote.ProtocoloNumero = "");
      Assert.Equal("O Lote não pode sobrescrever o número do protocolo com informação em branco.", ex.Message);

      lote.StatusRegistro = RpsLoteStatusRegistro.Aceito;
      // An accepted batch may not become rejected, while the next line shows it may still be
      // cancelled.
      ex = Assert.Throws<Exception>(() => lote.StatusRegistro = RpsLoteStatusRegistro.Rejeitado);
      Assert.Equal("Uma Lote Aceito não pode ser alterado para o status Rejeitado", ex.Message);
      lote.StatusRegistro = RpsLoteStatusRegistro.Cancelado;

      RpsLote invalido = RpsLote.New();
      // A batch with nothing filled fails validation, naming Versao and UnidadeOrganizacionalId
      // among the broken rules.
      Mensagem m = RpsLote.TrySave(ref invalido);
      Assert.False(m.Sucesso);
      Assert.Contains("Versao", m.ToString());
      Assert.Contains("UnidadeOrganizacionalId", m.ToString());
    }

    [Fact]
    public void RegistrarProtocolo_EnviaAsNotasEOLote()
    {
      string cnpj = NovoCnpj(), tomador = NovoCnpj();
      Guid unidade = CriarEmissor(cnpj);
      Guid contato = CriarTomador(tomador, "Cliente");
      RpsLote lote = NovoLote(unidade, cnpj);
      for (int i = 0; i < 2; i++)
      {
        Nfse n = NovaNfse(unidade, cnpj, contato, tomador, 100m);
        // Each note is linked to the batch and marked LoteGerado before saving; these are the
        // notes RegistrarProtocoloNumero then updates.
        n.RpsLoteId = lote.Id;
        n.StatusRegistro = NfseStatusRegistro.LoteGerado;
        Assert.True(Nfse.TrySave(ref n).Sucesso);
      }

      // Registering saves the batch as Enviado with PROT-77 and moves each linked note to
      // LoteEnviado, copying the batch number and writing a return message that starts with the
      // batch number and ends with the protocol.
      lote.RegistrarProtocoloNumero("PROT-77", true);
      Assert.Equal(RpsLoteStatusRegistro.Enviado, RpsLote.Get(lote.Id).StatusRegistro);
      Assert.Equal("PROT-77", RpsLote.Get(lote.Id).ProtocoloNumero);
      NfseViewListInfo notas;
      Assert.True(NfseViewListInfo.ObterPorRpsLoteId(lote.Id, out notas, true).Sucesso);
      Assert.Equal(2, notas.Count);
      Assert.All(notas, x => Assert.Equal(NfseStatusRegistro.LoteEnviado, x.StatusRegistro));
      Assert.All(notas, x => Assert.Equal(lote.NumeroLote, x.NumeroLote));
      Assert.StartsWith("Lote 1 enviado em ", Nfse.Get(notas[0].Id).MensagemRetorno);
      Assert.EndsWith("Protocolo: PROT-77", Nfse.Get(notas[0].Id).MensagemRetorno);

      RpsLote vazio = NovoLote(unidade, cnpj);
      // A batch with no linked note can't register a protocol and throws.
      Exception ex = Assert.Throws<Exception>(() => vazio.RegistrarProtocoloNumero("PROT-78", true));
      Assert.Equal("Nenhuma NFS-e está vinculada ao lote de RPS.", ex.Message);
    }

    [Fact]
    public void Pesquisa_PaginaContaStatusEArgumentos()
    {
      string cnpj = NovoCnpj();
      Guid unidade = CriarEmissor(cnpj);
      // Four batches numbered 1 to 4; only the last is saved as Enviado.
      for (int i = 0; i < 3; i++) NovoLote(unidade, cnpj);
      RpsLote enviado = NovoLote(unidade, cnpj);
      enviado.StatusRegistro = RpsLoteStatusRegistro.Enviado;
      enviado.Save();

      RpsLotePesquisa pesquisa = RpsLotePesquisa.New();
      pesquisa.UnidadeOrganizacionalId = unidade;
      pesquisa.PrestadorCnpj = cnpj;
      string filtro = pesquisa.GetFilter();
      // Sorted by number descending the order is 4, 3, 2, 1, so rows 2 to 3 give 3 and 2;
      // TotalRowCount counts all 4 matches, and NomeFantasia comes from the unit.
      RpsLoteViewListInfo pagina = RpsLoteViewListInfo.Get(filtro, "NumeroLote DESC", 2, 3);
      Assert.Equal(new[] { 3, 2 }, pagina.Select(x => x.NumeroLote).ToArray());
      Assert.Equal(4, pagina.TotalRowCount);
      Assert.Equal("Unidade " + cnpj, pagina[0].NomeFantasia);
      Assert.Equal(4, RpsLoteViewListInfo.GetCount(filtro));
      Assert.Equal(enviado.Id, RpsLoteViewListInfo.GetId(filtro + " AND StatusRegistro = 'E'"));

      RpsLoteViewListInfo pendentes;
      // Only the unit's pending batches come back, in ascending number, so batch 4 is left out.
      Assert.True(RpsLoteViewListInfo.ObterLotesPorStatus(RpsLoteStatusRegistro.Pendente, unidade, out pendentes).Sucesso);
      Assert.Equal(new[] { 1, 2, 3 }, pendentes.Select(x => x.NumeroLote).ToArray());

      RpsLoteViewListInfo nada;
      // TryGet checks its arguments before reading: RowStart 0, RowEnd 2 below RowStart 3, and an
      // empty sort order each fail with the text carried in Exception.
      Assert.Equal("RowStart deve ser maior que 0", RpsLoteViewListInfo.TryGet(filtro, "NumeroLote", 0, 2, out nada).Exception.Message);
      Assert.Equal("RowEnd deve ser maior que RowStart", RpsLoteViewListInfo.TryGet(filtro, "NumeroLote", 3, 2, out nada).Exception.Message);
      Assert.Equal("SortOrder deve ser informado", RpsLoteViewListInfo.TryGet(filtro, "", 1, 2, out nada).Exception.Message);
    }

    [Fact]
    public void EspelhosXml_DoLoteObtemESalvaEmArquivo()
    {
      string cnpj = NovoCnpj();
      RpsLote lote = NovoLote(CriarEmissor(cnpj), cnpj);
      RpsLoteXmlEspelho espelho;
      // The XML copy is read by the batch Id and holds the request saved by NovoLote; an unknown
      // id fails.
      Assert.True(RpsLoteXmlEspelho.TryGet(lote.Id, out espelho).Sucesso);
      Assert.Equal("<EnviarLoteRpsEnvio/>", espelho.XmlEspelhoSolicitacao);
      Assert.False(RpsLoteXmlEspelho.TryGet(Guid.NewGuid(), out espelho).Sucesso);

      string arquivo = Path.GetTempFileName();
      // The file receives exactly the request XML, with nothing added.
      lote.SalvarXmlEmArquivo(arquivo);
      Assert.Equal("<EnviarLoteRpsEnvio/>", File.ReadAllText(arquivo));
      File.Delete(arquivo);
    }
  }
}
