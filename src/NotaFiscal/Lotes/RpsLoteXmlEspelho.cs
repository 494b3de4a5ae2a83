/*
 * Loads, by lot Id, the request and response XML mirror texts of a lot through the
 * Fiscal_RpsLotes_GetXmlEspelho stored procedure into a read-only CSLA object. Get sends a
 * Criteria through the data portal to DataPortal_Fetch, which opens a connection and lets
 * ExecuteFetch run the procedure and copy the first row's columns. TryGet wraps Get, turns
 * exceptions into a returned Mensagem and, by default, reports a not-found message when the object
 * came back without data.
 */
using System;
using System.Text;
using Csla;
using Csla.Data;
using System.Data;
using System.ComponentModel;
using TalberiaCoreSF;
using FiscalLibrary.NotaFiscal;
using CoreLibrary;

namespace FiscalLibrary.NotaFiscal.Lotes
{
	[Serializable]
    public class RpsLoteXmlEspelho : ReadOnlyBase<RpsLoteXmlEspelho>
    {
		#region Propriedades de Negocio

        [System.ComponentModel.DataObjectField(true, false)]
		public Guid Id
		{
			get { return _id; }
		}

        public string XmlEspelhoSolicitacao
        {
            get { return _xmlEspelhoSolicitacao; }
        }

        public string XmlEspelhoResposta
        {
            get { return _xmlEspelhoResposta; }
        }

		#endregion

		#region Factory Methods

        /// <summary>
        /// Gives CSLA the value that identifies this object, here the lot Id.
        /// </summary>
        protected override object GetIdValue() { return _id; }

        private Guid _id = Guid.Empty;

        private string _xmlEspelhoSolicitacao = string.Empty;

        private string _xmlEspelhoResposta = string.Empty;

        /// <summary>
        /// Only a role check on the current CSLA user; Get does not call it, so callers decide
        /// whether to consult it first.
        /// </summary>
        public static bool CanGetObject()
        {
            return Csla.ApplicationContext.User.IsInRole("Financeiro_RpsLoteXmlEspelhoViewGroup");
        }

        protected RpsLoteXmlEspelho() 
        {
        }

        public static RpsLoteXmlEspelho Get(Guid id)
		{
            return DataPortal.Fetch<RpsLoteXmlEspelho>(new Criteria(id));
		}

        [Serializable()]
        protected class Criteria
        {
            public Guid Id;

            public Criteria(Guid id)
            {
                Id = id;
            }
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            using (var cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
            {
                try { cn.Open(); }
                catch (Exception ex)
                {
                    throw new DatabaseConnectionException(cn.SqlConnection, ex);
                }

                ExecuteFetch(cn, criteria);
            }
        }

        private void ExecuteFetch(OtmSqlConnection cn, Criteria criteria)
        {
            using (var cmd = cn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "Fiscal_RpsLotes_GetXmlEspelho";
                // The Id is sent as a command parameter, not spliced into the text.
                cmd.Parameters.AddWithValue("@Id", criteria.Id);

                using (var dr = new SafeDataReader(cmd.ExecuteReader()))
                {
                    // FetchChildren receives the same reader after the main row and reads nothing.
                    FetchObject(dr);
                    FetchChildren(dr);
                }
            }
        }

        private void FetchObject(SafeDataReader dr)
        {
            // When ReadData finds no row, the fields keep their defaults, Guid.Empty and empty
            // strings, and nothing else is read.
            if (!ReadData(dr)) return;

            try
            {
                _id = dr.GetGuid("Id");
                _xmlEspelhoSolicitacao = dr.GetString("XmlEspelhoSolicitacao");
                _xmlEspelhoResposta = dr.GetString("XmlEspelhoResposta");
            }
            catch (Exception ex)
            {
                // Any failure reading the three columns is rethrown wrapped in
                // DataReaderException.
                throw new DataReaderException(ex);
            }
        }

        private void FetchChildren(SafeDataReader dr)
        {
        }

		#endregion		
        
        #region TryGets

        /// <summary>
        /// With verificarHasData true, a fetch that succeeded but holds no data still returns the
        /// object through the out parameter, together with a message built from
        /// MensagemErroSF.RegistroNaoEncontrado and the type name; on an exception the out value is
        /// null.
        /// </summary>
        public static Mensagem TryGet(Guid id, out RpsLoteXmlEspelho businessObject, bool verificarHasData)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = Get(id);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref msg);
                return msg;
            }

            if (verificarHasData && !businessObject.HasData)
            {
                msg = new Mensagem(string.Format(MensagemErroSF.RegistroNaoEncontrado, businessObject.GetType().Name));
                return msg;
            }

            return msg;
        }

        /// <summary>
        /// Checks for data by default.
        /// </summary>
        public static Mensagem TryGet(Guid id, out RpsLoteXmlEspelho businessObject)
        {
            return TryGet(id, out businessObject, true);
        }

        #endregion
    }
}
