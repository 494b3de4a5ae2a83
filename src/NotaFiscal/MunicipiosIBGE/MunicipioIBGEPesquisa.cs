/*
 * Builds a SQL condition fragment for a municipality search from three text fields that a caller
 * sets on a fresh instance. GetFilter joins the non-empty fields into one string and also stores
 * it, so Filter returns the last result and stays empty until GetFilter is called.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Csla;
using Csla.Core;
using Csla.Data;
using Csla.Validation;
using TalberiaCsla;

namespace FiscalLibrary.NotaFiscal.MunicipiosIBGE {
  [Serializable()]
  public class MunicipioIBGEPesquisa : BusinessBase {
    #region Construtores

    #region Construtores - New()
    private MunicipioIBGEPesquisa() {
    }

    public static MunicipioIBGEPesquisa New() {
      return new MunicipioIBGEPesquisa();
    }
    #endregion

    #endregion

    #region Atributos de filtros
    string _filter = string.Empty;
    #endregion

    #region Propriedades de filtros

    #region Filter
    public string Filter {
      get {
        return _filter;
      }
    }
    #endregion

    #region Municipio
    private string _municipio = string.Empty;
    public string Municipio {
      get { return _municipio; }
      set {
        if (_municipio != value) {
          _municipio = value;
        }
      }
    }
    #endregion

    #region Uf
    private string _uf = string.Empty;
    public string Uf {
      get { return _uf; }
      set {
        if (_uf != value) {
          _uf = value;
        }
      }
    }
    #endregion

    #region GenericFilter
    private string _genericFilter = string.Empty;
    public string GenericFilter
    {
        get { return _genericFilter; }
        set {
            if (_genericFilter != value) {
                _genericFilter = value;
            } 
        }
    }
    #endregion

    #endregion

    #region Metodo que analisa as Propriedades
    /// <summary>
    /// Doubles each single quote so the value stays inside the quoted SQL literal; for example,
    /// D'Oeste becomes D''Oeste. Null passes through as null.
    /// </summary>
    private static string EscapeLiteral(string value) {
      return value == null ? null : value.Replace("'", "''");
    }

    public string GetFilter() {
      StringBuilder gf = new StringBuilder();

      // Each set field adds a clause ending in an AND line break, and the last one is trimmed
      // below. Municipio matches anywhere in the name, while Uf has no wildcards.
      if (this._municipio != string.Empty) {
        gf.Append(string.Format("Municipio LIKE '%{0}%' AND\r\n", EscapeLiteral(this._municipio)));
      }
      if (this._uf != string.Empty) {
        gf.Append(string.Format("Uf LIKE '{0}' AND\r\n", EscapeLiteral(this._uf)));
      }
      
      // The free-text value is tried against both columns inside parentheses. If a field above is
      // also set, its trailing AND stays and joins it to this group.
      if (this._genericFilter != string.Empty) {
        gf.Append("(");
        gf.Append(string.Format("Municipio LIKE '%{0}%' OR\r\n", EscapeLiteral(this._genericFilter)));
        gf.Append(string.Format("Uf LIKE '{0}' OR\r\n", EscapeLiteral(this._genericFilter)));
        gf.Append(")");
      }

      string result = gf.ToString();
      if (result != string.Empty) {
        // Example: Municipio "Sul" alone gives "Municipio LIKE '%Sul%' AND\r\n". Its last six
        // characters match, and removing the last five leaves "Municipio LIKE '%Sul%' " with a
        // trailing space.
        if (result.Substring(result.Length - 6, 6) == " AND\r\n") {
          result = result.Remove(result.Length - 5, 5);
        }
        // For the free-text group the text ends in " OR\r\n)". Removing four characters starting
        // five from the end drops the OR and its line break, leaving " )" to close the group.
        if (result.Substring(result.Length - 6, 6) == " OR\r\n)") {
          result = result.Remove(result.Length - 5, 4);
        }
      }

      this._filter = result;
      return this._filter;
    }
    #endregion
  }
}
