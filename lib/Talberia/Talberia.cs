using System;
using System.Text;

namespace Talberia
{
  public static class MaskedString
  {
    /// <summary>
    /// Fills the first mask whose '#' count equals the number of the value's letters and digits (a value
    /// already masked is masked again); otherwise the value unchanged.
    /// </summary>
    public static string RenderMask(string value, params string[] masks)
    {
      if (string.IsNullOrEmpty(value)) return value ?? string.Empty;
      string raw = RemoveMask(value);
      foreach (string mask in masks)
      {
        if (mask.Length - mask.Replace("#", string.Empty).Length != raw.Length) continue;
        StringBuilder sb = new StringBuilder();
        int i = 0;
        foreach (char c in mask) sb.Append(c == '#' ? raw[i++] : c);
        return sb.ToString();
      }
      return value;
    }

    /// <summary>Keeps only the letters and digits.</summary>
    public static string RemoveMask(string value)
    {
      StringBuilder sb = new StringBuilder();
      if (value != null)
      {
        foreach (char c in value)
        {
          if (char.IsLetterOrDigit(c)) sb.Append(c);
        }
      }
      return sb.ToString();
    }
  }

  public static class Validations
  {
    /// <summary>True for a CNPJ (masked or not) whose two check digits are right.</summary>
    public static bool CnpjValid(string cnpj)
    {
      string d = MaskedString.RemoveMask(cnpj);
      if (d.Length != 14 || d.Replace(d[0].ToString(), string.Empty).Length == 0) return false;
      foreach (char c in d)
      {
        if (!char.IsDigit(c)) return false;
      }
      return Digito(d, 12) == d[12] - '0' && Digito(d, 13) == d[13] - '0';
    }

    static int Digito(string d, int n)
    {
      int soma = 0, peso = n - 7;
      for (int i = 0; i < n; i++)
      {
        soma += (d[i] - '0') * peso;
        peso = peso == 2 ? 9 : peso - 1;
      }
      int resto = soma % 11;
      return resto < 2 ? 0 : 11 - resto;
    }
  }

  /// <summary>Codes of the NFS-e operation natures (Fiscal_NaturezaOperacao.Codigo).</summary>
  public static class DefinicoesNFSe
  {
    public enum Operacao
    {
      TributadaForaDoMunicipio = 2,
      TributadaPeloPrestadorESuspensaPorDecisao = 5,
      NaoIncidencia = 7,
      ExigibilidadeSuspensaVariasAliquotas = 8,
      ExigibilidadeSuspensaVariasAliquotasNaoIncidencia = 9,
      ExigibilidadeSuspensaVariasAliquotasComReducaoBaseCalculoAliquotaNormal = 10,
      ExigibilidadeSuspensaVariasAliquotasComReducaoBaseCalculoAliquotaNormalNaoIncidencia = 11,
      ExigibilidadeSuspensaVariasAliquotasComIsencaoAliquotaNormal = 12
    }
  }
}
