/*
 * Holds the message texts the library shows, as constants grouped by kind: errors, alerts and
 * restrictions. None of these classes has any behaviour. Texts with a {0} placeholder are format
 * strings that need one argument through string.Format; the others are complete sentences.
 */
namespace Mensagens
{
  public static class MensagemErro
  {
    /// <summary>
    /// These three are format strings: the caller passes the detail, or the RPS number, as argument
    /// {0}.
    /// </summary>
    public const string FalhaAoExcluir = "Falha ao excluir o registro: {0}";
    public const string FalhaAoSalvar = "Falha ao salvar o registro: {0}";
    public const string NfseBuscaPorRpsNumeroNaoEncontrada = "Nenhuma NFS-e encontrada com o número de RPS {0}.";
    public const string NaoCarregouPrestadorDoRPS = "Não foi possível carregar os dados fiscais do prestador do RPS.";
    public const string NFSeLoteRPSNaoVinculadoALote = "Nenhuma NFS-e está vinculada ao lote de RPS.";
  }

  public static class MensagemAlerta
  {
    /// <summary>
    /// Each alert is a complete sentence with no placeholder, shown as it stands.
    /// </summary>
    public const string NfseTomadorSemCep = "O tomador não tem CEP cadastrado.";
    public const string NfseTomadorComCidadeUfInvalido = "A cidade/UF do tomador não foi encontrada na tabela de municípios do IBGE.";
    public const string NfseTomadorOutroMunicipioSemIM = "O tomador de outro município que retém ISS precisa ter a inscrição municipal informada.";
    public const string NfseInscricaoMunicipalTomadorNaoInformada = "A inscrição municipal do tomador não foi informada.";
    public const string NfseTomadorDeveReterISS = "O tomador do município deve reter o ISS.";
    public const string NfsePessoaFisicaNaoRetemIss = "Pessoa física não retém ISS para este prestador.";
    public const string NfsePessoaFisicaSemIM = "A pessoa física que retém ISS precisa ter a inscrição municipal informada.";
  }

  public static class MensagemRestricao
  {
    /// <summary>
    /// Each restriction is named after a database constraint identifier (FK_ or IX_ prefix) and
    /// holds the text for that constraint. ErroExcluirUltimoRegistroUnidadeOrganizacional is the
    /// one that is not named that way.
    /// </summary>
    public const string FK_Principal_UnidadesOrganizacionais_Nfse_Series = "A unidade organizacional da série não existe.";
    public const string ErroExcluirUltimoRegistroUnidadeOrganizacional = "Não é possível excluir a última série da unidade organizacional.";
    public const string IX_Nfse_BaseRetencoes_NfseId_NfseBaseId = "Esta NFS-e já está vinculada como base de retenção.";
    public const string FK_Principal_UnidadesOrganizacionais_Nfse_NfseConfig = "A unidade organizacional dos parâmetros não existe.";
  }
}
