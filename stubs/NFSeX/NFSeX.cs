// Stand-in for the NFSeX component (the NFS-e transmission component): only the two enums FiscalLibrary
// names, in the order its list classes index them.
namespace NFSeX
{
  public enum Ambiente { Producao, Homologacao }

  public enum TipoCertificado { File, SmartCard, ActiveDirectory, LocalMachine, Memory }
}
