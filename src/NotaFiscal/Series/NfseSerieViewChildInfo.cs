/*
 * Holds one series row as a read-only CSLA object, built from a reader that the caller has already
 * positioned. Get passes the reader to the private constructor, which maps the Id,
 * Principal_UnidadesOrganizacionaisId, NomeSerie, Descricao and Ativo columns into fields.
 * Getter-only properties expose those fields, and the class has no save path.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using TalberiaCoreSF;
using Csla;
using Csla.Data;

namespace FiscalLibrary.NotaFiscal.Series
{
    /// <summary>
    /// Série de impressão de talão (generated).
    /// </summary>
    [Serializable()]
    public class NfseSerieViewChildInfo : ReadOnlyBase<NfseSerieViewChildInfo>
    {
        #region Properties

        [System.ComponentModel.DataObjectField(true, false)]
        public Guid Id
        {
            get { return _id; }
        }
        private Guid _id = Guid.Empty;

        public Guid Principal_UnidadeOrganizacionalId
        {
            get { return _principal_UnidadeOrganizacionalId; }
        }
        private Guid _principal_UnidadeOrganizacionalId = Guid.Empty;

        public String NomeSerie
        {
            get { return _nomeSerie; }
        }
        private string _nomeSerie = String.Empty;

        public String Descricao
        {
            get { return _descricao; }
        }
        private string _descricao = String.Empty;

        public bool Ativo
        {
            get { return _ativo; }
        }
        /// <summary>
        /// Defaults to false, unlike NfseSerie, but the only construction path overwrites it from
        /// the row.
        /// </summary>
        private bool _ativo;

        /// <summary>
        /// CSLA uses the row Id as the object's identity for equality.
        /// </summary>
        protected override object GetIdValue()
        {
            return _id;
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// The caller owns the reader and must have advanced it to a row; this method never calls
        /// Read.
        /// </summary>
        internal static NfseSerieViewChildInfo Get(SafeDataReader dr)
        {
            return new NfseSerieViewChildInfo(dr);
        }

        private NfseSerieViewChildInfo(SafeDataReader dr)
        {
            Fetch(dr);
        }
        #endregion

        #region DataAccess

        private void Fetch(SafeDataReader dr)
        {
            FetchObject(dr);
            FetchChildren(dr);
        }

        private void FetchObject(SafeDataReader dr)
        {
            try
            {
                _id = dr.GetGuid("Id");
                _principal_UnidadeOrganizacionalId = dr.GetGuid("Principal_UnidadesOrganizacionaisId");
                _nomeSerie = dr.GetString("NomeSerie");
                _descricao = dr.GetString("Descricao");
                _ativo = dr.GetBoolean("Ativo");
            }
            catch (Exception ex)
            {
                // Any reader error is wrapped in DataReaderException, so the constructor fails and
                // no partial object is returned.
                throw new DataReaderException(ex);
            }

        }

        private void FetchChildren(SafeDataReader dr)
        {
        }

        #endregion
    }
}
