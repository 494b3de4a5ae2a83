/*
 * Punctuates an all-digit string of 11 digits as a CPF or of 14 digits as a CNPJ; null gives an
 * empty string.
 */
namespace UtilLibrary
{
  public static class FormatHelpers
  {
    /// <summary>11 digits as a CPF (000.000.000-00), 14 as a CNPJ (00.000.000/0000-00); anything else unchanged.</summary>
    public static string FormatarCpfCnpj(string valor)
    {
      if (valor == null) return string.Empty;
      // A value with any non-digit, such as one already punctuated, is returned unchanged.
      foreach (char c in valor)
      {
        if (!char.IsDigit(c)) return valor;
      }
      if (valor.Length == 11)
        return string.Format("{0}.{1}.{2}-{3}", valor.Substring(0, 3), valor.Substring(3, 3), valor.Substring(6, 3), valor.Substring(9, 2));
      if (valor.Length == 14)
        return string.Format("{0}.{1}.{2}/{3}-{4}", valor.Substring(0, 2), valor.Substring(2, 3), valor.Substring(5, 3), valor.Substring(8, 4), valor.Substring(12, 2));
      return valor;
    }
  }
}
