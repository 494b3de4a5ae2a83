using System;
using System.Data;
using Csla;
using TalberiaCsla;
using Talberia;
using CoreLibrary;
using TalberiaCoreSF;

namespace FiscalLibrary.UnidadesOrganizacionaisDadosFiscais
{
    /// <summary>
    /// UnidadeOrganizacionalDadoFiscalViewListInfo (ReadOnlyListObject).<br/>
    /// The fiscal data of organisational units, from dbo.Financeiro_UnidadesOrganizacionaisDadosFiscais_View.
    /// </summary>
    [Serializable()]
    public class UnidadeOrganizacionalDadoFiscalViewListInfo : Csla.ReadOnlyListBase<UnidadeOrganizacionalDadoFiscalViewListInfo, UnidadeOrganizacionalDadoFiscalViewChildInfo>
    {
        #region Business Methods

        [Serializable()]
        private class FilterCriteria
        {
            public string Filter = string.Empty;

            public FilterCriteria(string filter)
            {
                this.Filter = filter;
            }
        }

        #endregion

        #region Factory Methods

        private UnidadeOrganizacionalDadoFiscalViewListInfo()
        { /* Require use of factory methods */ }

        /// <summary>
        /// Get a list of <see cref="UnidadeOrganizacionalDadoFiscalViewChildInfo"/> filtered.
        /// </summary>
        /// <param name="filter">Records Criteria (sql)</param>
        public static UnidadeOrganizacionalDadoFiscalViewListInfo Get(string filter)
        {
            return DataPortal.Fetch<UnidadeOrganizacionalDadoFiscalViewListInfo>(new FilterCriteria(filter));
        }

        /// <summary>
        /// The fiscal data of the units with that CPF/CNPJ, masked or not.
        /// </summary>
        public static Mensagem TryGetByCpfCnpj(string cpfCnpj, out UnidadeOrganizacionalDadoFiscalViewListInfo businessObject)
        {
            Mensagem mensagem = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = Get(FilterParser.Format("CpfCnpj = '{0}'", MaskedString.RemoveMask(cpfCnpj)));
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }

        #endregion

        #region Data Access

        private void DataPortal_Fetch(FilterCriteria criteria)
        {
            this.RaiseListChangedEvents = false;
            this.IsReadOnly = false;

            using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
            {
                try
                {
                    cn.Open();
                }
                catch (Exception ex)
                {
                    throw new Csla.DatabaseConnectionException(cn.SqlConnection, ex);
                }

                using (OtmSqlCommand cmd = cn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "SELECT * FROM dbo.Financeiro_UnidadesOrganizacionaisDadosFiscais_View WITH (NOLOCK)" +
                                      (criteria.Filter != string.Empty ? " WHERE " + criteria.Filter : string.Empty);
                    using (Csla.Data.SafeDataReader dr = new Csla.Data.SafeDataReader(cmd.ExecuteReader()))
                    {
                        while (dr.Read())
                        {
                            this.Add(UnidadeOrganizacionalDadoFiscalViewChildInfo.Get(dr));
                        }
                    }
                }
            }
            this.IsReadOnly = true;
            this.RaiseListChangedEvents = true;
        }

        #endregion
    }
}
