/*
 * Loads a read-only Guid-to-name list of the series of one organisational unit. The three Get
 * overloads differ only in the FilterCriteria they build: unit only; unit plus a current name to
 * keep in the list; or unit plus a leading entry and a current Id to keep even when it is
 * inactive. DataPortal_Fetch reads the rows and applies those choices.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using CoreLibrary;

namespace FiscalLibrary.NotaFiscal.Series
{
	/// <summary>
	///  Lista de séries (generated).
	/// </summary>
	[Serializable()]
	public class NfseSerieListValue : NameValueListBase<Guid, string>
	{
		#region Factory Methods

		/// <summary>
		/// Private, so lists come only from the Get methods.
		/// </summary>
		private NfseSerieListValue() { }

		public static NfseSerieListValue Get(Guid unidadeOrganizacionalId)
		{
			return DataPortal.Fetch<NfseSerieListValue>(new FilterCriteria(unidadeOrganizacionalId));
		}
        public static NfseSerieListValue Get(string nomeAtual, Guid unidadeOrganizacionalId)
        {
            return DataPortal.Fetch<NfseSerieListValue>(new FilterCriteria(nomeAtual, unidadeOrganizacionalId));
        }
        public static NfseSerieListValue Get(string initialValue, Guid valorAtual, Guid unidadeOrganizacionalId)
        {
            return DataPortal.Fetch<NfseSerieListValue>(new FilterCriteria(initialValue, valorAtual, unidadeOrganizacionalId));
        }
        #endregion

        #region FilterCriteria

        [Serializable()]
        private class FilterCriteria
        {
            /// <summary>
            /// Only the three-argument constructor sets this; InitialValue is then added first with
            /// key Guid.Empty.
            /// </summary>
            public bool InitialValueEnabled;
            public String InitialValue = String.Empty;
            public Guid UnidadeOrganizacionalId;
            public String NomeAtual = String.Empty;
            public Guid ValorAtual = Guid.Empty;

            public FilterCriteria(string initialValue, Guid valorAtual, Guid unidadeOrganizacionalId)
            {
                InitialValue = initialValue;
                InitialValueEnabled = true;
                UnidadeOrganizacionalId = unidadeOrganizacionalId;
                ValorAtual = valorAtual;
            }
            public FilterCriteria(string nomeAtual, Guid unidadeOrganizacionalId)
            {
                UnidadeOrganizacionalId = unidadeOrganizacionalId;
                NomeAtual = nomeAtual;
            }
            public FilterCriteria(Guid unidadeOrganizacionalId)
            {
                UnidadeOrganizacionalId = unidadeOrganizacionalId;
            }
        }

        #endregion

        #region DataAccess
        private void DataPortal_Fetch(FilterCriteria criteria)
        {
            // List-change events are off while filling, so bound controls are not notified once
            // per row; the method turns them back on at the end.
            this.RaiseListChangedEvents = false;

            using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
            {
                using (OtmSqlCommand cm = cn.CreateCommand())
                {
                    cn.Open();

                    cm.CommandType = CommandType.StoredProcedure;
                    cm.CommandText = "Fiscal_Series_GetList_Value";

                    cm.Parameters.AddWithValue("@Principal_UnidadesOrganizacionaisId", criteria.UnidadeOrganizacionalId);

                    using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                    {
                        // The list is unlocked only while it is filled and is locked again before
                        // returning.
                        this.IsReadOnly = false;
                        if (criteria.InitialValueEnabled)
                        {
                            this.Add(new NameValuePair(Guid.Empty, criteria.InitialValue));
                        }

                        while (dr.Read())
                        {
                            // Inactive series are skipped unless their Id equals ValorAtual. For
                            // example, a record whose series X is now inactive still finds X in
                            // the list.
                            if (dr.GetBoolean("Ativo") || dr.GetGuid("Id").Equals(criteria.ValorAtual))
                            {
                                this.Add(new NameValuePair(dr.GetGuid("Id"), dr.GetString("NomeSerie")));
                            }
                        }

                        // If NomeAtual is set but no row has that name, it is added with key
                        // Guid.Empty so the current text still appears.
                        if (!this.ContainsValue(criteria.NomeAtual) && !string.IsNullOrEmpty(criteria.NomeAtual))
                        {
                            this.Add(new NameValuePair(Guid.Empty, criteria.NomeAtual));
                        }

                        this.IsReadOnly = true;
                    }
                }
            }

            this.RaiseListChangedEvents = true;
        }
        #endregion
    }
}
