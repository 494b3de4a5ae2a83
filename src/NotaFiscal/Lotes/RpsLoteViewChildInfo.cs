/*
 * Holds one read-only row of an RPS lot listing, filled once from the current SafeDataReader row
 * by the internal Get factory. FetchObject copies each column into a field. It converts the
 * ModoComunicacao and StatusRegistro codes to enums through the list-value classes' GetTipo, and
 * the *String properties turn those enums back into display labels through GetName. The two
 * timestamps are SmartDate values, so a missing date can be reported as null rather than as a real
 * date.
 */
using System;
using System.Text;
using Csla;
using System.ComponentModel;
using Csla.Data;

namespace FiscalLibrary.NotaFiscal.Lotes
{
    [Serializable]
    public class RpsLoteViewChildInfo :
      ReadOnlyBase<RpsLoteViewChildInfo>
    {
        #region Business Properties

        [DataObjectField(true, false)]
        public Guid Id
        {
            get { return _id; }
        }

        public Guid UnidadeOrganizacionalId
        {
            get
            {
                return _unidadeOrganizacionalId;
            }
        }

        public string IdTag
        {
            get
            {
                return _idTag;
            }
        }

        public string Versao
        {
            get
            {
                return _versao;
            }
        }

        public int NumeroLote
        {
            get
            {
                return _numeroLote;
            }
        }

        public string PrestadorCnpj
        {
            get
            {
                return _prestadorCnpj;
            }
        }

        public string PrestadorInscricaoMunicipal
        {
            get
            {
                return _prestadorInscricaoMunicipal;
            }
        }

        public int QuantidadeRps
        {
            get
            {
                return _quantidadeRps;
            }
        }
        public RpsLoteModoComunicacao ModoComunicacao
        {
            get
            {
                return _modoComunicacao;
            }
        }

        public string ModoComunicacaoString
        {
            // Goes from enum to key to label through RpsLoteModoComunicacaoListValue; for example,
            // value 0 gives "ASSINCRONO".
            get { return RpsLoteModoComunicacaoListValue.GetName(_modoComunicacao); }
        }

        public DateTime GeradoDataHora
        {
            // An empty date is loaded as empty-is-min, so this returns DateTime.MinValue rather
            // than null. GeradoDataHoraString tells a missing date from a present one.
            get
            { return _geradoDataHora.Date; }
        }

        public DateTime? GeradoDataHoraString
        {
            get
            {
                // SmartDate.Text is empty for an empty date, which is how a missing database value
                // becomes null here.
                if (string.IsNullOrEmpty(_geradoDataHora.Text))
                    return null;
                else
                    return _geradoDataHora.Date;
            }
        }

        public DateTime ProcessadoDataHora
        {
            get
            { return _processadoDataHora.Date; }
        }

        public DateTime? ProcessadoDataHoraString
        {
            get
            {
                // Maps a missing date to null in the same way as GeradoDataHoraString.
                if (string.IsNullOrEmpty(_processadoDataHora.Text))
                    return null;
                else
                    return _processadoDataHora.Date;
            }
        }

        public string XmlMensagemRetorno
        {
            get
            {
                return _xmlMensagemRetorno;
            }
        }

        public string ProtocoloNumero
        {
            get
            {
                return _protocoloNumero;
            }
        }

        public RpsLoteStatusRegistro StatusRegistro
        {
            get
            {
                return _statusRegistro;
            }
        }

        public string StatusRegistroString
        {
            // Converts the enum back to its label through the cached status list; for example,
            // status 3 gives "ACEITO".
            get { return RpsLoteStatusRegistroListValue.GetName(_statusRegistro); }
        }

        public string NomeFantasia
        {
            get
            {
                return _nomeFantasia;
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// CSLA uses this value as the object's identity in equality and hashing, so two rows with
        /// the same Id compare equal.
        /// </summary>
        protected override object GetIdValue()
        {
            return _id;
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Reads the reader's current row. The caller must already have advanced the reader to that
        /// row.
        /// </summary>
        internal static RpsLoteViewChildInfo Get(SafeDataReader dr)
        {
            return new RpsLoteViewChildInfo(dr);
        }
        #endregion

        #region Database Access

        /// <summary>
        /// Loads a <see cref="RpsLoteViewChildInfo"/> object from the given data reader.
        /// </summary>
        /// <param name="dr">The data reader.</param>
        private RpsLoteViewChildInfo(SafeDataReader dr)
        {
            Fetch(dr);
        }

        private void Fetch(SafeDataReader dr)
        {
            // Value properties
            FetchObject(dr);

            // load child objects
            FetchChildren(dr);
        }

        private void FetchObject(SafeDataReader dr)
        {
            try
            {

                // Value properties
                _id = dr.GetGuid("Id");
                _unidadeOrganizacionalId = dr.GetGuid("UnidadeOrganizacionalId");
                _idTag = dr.GetString("IdTag");
                _versao = dr.GetString("Versao");
                _numeroLote = dr.GetInt32("NumeroLote");
                _prestadorCnpj = dr.GetString("PrestadorCnpj");
                _prestadorInscricaoMunicipal = dr.GetString("PrestadorInscricaoMunicipal");
                _quantidadeRps = dr.GetInt32("QuantidadeRps");
                // GetTipo maps the stored code by list position and throws for an unknown code;
                // the catch below turns that into a DataReaderException.
                _modoComunicacao = RpsLoteModoComunicacaoListValue.GetTipo(dr.GetString("ModoComunicacao"));
                // Passing EmptyIsMin keeps the empty-date setting chosen in the field initializer,
                // so a null column reads as an empty SmartDate.
                _geradoDataHora = dr.GetSmartDate("GeradoDataHora", _geradoDataHora.EmptyIsMin);
                _processadoDataHora = dr.GetSmartDate("ProcessadoDataHora", _processadoDataHora.EmptyIsMin);
                _xmlMensagemRetorno = dr.GetString("XmlMensagemRetorno");
                _protocoloNumero = dr.GetString("ProtocoloNumero");
                _statusRegistro = RpsLoteStatusRegistroListValue.GetTipo(dr.GetString("StatusRegistro"));
                _nomeFantasia = dr.GetString("NomeFantasia");

            }
            catch (Exception ex)
            {
                // Any failure to read or convert a column surfaces as a DataReaderException
                // wrapping the original exception, so the constructor throws and no partly filled
                // object is returned.
                throw new DataReaderException(ex);
            }
        }

        private void FetchChildren(SafeDataReader dr)
        {
        }

        #endregion

        #region Private Fields
        /// <summary>
        /// Placeholder value only; FetchObject overwrites it with the row's Id.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        private Guid _unidadeOrganizacionalId = Guid.Empty;
        private string _idTag = string.Empty;
        private string _versao = string.Empty;
        private int _numeroLote = 0;
        private string _prestadorCnpj = string.Empty;
        private string _prestadorInscricaoMunicipal = string.Empty;
        private int _quantidadeRps = 0;
        private RpsLoteModoComunicacao _modoComunicacao;
        /// <summary>
        /// true selects empty-is-min, so an empty date reads as DateTime.MinValue through Date.
        /// </summary>
        private SmartDate _geradoDataHora = new SmartDate(true);
        private SmartDate _processadoDataHora = new SmartDate(true);
        private string _xmlMensagemRetorno = string.Empty;
        private string _protocoloNumero = string.Empty;
        private RpsLoteStatusRegistro _statusRegistro;
        private string _nomeFantasia = String.Empty;
        #endregion

    }
}
