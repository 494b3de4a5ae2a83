using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PrincipalLibrary.UnidadesOrganizacionais.PadraoNfse
{
  /// <summary>The NFS-e standard that a municipality's web service follows.</summary>
  public class PadraoNfseMunicipio
  {
    public enum PadraoMunicipio { PadraoAbrasf, PadraoEsteio, PadraoSerra }

    // The municipalities whose standard is not ABRASF's, by IBGE code.
    static readonly (int Codigo, string Nome, PadraoMunicipio Padrao)[] Municipios =
    {
      (4307708, "Esteio", PadraoMunicipio.PadraoEsteio),
      (4314100, "Passo Fundo", PadraoMunicipio.PadraoEsteio),
      (3205002, "Serra", PadraoMunicipio.PadraoSerra),
    };

    readonly string _nome;

    public PadraoNfseMunicipio(string municipio) { _nome = (municipio ?? string.Empty).Trim(); }

    public PadraoNfseMunicipio(int municipioCodigoIBGE)
    {
      var m = Municipios.FirstOrDefault(x => x.Codigo == municipioCodigoIBGE);
      _nome = m.Nome ?? string.Empty;
    }

    /// <summary>The municipality's name without accents and spaces ("Passo Fundo" is "PassoFundo").</summary>
    public string Municipio
    {
      get
      {
        string d = _nome.Normalize(NormalizationForm.FormD);
        return new string(d.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark && c != ' ').ToArray());
      }
    }

    public PadraoMunicipio ObterPadraoMunicipio()
    {
      var m = Municipios.FirstOrDefault(x => string.Equals(Sem(x.Nome), Municipio, StringComparison.OrdinalIgnoreCase));
      return m.Nome == null ? PadraoMunicipio.PadraoAbrasf : m.Padrao;
    }

    static string Sem(string nome) { return nome.Replace(" ", ""); }
  }
}
