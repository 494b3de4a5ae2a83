/*
 * Loads the IRRF retention rows for one NFS-e by calling the stored procedure
 * Fiscal_Nfse_GetRetencoesIrrf with the NFS-e Id, the provider and taker CNPJ and a reference
 * date, building one RetencoesIrrfChildInfo per returned row. Once the rows are in, ExecuteFetch
 * computes PermiteRedistribuicaoImpostos from the rows' status and printed flag. The totals sum
 * the rows on each read, and TryGet turns failures into a Mensagem.
 */
using System;
using System.Collections.Generic;
using Csla;
using Csla.Data;
using System.Data;
using System.Data.SqlClient;
using PrincipalLibrary;
using CoreLibrary;
using Mensagens;
using TalberiaCoreSF;
using TalberiaCsla;

namespace FiscalLibrary.NotaFiscal.RetencoesIRRF
{
    [Serializable]
    public class RetencoesIrrfListInfo : ReadOnlyListBase<RetencoesIrrfListInfo, RetencoesIrrfChildInfo>
    {
        /// <summary>
        /// Set by ExecuteFetch after the rows are loaded; false on an unfetched instance.
        /// </summary>
        private bool _permiteRedistribuicaoImpostos;

        #region Objetos de Negócios

        public bool PermiteRedistribuicaoImpostos
        {
            get { return _permiteRedistribuicaoImpostos; }
        }

        #endregion

        #region Factory Methods

        private RetencoesIrrfListInfo()
            { }

        public static RetencoesIrrfListInfo Get(Guid nfseId, DateTime dataReferencia, string prestadorCnpj,
            string tomadorCnpj)
        {
            return DataPortal.Fetch<RetencoesIrrfListInfo>(new FilterCriteria(nfseId, dataReferencia, prestadorCnpj,
                tomadorCnpj));
        }

        #endregion

        #region Data Access

        [Serializable()]
        private class FilterCriteria
        {
            public Guid NfseId;
            public string TomadorCnpj;
            public string PrestadorCnpj;
            public DateTime DataReferencia;

            public FilterCriteria(Guid nfseId, DateTime dataReferencia, string prestadorCnpj, string tomadorCnpj)
            {
                NfseId = nfseId;
                TomadorCnpj = tomadorCnpj;
                PrestadorCnpj = prestadorCnpj;
                DataReferencia = dataReferencia;
            }
        }

        /// <summary>
        /// Events are off and the list is writable only while rows are added, then both are
        /// restored so callers get a read-only list.
        /// </summary>
        private void DataPortal_Fetch(FilterCriteria criteria)
        {
            RaiseListChangedEvents = false;
            IsReadOnly = false;

            using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
            {
                try
                {
                    cn.Open();
                }
                catch (Exception e)
                {
                    // A connection failure is wrapped in DatabaseConnectionException before any
                    // query runs.
                    throw new DatabaseConnectionException(cn.SqlConnection, e);
                }

                ExecuteFetch(cn, criteria);
            }
            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }

        private void ExecuteFetch(OtmSqlConnection cn, FilterCriteria criteria)
        {
            using (OtmSqlCommand cmd = cn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Fiscal_Nfse_GetRetencoesIrrf";
                // Parameter names must match the stored procedure's parameters.
                cmd.Parameters.AddWithValue("@NfseId", criteria.NfseId);
                cmd.Parameters.AddWithValue("@prestadorCnpj", criteria.PrestadorCnpj);
                cmd.Parameters.AddWithValue("@tomadorCnpj", criteria.TomadorCnpj);
                cmd.Parameters.AddWithValue("@DataReferencia", criteria.DataReferencia);
                using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
                {
                    while (dr.Read())
                    {
                        this.Add(RetencoesIrrfChildInfo.Get(dr));
                    }
                }
            }

            // Computed only after every row has been added, since the check inspects all of them.
            _permiteRedistribuicaoImpostos  = VerificarPermissaoParaRedistribuicaoDosImpostos();
        }

        #endregion

        #region Try's

        /// <summary>
        /// On failure the out list stays null and the Mensagem carries the error, so callers must
        /// check it first.
        /// </summary>
        public static Mensagem TryGet(Guid nfseId, DateTime dataReferencia, string prestadorCnpj, string tomadorCnpj, out RetencoesIrrfListInfo businessObject)
        {
            Mensagem mensagemRetorno = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = Get(nfseId, dataReferencia, prestadorCnpj, tomadorCnpj);
            }
            catch (Exception e)
            {
                ExceptionHandlerBlock.CatchGetBlock(e, ref mensagemRetorno);
            }
            return mensagemRetorno; 
        }

        #endregion

        #region Outros Métodos Relacionados à Classe

        /// <summary>
        /// Recomputed on each read by summing the rows; an empty list gives 0.
        /// </summary>
        public decimal ValorServicosTotal
        {
            get
            {
                decimal valor = 0;
                foreach (RetencoesIrrfChildInfo childInfo in this)
                {
                    valor += childInfo.ValorServicos;
                }

                return valor;
            }
        }

        public decimal ValorIrTotal
        {
            get
            {
                decimal valor = 0;
                foreach (RetencoesIrrfChildInfo childInfo in this)
                {
                    valor += childInfo.ValorIr;
                }

                return valor;
            }
        }

        /// <summary>
        /// Redistribution is allowed only when every row is still Gerado and not printed, and an
        /// empty list allows it. Example: three Gerado rows, one of them printed, make Find return
        /// that row, so the result is false.
        /// </summary>
        private bool VerificarPermissaoParaRedistribuicaoDosImpostos()
        {
            if (this.Count == 0)
                return true;

            // The rows are copied into a List so that Find with a delegate can be used.
            List<RetencoesIrrfChildInfo> lista = new List<RetencoesIrrfChildInfo>(this);
            return
                lista.Find(
                    delegate(RetencoesIrrfChildInfo x)
                    {
                        return (x.StatusRegistro != NfseStatusRegistro.Gerado ||
                                x.RpsImpresso);
                    }) == null;
        }

        #endregion
    }
}
