/*
 * Declares status and type enums for Nfse and RPS records.
 */
namespace FiscalLibrary.NotaFiscal
{
    public enum NfseStatusRegistro
    {
        Gerado
        , LoteGerado
        , LoteEnviado
        , Aceito
        , Cancelado
        , Rejeitado
    }

    /// <summary>
    /// Explicit values 1 to 3, so casts from stored integers map to fixed members.
    /// </summary>
    public enum RpsTipoEnum
    {
        RPS = 1
        , NotaFiscalConjugada = 2
        , Cupom = 3
    }

    public enum RpsStatusEnum
    {
        Normal = 1
        , Cancelado = 2
    }

    public enum TipoCadastroEnum
    {
        CNPJ
        , CPF
        , NA
    }
}
