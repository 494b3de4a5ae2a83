using System;
using System.Globalization;
using System.Text;

namespace PrincipalLibrary.UnidadesOrganizacionais.PadraoNfse
{
  /// <summary>The NFS-e standard that a municipality's web service follows.</summary>
  public class PadraoNfseMunicipio
  {
    public enum PadraoMunicipio { PadraoAbrasf, PadraoEsteio, PadraoSerra }

    private string _nome = string.Empty;

    public PadraoNfseMunicipio(string municipio)
    {
      if (municipio != null)
        _nome = municipio.Trim();
    }

    /// <summary>The municipalities whose standard is not ABRASF's, by IBGE code; any other has no name here.</summary>
    public PadraoNfseMunicipio(int municipioCodigoIBGE)
    {
      switch (municipioCodigoIBGE)
      {
        case 4307708: _nome = "Esteio"; break;
        case 4314100: _nome = "Passo Fundo"; break;
        case 3205002: _nome = "Serra"; break;
      }
    }

    /// <summary>The municipality's name without accents and spaces ("Passo Fundo" is "PassoFundo").</summary>
    public string Municipio
    {
      get
      {
        StringBuilder municipio = new StringBuilder();
        foreach (char c in _nome.Normalize(NormalizationForm.FormD))
        {
          if (c != ' ' && CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
            municipio.Append(c);
        }
        return municipio.ToString();
      }
    }

    public PadraoMunicipio ObterPadraoMunicipio()
    {
      switch (Municipio.ToUpperInvariant())
      {
        case "ESTEIO":
        case "PASSOFUNDO":
          return PadraoMunicipio.PadraoEsteio;
        case "SERRA":
          return PadraoMunicipio.PadraoSerra;
        default:
          return PadraoMunicipio.PadraoAbrasf;
      }
    }
  }
}
