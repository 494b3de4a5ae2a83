using System;

namespace TalberiaCoreSF
{
  /// <summary>The outcome of a call: a success, or a failure with its text and, if any, its exception.</summary>
  [Serializable]
  public class Mensagem
  {
    readonly string _texto;
    readonly bool _sucesso;
    Exception _exception;

    public Mensagem() { _sucesso = true; _texto = string.Empty; }
    public Mensagem(string texto) { _sucesso = false; _texto = texto; }
    internal Mensagem(Exception exception) : this(exception.Message) { _exception = exception; }

    public bool Sucesso { get { return _sucesso; } }
    public Exception Exception { get { return _exception; } }
    public override string ToString() { return _texto; }
  }

  /// <summary>Turns an exception caught by a Try* call into a failed Mensagem.</summary>
  public static class ExceptionHandlerBlock
  {
    public static void CatchGetBlock(Exception ex, ref Mensagem mensagem) { mensagem = new Mensagem(ex); }
    public static void CatchNewBlock(Exception ex, ref Mensagem mensagem) { mensagem = new Mensagem(ex); }
    public static void CatchDeleteBlock(Exception ex, ref Mensagem mensagem) { mensagem = new Mensagem(ex); }
    public static void CatchSaveBlock(Exception ex, ref Mensagem mensagem) { mensagem = new Mensagem(ex); }
  }

  public static class MensagemErroSF
  {
    public const string RegistroNaoEncontrado = "Registro não encontrado: {0}.";
    public const string ObjetoNaoValido = "O registro não é válido:\r\n{0}";
  }

  public static class MensagemDefeitoSF
  {
    public const string ArgumentoNulo = "Argumento nulo. {0}";
  }
}
