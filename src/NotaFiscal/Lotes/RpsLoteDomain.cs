/*
 * Declares the RpsLote status states and the two modes, Assincrono and Sincrono.
 */
namespace FiscalLibrary.NotaFiscal.Lotes
{
    public enum  RpsLoteStatusRegistro
    {
       Pendente
       , Gerado
       , Enviado
       , Aceito
       , Rejeitado
       , Cancelado
    }

    public enum RpsLoteModoComunicacao
    {
        Assincrono,
        Sincrono
    }

}
