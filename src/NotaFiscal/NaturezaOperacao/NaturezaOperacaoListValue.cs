/*
 * Builds the list of operation-nature codes and descriptions offered for a service invoice,
 * narrowed by the rules of the municipality's invoice standard. Get accepts a municipality name,
 * an invoice (Nfse), or a placeholder text plus a name, and packs them into criteria that the data
 * portal passes to DataPortal_Fetch. That method reads every row of a parameterless stored
 * procedure and resolves the municipality and its standard once. It then keeps or skips each row
 * by standard and municipality, and, for an invoice, by the Simples Nacional option and the
 * non-taxable ISS flag. TryGet wraps Get and reports failures as a message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Csla;
using Csla.Data;
using CoreLibrary;

namespace FiscalLibrary.NotaFiscal.NaturezaOperacao {
  [Serializable()]
  public class NaturezaOperacaoListValue : NameValueListBase<int, string> {
    #region Constructor
    private NaturezaOperacaoListValue() { }
    #endregion

    #region Get
    public static NaturezaOperacaoListValue Get(string municipio) {
      return DataPortal.Fetch<NaturezaOperacaoListValue>(new FilterCriteria(municipio));
    }
    public static NaturezaOperacaoListValue Get(Nfse rps) {
        return DataPortal.Fetch<NaturezaOperacaoListValue>(new FilterCriteria(rps));
    }
    public static NaturezaOperacaoListValue Get(string initialValue, string municipio) {
      return DataPortal.Fetch<NaturezaOperacaoListValue>(new FilterCriteria(initialValue, municipio));
    }
    #endregion

    #region DataPortal_Fetch
    [Serializable]
    private class FilterCriteria {
      /// <summary>
      /// Set only by the constructor that takes a placeholder text; the other two leave the list
      /// without the key 0 entry.
      /// </summary>
      public bool InitialValueEnabled = false;
      public string InitialValue = string.Empty;
        public string Municipio = string.Empty;
        /// <summary>
        /// When set, the invoice overrides Municipio: its provider municipality drives the
        /// descriptions and filtering, and its organizational unit's fiscal data drive the invoice
        /// rules.
        /// </summary>
        public Nfse RPS;

      public FilterCriteria(string initialValue, string municipio) {
        this.InitialValue = initialValue;
        this.InitialValueEnabled = true;
        // The name passes through FilterParser.Parse before use; the invoice constructor leaves
        // Municipio empty.
        this.Municipio = TalberiaCsla.FilterParser.Parse(municipio);
      }

      public FilterCriteria(string municipio) {
        this.Municipio = TalberiaCsla.FilterParser.Parse(municipio);
      }

        public FilterCriteria(Nfse rps)
        {            
            this.RPS = rps;            
        }
    }

    private void DataPortal_Fetch(FilterCriteria criteria) {
      this.RaiseListChangedEvents = false;

      using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections)) {
        using (OtmSqlCommand cm = cn.CreateCommand()) {
          // A failure to open is rethrown as a DatabaseConnectionException built from the
          // connection and the original exception.
          try {
            cn.Open();
          } catch (Exception ex) {
            throw new DatabaseConnectionException(cn.SqlConnection, ex);
          }
          cm.CommandType = System.Data.CommandType.StoredProcedure;
          // No parameters are added, so the procedure returns every nature and all narrowing
          // happens row by row in the loop below.
          cm.CommandText = "Fiscal_NaturezaOperacao_GetListValue";
          
          using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader())) {
            this.IsReadOnly = false;

            if (criteria.InitialValueEnabled) {
              this.Add(new NameValuePair(0, criteria.InitialValue));
            }
            // Fiscal data are loaded only for an invoice. The IssNaoTributavel test below sits
            // inside the invoice branch, so this null default is not read without one.
            UnidadesOrganizacionaisDadosFiscais.UnidadeOrganizacionalDadoFiscal baseDadosFiscais = null;
            if (criteria.RPS != null)
            {
                baseDadosFiscais = UnidadesOrganizacionaisDadosFiscais.UnidadeOrganizacionalDadoFiscal.Get(criteria.RPS.UnidadeOrganizacionalId);
            }

            string municipio = criteria.Municipio;
            if (criteria.RPS != null)
            {
                municipio = criteria.RPS.PrestadorMunicipio;
            }
            // The standard is resolved once from the final municipality name and decides which
            // branch each row takes.
            PrincipalLibrary.UnidadesOrganizacionais.PadraoNfse.PadraoNfseMunicipio.PadraoMunicipio padraoMunicipio = new PrincipalLibrary.UnidadesOrganizacionais.PadraoNfse.PadraoNfseMunicipio(municipio).ObterPadraoMunicipio();

            while (dr.Read()) {

              string descricao = dr.GetString("Descricao");
              // The description may hold a {0} placeholder, which is filled with the municipality
              // name.
              descricao = string.Format(descricao, municipio);

              // Without an invoice, rows are only narrowed by municipality. The Esteio standard
              // keeps PassoFundo rows for Passo Fundo and Esteio rows for any other name. Serra
              // keeps only Serra rows when the name is Serra and every row otherwise. Any other
              // standard keeps codes below 51.
              if (criteria.RPS == null)
              {
                  if (padraoMunicipio == PrincipalLibrary.UnidadesOrganizacionais.PadraoNfse.PadraoNfseMunicipio.PadraoMunicipio.PadraoEsteio)
                  {
                      // The name is compared upper-cased, so "Passo Fundo" and "passo fundo" both
                      // match, while the row's Municipio column is compared exactly.
                      if (municipio.ToUpper() == "PASSO FUNDO" && dr.GetString("Municipio") != "PassoFundo")
                      {
                          continue;
                      }
                      else if (municipio.ToUpper() != "PASSO FUNDO" && dr.GetString("Municipio") != "Esteio")
                      {
                          continue;
                      }
                  }
                  else if (padraoMunicipio == PrincipalLibrary.UnidadesOrganizacionais.PadraoNfse.PadraoNfseMunicipio.PadraoMunicipio.PadraoSerra)
                  {
                      if (municipio.ToUpper() == "SERRA" && dr.GetString("Municipio") != "Serra")
                      {
                          continue;
                      }
                  }
                  else
                  {
                      if (dr.GetInt32("Codigo") >= 51)
                      {
                          continue;
                      }
                  }

              }
              else
              {
                  // With an invoice, a row reaches the Add at ADD_COMBO either by goto or by
                  // falling through a branch without continue; every other path skips it.
                  if (padraoMunicipio == PrincipalLibrary.UnidadesOrganizacionais.PadraoNfse.PadraoNfseMunicipio.PadraoMunicipio.PadraoEsteio)
                  {
                      // The row must first belong to the right municipality, as in the branch
                      // without an invoice, so the invoice rules below only see matching rows.
                      if (municipio.ToUpper() == "PASSO FUNDO" && dr.GetString("Municipio") != "PassoFundo" ||
                          municipio.ToUpper() != "PASSO FUNDO" && dr.GetString("Municipio") != "Esteio")
                      {
                          continue;
                      }
                      else if (criteria.RPS.OptanteSimplesNacional)
                      {
                          if (((municipio.ToUpper() == "PASSO FUNDO" && dr.GetString("Municipio") == "PassoFundo"))
                              && (dr.GetInt32("Codigo") == 53 || dr.GetInt32("Codigo") == 54 || dr.GetInt32("Codigo") == 63))
                          {
                              goto ADD_COMBO;
                          }

                          if (municipio.ToUpper() != "PASSO FUNDO" && dr.GetString("Municipio") == "Esteio" &&
                            dr.GetInt32("Codigo") != 59 && dr.GetInt32("Codigo") != 69)
                          {
                              goto ADD_COMBO;
                          }

                          continue;
                      }
                      else if (baseDadosFiscais.IssNaoTributavel)
                      {
                          if (municipio.ToUpper() == "PASSO FUNDO" && dr.GetString("Municipio") == "PassoFundo" &&
                            dr.GetInt32("Codigo") == 58)
                          {
                              goto ADD_COMBO;
                          }

                          if (municipio.ToUpper() != "PASSO FUNDO" && dr.GetString("Municipio") == "Esteio" &&
                            dr.GetInt32("Codigo") != 58 && dr.GetInt32("Codigo") != 68 && dr.GetInt32("Codigo") != 78)
                          {
                              goto ADD_COMBO;
                          }

                          continue;
                      }
                      else
                      {
                          // The remaining providers get a fixed allow list per municipality. For
                          // example, code 55 is kept for Passo Fundo but skipped for Esteio.
                          if ((municipio.ToUpper() == "PASSO FUNDO" && dr.GetString("Municipio") == "PassoFundo") &&
                              (dr.GetInt32("Codigo") == 51 || dr.GetInt32("Codigo") == 52 ||
                              dr.GetInt32("Codigo") == 55 || dr.GetInt32("Codigo") == 56 ||
                              dr.GetInt32("Codigo") == 57 || dr.GetInt32("Codigo") == 61 ||
                              dr.GetInt32("Codigo") == 62 || dr.GetInt32("Codigo") == 64 ||
                              dr.GetInt32("Codigo") == 65 || dr.GetInt32("Codigo") == 66 ||
                              dr.GetInt32("Codigo") == 67 || dr.GetInt32("Codigo") == 71 ||
                              dr.GetInt32("Codigo") == 72))
                          {
                              goto ADD_COMBO;
                          }
                          else if ((municipio.ToUpper() != "PASSO FUNDO" && dr.GetString("Municipio") == "Esteio") &&
                              (dr.GetInt32("Codigo") == 51 || dr.GetInt32("Codigo") == 52 ||
                              dr.GetInt32("Codigo") == 61 || dr.GetInt32("Codigo") == 62 ||
                              dr.GetInt32("Codigo") == 63 || dr.GetInt32("Codigo") == 64 ||
                              dr.GetInt32("Codigo") == 71))
                          {
                              goto ADD_COMBO;
                          }

                          continue;
                      }
                  }
                  else if (padraoMunicipio == PrincipalLibrary.UnidadesOrganizacionais.PadraoNfse.PadraoNfseMunicipio.PadraoMunicipio.PadraoSerra)
                  {
                      // Both branches below also require the name Serra, so under this standard
                      // invoice rows are kept only for Serra.
                      if (municipio.ToUpper() == "SERRA" && dr.GetString("Municipio") != "Serra")
                      {
                          continue;
                      }
                      else if (criteria.RPS.OptanteSimplesNacional)
                      {
                          if (municipio.ToUpper() == "SERRA" && dr.GetString("Municipio") == "Serra" && 
                              dr.GetInt32("Codigo") != 511 && dr.GetInt32("Codigo") != 512 &&
                              dr.GetInt32("Codigo") != 540 && dr.GetInt32("Codigo") != 611 &&
                              dr.GetInt32("Codigo") != 612 && dr.GetInt32("Codigo") != 615 &&
                              dr.GetInt32("Codigo") != 811)
                          {
                              goto ADD_COMBO;
                          }
                          else
                          {
                              continue;
                          }
                      }
                      else
                      {
                          if (municipio.ToUpper() == "SERRA" && dr.GetString("Municipio") == "Serra" &&
                              dr.GetInt32("Codigo") != 511 && dr.GetInt32("Codigo") != 512 &&
                              dr.GetInt32("Codigo") != 611 && dr.GetInt32("Codigo") != 612 &&
                              dr.GetInt32("Codigo") != 615 && dr.GetInt32("Codigo") != 811)
                          {
                              goto ADD_COMBO;
                          }
                          else
                          {
                              continue;
                          }
                      }
                  }
                  else
                  {
                      // Other standards keep only codes below 51: for example, 50 is added and 51
                      // is skipped.
                      if (dr.GetInt32("Codigo") >= 51)
                      {
                          continue;
                      }
                  }
              }
// Each row keeps the database code as key and the formatted description as value, after the
// optional key 0 placeholder.
ADD_COMBO:
              this.Add(new NameValuePair(dr.GetInt32("Codigo"), descricao));
            }
            this.IsReadOnly = true;
          }
        }
      }

      this.RaiseListChangedEvents = true;
    }
    #endregion

    #region Try Get
    /// <summary>
    /// Any exception from Get is handed, together with the message by reference, to CatchGetBlock;
    /// businessObject then stays null, and on success it holds the list.
    /// </summary>
    public static TalberiaCoreSF.Mensagem TryGet(out NaturezaOperacaoListValue businessObject, string municipio)
    {
      TalberiaCoreSF.Mensagem mensagem = new TalberiaCoreSF.Mensagem();

      businessObject = null;

      try {
        businessObject = NaturezaOperacaoListValue.Get(municipio);
      } catch (Exception ex) {
        TalberiaCoreSF.ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
      }
      return mensagem;
    }

    /// <summary>
    /// Works like the other TryGet but passes a placeholder text, so the list starts with key 0;
    /// here the out parameter comes last.
    /// </summary>
    public static TalberiaCoreSF.Mensagem TryGet(string initialValue, string municipio, out NaturezaOperacaoListValue businessObject)
    {
      TalberiaCoreSF.Mensagem mensagem = new TalberiaCoreSF.Mensagem();

      businessObject = null;

      try {
        businessObject = NaturezaOperacaoListValue.Get(initialValue, municipio);
      } catch (Exception ex) {
        TalberiaCoreSF.ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
      }
      return mensagem;
    }
    #endregion
  }
}
