/*
 * Loads a single stored XML "espelho" text by Id through the Fiscal_Nfse_GetXmlEspelho stored
 * procedure into a read-only CSLA object. Get goes through DataPortal.Fetch to DataPortal_Fetch,
 * which opens the connection and has ExecuteFetch read the first result row into the Id and XML
 * fields. TryGet wraps loading into a Mensagem and can report a missing record, and
 * SalvarXmlEmArquivo writes the loaded text to disk.
 */
using System;
using System.ComponentModel;
using System.Data;
using Csla;
using Csla.Data;
using CoreLibrary;
using TalberiaCoreSF;
using System.IO;

namespace FiscalLibrary.NotaFiscal
{
    [Serializable()]
    public class NfseXmlEspelho : ReadOnlyBase<NfseXmlEspelho>
    {
        #region Properties
        [DataObjectField(true, false)]
        public Guid Id
        {
            get { return _id; }
        }

        public string XmlEspelho
        {
            get { return _xmlEspelho; }
        }

        protected override object GetIdValue()
        {
            return _id;
        }

        #endregion

        #region Can Methods
        /// <summary>
        /// Reading is allowed only to users in the Financeiro_RpsXmlEspelhoViewGroup role. Get
        /// itself does not call this check.
        /// </summary>
        public static bool CanGetObject()
        {
            return ApplicationContext.User.IsInRole("Financeiro_RpsXmlEspelhoViewGroup");
        }
        #endregion

        #region Factory Methods

        private Guid _id = Guid.Empty;
        private string _xmlEspelho = string.Empty;

        protected NfseXmlEspelho() { }

        public static NfseXmlEspelho Get(Guid id)
        {
            return DataPortal.Fetch<NfseXmlEspelho>(new Criteria(id));
        }

        #endregion

        #region Data Access

        [Serializable()]
        protected class Criteria
        {
            public Guid Id;
            public Criteria(Guid id)
            {
                this.Id = id;
            }
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            using (var cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
            {
                try
                {
                    cn.Open();
                }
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
                cmd.CommandText = "Fiscal_Nfse_GetXmlEspelho";
                // The Id is passed as a parameter rather than being built into the SQL text.
                cmd.Parameters.AddWithValue("@Id", criteria.Id);
                using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
                {
                    this.FetchObject(dr);
                    this.FetchChildren(dr);
                }
            }
        }

        private void FetchObject(SafeDataReader dr)
        {
            // When ReadData reports no row, the fields keep Guid.Empty and an empty string.
            if (!this.ReadData(dr))
            {
                return;
            }

            // Carrega o objeto.
            try
            {
                _id = dr.GetGuid("Id");
                _xmlEspelho = dr.GetString("XmlEspelho");
            }
            catch (Exception ex)
            {
                // Any failure reading a column is rethrown as DataReaderException.
                throw new DataReaderException(ex);
            }
        }

        private void FetchChildren(SafeDataReader dr)
        {
        }

        #endregion

        #region Custom Methods

        /// <summary>
        /// When verificarHasData is set and the object came back without data, a "record not found"
        /// message naming the type is returned, while businessObject is still assigned. Load
        /// exceptions leave businessObject null.
        /// </summary>
        public static Mensagem TryGet(Guid id, out NfseXmlEspelho businessObject, bool verificarHasData)
        {
            Mensagem mensagem = new Mensagem();
            businessObject = null;
            try
            {
                businessObject = Get(id);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
                return mensagem;
            }

            if (verificarHasData && !businessObject.HasData)
            {
                mensagem = new Mensagem(string.Format(MensagemErroSF.RegistroNaoEncontrado, businessObject.GetType().Name));
                return mensagem;
            }

            return mensagem;
        }

        public static Mensagem TryGet(Guid id, out NfseXmlEspelho businessObject)
        {
            // Defaults to checking that the record was found.
            return TryGet(id, out businessObject, true);
        }

        public void SalvarXmlEmArquivo(string arquivoNome)
        {
            // File.WriteAllText creates or overwrites the file and writes UTF-8 without a byte
            // order mark.
            File.WriteAllText(arquivoNome, _xmlEspelho);
        }

        #endregion
    }
}
