/*
 * Holds one RpsLote record as a CSLA editable business object and loads and saves its row through
 * the Fiscal_RpsLotes stored procedures. Static New, Get and Delete go through the CSLA DataPortal
 * to the DataPortal_ methods, each of which opens a connection and calls one procedure. The Try
 * methods wrap those calls and turn exceptions into a Mensagem. Fetch and a successful insert
 * remember the connection string and update reuses it, so a lot must be fetched or inserted before
 * it can be updated. Save stamps the generation and processing times, and RegistrarProtocoloNumero
 * marks every linked Nfse as sent before saving the lot with its protocol.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using Csla;
using Csla.Core;
using Csla.Data;
using CoreLibrary;
using UtilLibrary;
using TalberiaCoreSF;
using Mensagens;

namespace FiscalLibrary.NotaFiscal.Lotes
{
    /// <summary>
    /// Serializable so the CSLA data portal can move the whole object between client and server.
    /// </summary>
    [Serializable()]
    public class RpsLote : BusinessBase<RpsLote>
    {
        #region Atributos

        private Guid _id = Guid.NewGuid();
        private Guid _unidadeOrganizacionalId = Guid.Empty;
        /// <summary>
        /// IdTag and _numeroLote have no setters; the database returns them through output
        /// parameters on insert, and update sends them back unchanged.
        /// </summary>
        private string _idTag = string.Empty;
        private string _versao = string.Empty;
        private string _prestadorCnpj = string.Empty;
        private string _prestadorInscricaoMunicipal = string.Empty;
        private string _xmlEspelhoSolicitacao = string.Empty;
        private string _xmlEspelhoResposta = string.Empty;
        /// <summary>
        /// Set by fetch or by a successful insert; DataPortal_Update opens this string rather than
        /// CoreDatabase.PrincipalConnections, so an object that was never fetched or inserted has
        /// no connection to update with.
        /// </summary>
        private string _databaseConnection;
        private int _numeroLote;
        private int _quantidadeRps;
        private RpsLoteModoComunicacao _modoComunicacao;
        /// <summary>
        /// SmartDate(true) treats an empty date as DateTime.MinValue, and DBValue writes an empty
        /// date as a database null.
        /// </summary>
        private SmartDate _geradoDataHora = new SmartDate(true);
        private SmartDate _processadoDataHora = new SmartDate(true);
        private string _xmlMensagemRetorno = string.Empty;
        private string _protocoloNumero = string.Empty;
        private RpsLoteStatusRegistro _statusRegistro;

        #endregion

        #region Propriedades

        /// <summary>
        /// Marks Id as the primary key and not an identity column for data-bound designers.
        /// </summary>
        [System.ComponentModel.DataObjectField(true, false)]
        public Guid Id { get { return _id; } }

        public Guid UnidadeOrganizacionalId
        {
            get { return _unidadeOrganizacionalId; }
            set
            {
                if (!_unidadeOrganizacionalId.Equals(value))
                {
                    _unidadeOrganizacionalId = value;
                    // PropertyHasChanged marks the object dirty and reruns the rules for the
                    // property, so an equal value is skipped to keep IsDirty false.
                    PropertyHasChanged("UnidadeOrganizacionalId");
                }
            }
        }

        public string IdTag { get { return _idTag; } }

        public string Versao
        {
            get { return _versao; }
            set
            {
                // Null becomes an empty string and is trimmed before comparing, so " 1.00 " and
                // "1.00" count as equal and StringRequired treats whitespace-only input as empty.
                if (value == null) value = string.Empty;
                value = value.Trim();

                if (!_versao.Equals(value))
                {
                    _versao = value;
                    PropertyHasChanged("Versao");
                }
            }
        }

        public int NumeroLote { get { return _numeroLote; } }

        public string PrestadorCnpj
        {
            get { return _prestadorCnpj; }
            set
            {
                if (value == null) value = string.Empty;
                // The value stored and checked against the 18-character limit is the one returned
                // by FormatHelpers.FormatarCpfCnpj, not the raw input.
                value = FormatHelpers.FormatarCpfCnpj(value);

                if (!_prestadorCnpj.Equals(value))
                {
                    _prestadorCnpj = value;
                    PropertyHasChanged("PrestadorCnpj");
                }
            }
        }

        public string PrestadorInscricaoMunicipal
        {
            get { return _prestadorInscricaoMunicipal; }
            set
            {
                if (value == null) value = string.Empty;
                value = value.Trim();

                if (!_prestadorInscricaoMunicipal.Equals(value))
                {
                    _prestadorInscricaoMunicipal = value;
                    PropertyHasChanged("PrestadorInscricaoMunicipal");
                }
            }
        }

        public int QuantidadeRps
        {
            get { return _quantidadeRps; }
            set
            {
                if (!_quantidadeRps.Equals(value))
                {
                    _quantidadeRps = value;
                    PropertyHasChanged("QuantidadeRps");
                }
            }
        }

        public string XmlEspelhoSolicitacao
        {
            get { return _xmlEspelhoSolicitacao; }
            set
            {
                if (value == null) value = string.Empty;
                value = value.Trim();

                if (!_xmlEspelhoSolicitacao.Equals(value))
                {
                    _xmlEspelhoSolicitacao = value;
                    PropertyHasChanged("XmlEspelhoSolicitacao");
                }
            }
        }

        public string XmlEspelhoResposta
        {
            get { return _xmlEspelhoResposta; }
            set
            {
                if (value == null) value = string.Empty;
                value = value.Trim();

                if (!_xmlEspelhoResposta.Equals(value))
                {
                    _xmlEspelhoResposta = value;
                    PropertyHasChanged("XmlEspelhoResposta");
                }
            }
        }

        public RpsLoteModoComunicacao ModoComunicacao
        {
            get { return _modoComunicacao; }
            set
            {
                if (!_modoComunicacao.Equals(value))
                {
                    _modoComunicacao = value;
                    PropertyHasChanged("ModoComunicacao");
                }
            }
        }

        /// <summary>
        /// Display name for the current mode, looked up from the enum value.
        /// </summary>
        public string ModoComunicacaoString { get { return RpsLoteModoComunicacaoListValue.GetName(_modoComunicacao); } }

        public DateTime GeradoDataHora
        {
            get { return _geradoDataHora.Date; }
            set
            {
                if (!_geradoDataHora.Date.Equals(value))
                {
                    _geradoDataHora = new SmartDate(value);
                    // The DateTime view and the string view share one SmartDate, so change notices
                    // are raised under both names.
                    PropertyHasChanged("GeradoDataHoraString");
                    PropertyHasChanged("GeradoDataHora");
                }
            }
        }

        public string GeradoDataHoraString
        {
            get { return _geradoDataHora.Text; }
            set
            {
                if (value == null) value = string.Empty;
                value = value.Trim();

                if (!_geradoDataHora.Equals(value))
                {
                    // SmartDate parses the text; an empty string gives the empty date.
                    _geradoDataHora.Text = value;
                    PropertyHasChanged("GeradoDataHoraString");
                    PropertyHasChanged("GeradoDataHora");
                }
            }
        }

        public DateTime ProcessadoDataHora
        {
            get { return _processadoDataHora.Date; }
            set
            {
                if (!_processadoDataHora.Date.Equals(value))
                {
                    _processadoDataHora = new SmartDate(value);
                    PropertyHasChanged("ProcessadoDataHoraString");
                    PropertyHasChanged("ProcessadoDataHora");
                }
            }
        }

        public string ProcessadoDataHoraString
        {
            get { return _processadoDataHora.Text; }
            set
            {
                if (value == null) value = string.Empty;
                value = value.Trim();

                if (!_processadoDataHora.Equals(value))
                {
                    _processadoDataHora.Text = value;
                    PropertyHasChanged("ProcessadoDataHoraString");
                    PropertyHasChanged("ProcessadoDataHora");
                }
            }
        }

        public string XmlMensagemRetorno
        {
            get { return _xmlMensagemRetorno; }
            set
            {
                if (value == null) value = string.Empty;
                value = value.Trim();

                if (!_xmlMensagemRetorno.Equals(value))
                {
                    _xmlMensagemRetorno = value;
                    PropertyHasChanged("XmlMensagemRetorno");
                }
            }
        }

        public string ProtocoloNumero
        {
            get { return _protocoloNumero; }
            set
            {
                if (value == null) value = string.Empty;
                value = value.Trim();

                if (!_protocoloNumero.Equals(value))
                {
                    // Once a protocol number is stored it may be replaced by another non-empty one
                    // but not cleared; after trimming, "   " counts as blank, so "123" to "   "
                    // throws while "123" to "456" is accepted.
                    if (!string.IsNullOrEmpty(_protocoloNumero) && string.IsNullOrEmpty(value)) { throw new Exception("O Lote não pode sobrescrever o número do protocolo com informação em branco."); }

                    _protocoloNumero = value;
                    PropertyHasChanged("ProtocoloNumero");
                }
            }
        }

        public RpsLoteStatusRegistro StatusRegistro
        {
            get { return _statusRegistro; }
            set
            {
                if (!_statusRegistro.Equals(value))
                {
                    // An accepted lot may only move to Cancelado, so Aceito to Enviado throws.
                    // These guards apply only to property assignment, because FetchObject writes
                    // the fields directly.
                    if (_statusRegistro == RpsLoteStatusRegistro.Aceito && value != RpsLoteStatusRegistro.Cancelado) { throw new Exception(string.Format("Uma Lote Aceito não pode ser alterado para o status {0}", value.ToString())); }

                    _statusRegistro = value;
                    PropertyHasChanged("StatusRegistro");
                }
            }
        }

        public string StatusRegistroString { get { return RpsLoteStatusRegistroListValue.GetName(_statusRegistro); } }

        #endregion

        #region Business Methods
        /// <summary>
        /// CSLA uses this value for object identity and equality.
        /// </summary>
        protected override object GetIdValue()
        {
            return _id;
        }
                
        private void AddCustomRules()
        {
        }

        private void AddCommonRules()
        {
            // The 255 limit matches the size of the @NewIdTag output parameter that fills IdTag on
            // insert.
            ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength, new Csla.Validation.CommonRules.MaxLengthRuleArgs("IdTag", 255));
            ValidationRules.AddRule(Csla.Validation.CommonRules.GuidRequired, "UnidadeOrganizacionalId");
            ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired, "Versao");
            ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength, new Csla.Validation.CommonRules.MaxLengthRuleArgs("Versao", 10));
            ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired, "PrestadorCnpj");
            ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength, new Csla.Validation.CommonRules.MaxLengthRuleArgs("PrestadorCnpj", 18));
            ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired, "PrestadorInscricaoMunicipal");
            ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength, new Csla.Validation.CommonRules.MaxLengthRuleArgs("PrestadorInscricaoMunicipal", 15));
            ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength, new Csla.Validation.CommonRules.MaxLengthRuleArgs("ProtocoloNumero", 500));
        }

        /// <summary>
        /// CSLA calls this when the object is built; the common rules are added before the custom
        /// ones.
        /// </summary>
        protected override void AddBusinessRules()
        {
            AddCommonRules();
            AddCustomRules();
        }

        #endregion

        #region Factory Methods

        private RpsLote() { }

        /// <summary>
        /// DataPortal.Create runs DataPortal_Create, which is marked RunLocal and so runs on the
        /// caller's side.
        /// </summary>
        public static RpsLote New()
        {
            return DataPortal.Create<RpsLote>();
        }

        public static RpsLote Get(Guid id)
        {
            return DataPortal.Fetch<RpsLote>(new Criteria(id));
        }

        /// <summary>
        /// Returns criteria.RowCount, which ExecuteDelete sets from the row count reported by
        /// ExecuteNonQuery.
        /// </summary>
        public static int Delete(Guid id)
        {
            DeleteCriteria criteria = new DeleteCriteria(id);

            DataPortal.Delete(criteria);

            return criteria.RowCount;
        }

        [RunLocal]
        protected override void DataPortal_Create()
        {
            // Checking the rules at once makes a new lot start invalid, because Versao,
            // PrestadorCnpj, PrestadorInscricaoMunicipal and UnidadeOrganizacionalId are empty, so
            // TrySave refuses it until they are filled.
            ValidationRules.CheckRules();
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
            {
                try
                {
                    cn.Open();
                }
                catch (Exception ex)
                {
                    // A connection failure is wrapped in DatabaseConnectionException together with
                    // the SqlConnection; insert, update and delete follow the same pattern.
                    throw new DatabaseConnectionException(cn.SqlConnection, ex);
                }

                ExecuteFetch(cn, criteria);
            }
        }

        private void ExecuteFetch(OtmSqlConnection cn, Criteria criteria)
        {
            using (OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Fiscal_RpsLotes_Get";
                cm.Parameters.AddWithValue("@Id", criteria.Id);

                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Remembered so that later updates reach the same database this row came from.
                    _databaseConnection = cn.ConnectionString;

                    FetchObject(dr);
                    // Rules are checked after loading because FetchObject sets fields directly and
                    // so triggers no rule check of its own.
                    ValidationRules.CheckRules();
                    FetchChildren(dr);
                }
            }
        }

        private void FetchObject(SafeDataReader dr)
        {
            // When ReadData returns false the fields keep their defaults, including the Guid made
            // at construction rather than the id asked for; callers such as TryGet check HasData
            // to detect a missing record.
            if (!ReadData(dr)) return;

            try
            {
                _id = dr.GetGuid("Id");
                _unidadeOrganizacionalId = dr.GetGuid("UnidadeOrganizacionalId");
                _idTag = dr.GetString("IdTag");
                _versao = dr.GetString("Versao");
                _numeroLote = dr.GetInt32("NumeroLote");
                _prestadorCnpj = dr.GetString("PrestadorCnpj");
                _prestadorInscricaoMunicipal = dr.GetString("PrestadorInscricaoMunicipal");
                _quantidadeRps = dr.GetInt32("QuantidadeRps");
                _xmlEspelhoSolicitacao = dr.GetString("XmlEspelhoSolicitacao");
                _xmlEspelhoResposta = dr.GetString("XmlEspelhoResposta");
                // Mode and status are stored as strings and turned back into enum values with
                // GetTipo; insert and update write them with GetKey.
                _modoComunicacao = RpsLoteModoComunicacaoListValue.GetTipo(dr.GetString("ModoComunicacao"));
                // Date columns are read with the same EmptyIsMin setting as the field defaults.
                _geradoDataHora = dr.GetSmartDate("GeradoDataHora", _geradoDataHora.EmptyIsMin);
                _processadoDataHora = dr.GetSmartDate("ProcessadoDataHora", _processadoDataHora.EmptyIsMin);
                _xmlMensagemRetorno = dr.GetString("XmlMensagemRetorno");
                _protocoloNumero = dr.GetString("ProtocoloNumero");
                _statusRegistro = RpsLoteStatusRegistroListValue.GetTipo(dr.GetString("StatusRegistro"));
            }
            catch (Exception ex)
            {
                // Any read or conversion failure, such as a missing column, is rethrown as
                // DataReaderException.
                throw new DataReaderException(ex);
            }
        }

        private void FetchChildren(SafeDataReader dr) { }

        protected override void DataPortal_Insert()
        {
            using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
            {
                try
                {
                    cn.Open();
                }
                catch (Exception ex)
                {
                    throw new DatabaseConnectionException(cn.SqlConnection, ex);
                }

                // UpdateChildren runs on the same open connection after the lot row is written.
                ExecuteInsert(cn);
                UpdateChildren(cn);
            }
        }

        private void ExecuteInsert(OtmSqlConnection cn)
        {
            using (OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Fiscal_RpsLotes_Add";

                AddInsertParameters(cm);

                try
                {
                    cm.ExecuteNonQuery();
                    // This is set only after the procedure succeeds, so a failed insert leaves the
                    // object without a connection for later updates.
                    _databaseConnection = cn.ConnectionString;
                }
                catch (SqlException ex)
                {
                    // CheckDataBaseRules always throws, so the output parameters below are read
                    // only after a successful insert.
                    CheckDataBaseRules(ex);
                }

                // The database assigns the lot number and IdTag; reading them back lets a later
                // update send them unchanged.
                _numeroLote = (int)cm.Parameters["@NewNumeroLote"].Value;
                _idTag = (string)cm.Parameters["@NewIdTag"].Value;
            }
        }

        private void AddInsertParameters(OtmSqlCommand cm)
        {
            // Insert sends no @IdTag or @NumeroLote because those two values come back as output
            // parameters.
            cm.Parameters.AddWithValue("@Id", _id);
            cm.Parameters.AddWithValue("@UnidadeOrganizacionalId", _unidadeOrganizacionalId);
            cm.Parameters.AddWithValue("@Versao", _versao);
            cm.Parameters.AddWithValue("@PrestadorCnpj", _prestadorCnpj);
            cm.Parameters.AddWithValue("@PrestadorInscricaoMunicipal", _prestadorInscricaoMunicipal);
            cm.Parameters.AddWithValue("@QuantidadeRps", _quantidadeRps);
            cm.Parameters.AddWithValue("@XmlEspelhoSolicitacao", _xmlEspelhoSolicitacao);
            cm.Parameters.AddWithValue("@XmlEspelhoResposta", _xmlEspelhoResposta);
            cm.Parameters.AddWithValue("@ModoComunicacao", RpsLoteModoComunicacaoListValue.GetKey(_modoComunicacao));
            // DBValue sends a database null for an empty date.
            cm.Parameters.AddWithValue("@GeradoDataHora", _geradoDataHora.DBValue);
            cm.Parameters.AddWithValue("@ProcessadoDataHora", _processadoDataHora.DBValue);
            cm.Parameters.AddWithValue("@XmlMensagemRetorno", _xmlMensagemRetorno);
            cm.Parameters.AddWithValue("@ProtocoloNumero", _protocoloNumero);
            cm.Parameters.AddWithValue("@StatusRegistro", RpsLoteStatusRegistroListValue.GetKey(_statusRegistro));

            cm.Parameters.Add("@NewNumeroLote", SqlDbType.Int);
            cm.Parameters["@NewNumeroLote"].Direction = ParameterDirection.Output;
            // Size 255 must stay in step with the IdTag max-length rule.
            cm.Parameters.Add("@NewIdTag", SqlDbType.VarChar, 255);
            cm.Parameters["@NewIdTag"].Direction = ParameterDirection.Output;
        }

        protected override void DataPortal_Update()
        {
            using (OtmSqlConnection cn = new OtmSqlConnection(_databaseConnection))
            {
                try
                {
                    cn.Open();
                }
                catch (Exception ex)
                {
                    throw new DatabaseConnectionException(cn.SqlConnection, ex);
                }

                // A clean object skips the update procedure, but UpdateChildren still runs.
                if (base.IsDirty) ExecuteUpdate(cn);

                UpdateChildren(cn);
            }
        }

        private void ExecuteUpdate(OtmSqlConnection cn)
        {
            using (OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Fiscal_RpsLotes_Update";

                AddUpdateParameters(cm);

                try
                {
                    cm.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    CheckDataBaseRules(ex);
                }
            }
        }

        private void AddUpdateParameters(OtmSqlCommand cm)
        {
            cm.Parameters.AddWithValue("@Id", _id);
            cm.Parameters.AddWithValue("@UnidadeOrganizacionalId", _unidadeOrganizacionalId);
            cm.Parameters.AddWithValue("@IdTag", _idTag);
            cm.Parameters.AddWithValue("@Versao", _versao);
            cm.Parameters.AddWithValue("@NumeroLote", _numeroLote);
            cm.Parameters.AddWithValue("@PrestadorCnpj", _prestadorCnpj);
            cm.Parameters.AddWithValue("@PrestadorInscricaoMunicipal", _prestadorInscricaoMunicipal);
            cm.Parameters.AddWithValue("@QuantidadeRps", _quantidadeRps);
            cm.Parameters.AddWithValue("@XmlEspelhoSolicitacao", _xmlEspelhoSolicitacao);
            cm.Parameters.AddWithValue("@XmlEspelhoResposta", _xmlEspelhoResposta);
            cm.Parameters.AddWithValue("@ModoComunicacao", RpsLoteModoComunicacaoListValue.GetKey(_modoComunicacao));
            cm.Parameters.AddWithValue("@GeradoDataHora", _geradoDataHora.DBValue);
            cm.Parameters.AddWithValue("@ProcessadoDataHora", _processadoDataHora.DBValue);
            cm.Parameters.AddWithValue("@XmlMensagemRetorno", _xmlMensagemRetorno);
            cm.Parameters.AddWithValue("@ProtocoloNumero", _protocoloNumero);
            cm.Parameters.AddWithValue("@StatusRegistro", RpsLoteStatusRegistroListValue.GetKey(_statusRegistro));
        }

        private void UpdateChildren(OtmSqlConnection cn) { }

        protected override void DataPortal_DeleteSelf()
        {
            // A loaded object that was marked for deletion and then saved goes through the same
            // criteria path as the static Delete.
            DataPortal_Delete(new DeleteCriteria(_id));
        }

        private void DataPortal_Delete(DeleteCriteria criteria)
        {
            // Unlike update, delete always opens CoreDatabase.PrincipalConnections.
            using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
            {
                try
                {
                    cn.Open();
                }
                catch (Exception ex)
                {
                    throw new DatabaseConnectionException(cn.SqlConnection, ex);
                }

                ExecuteDelete(cn, criteria);
            }
        }

        private void ExecuteDelete(OtmSqlConnection cn, DeleteCriteria criteria)
        {
            using (OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Fiscal_RpsLotes_Delete";
                cm.Parameters.AddWithValue("@Id", criteria.Id);

                try
                {
                    // The affected row count goes back to the static Delete through the criteria
                    // object.
                    criteria.RowCount = cm.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    CheckDataBaseRules(ex);
                }
            }
        }

        private void CheckDataBaseRules(SqlException ex)
        {
            // SQL Server gives error number 50000 to errors raised with a message string, so a
            // rule violation raised by a procedure becomes a DatabaseValidationException carrying
            // the procedure's text; any other SQL error is rethrown.
            if (ex.Number == 50000) { throw new DatabaseValidationException(ex.Message); }

            throw ex;
        }

        /// <summary>
        /// Serializable so the data portal can carry it to DataPortal_Fetch.
        /// </summary>
        [Serializable]
        private class Criteria
        {
            public Guid Id;

            public Criteria(Guid id)
            {
                Id = id;
            }
        }

        /// <summary>
        /// RowCount is filled by ExecuteDelete; the class is serializable so the data portal can
        /// pass it to DataPortal_Delete.
        /// </summary>
        [Serializable]
        protected class DeleteCriteria
        {
            public Guid Id;
            public int RowCount;

            public DeleteCriteria(Guid id)
            {
                Id = id;
            }
        }
        #endregion

        #region Structured Factory Methods

        /// <summary>
        /// A failed fetch is reported through the returned Mensagem and leaves businessObject null.
        /// When verificarHasData is true and no record is found, the message is
        /// RegistroNaoEncontrado naming "RpsLote", while businessObject still holds the empty
        /// object.
        /// </summary>
        public static Mensagem TryGet(Guid id, out RpsLote businessObject, bool verificarHasData)
        {
            Mensagem mensagem = new Mensagem();

            businessObject = null;

            try
            {
                businessObject = RpsLote.Get(id);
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

        public static Mensagem TryGet(Guid id, out RpsLote businessObject)
        {
            // This overload treats a missing record as a failure.
            return TryGet(id, out businessObject, true);
        }

        public static Mensagem TryNew(out RpsLote businessObject)
        {
            Mensagem mensagem = new Mensagem();

            businessObject = null;

            try
            {
                businessObject = RpsLote.New();
            }
            catch (Exception ex)
            {
                // On failure CatchNewBlock fills the message and businessObject stays null.
                ExceptionHandlerBlock.CatchNewBlock(ex, ref mensagem);
            }

            return mensagem;
        }

        public static Mensagem TryDelete(Guid id)
        {
            Mensagem mensagem = new Mensagem();

            try { RpsLote.Delete(id); }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchDeleteBlock(ex, ref mensagem);

                // The message built by CatchDeleteBlock is replaced by a FalhaAoExcluir text made
                // from the exception that block stored on Mensagem.Exception.
                mensagem = new Mensagem(string.Format(MensagemErro.FalhaAoExcluir, mensagem.Exception.Message));
            }

            return mensagem;
        }

        public static Mensagem TrySave(ref RpsLote businessObject)
        {
            Mensagem mensagem = new Mensagem();

            // The null argument is thrown and caught at once so that its stack trace can go into
            // the ArgumentoNulo message.
            try { if (businessObject == null) { throw new ArgumentNullException("businessObject"); } }
            catch (Exception ex)
            {
                mensagem = new Mensagem(string.Format(MensagemDefeitoSF.ArgumentoNulo, ex.StackTrace));

                return mensagem;
            }

            try
            {
                // An invalid object is not saved; the returned message lists the broken rules
                // instead.
                if (!businessObject.IsValid) { mensagem = new Mensagem(string.Format(MensagemErroSF.ObjetoNaoValido, businessObject.BrokenRulesCollection.ToString())); return mensagem; }

                businessObject.ApplyEdit();
                // Save returns the saved object, so the caller's reference is replaced through
                // ref; on failure the caller keeps the object it had.
                businessObject = businessObject.Save();
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchSaveBlock(ex, ref mensagem);

                mensagem = new Mensagem(string.Format(MensagemErro.FalhaAoSalvar, mensagem.Exception.Message));
            }

            return mensagem;
        }

        #endregion

        #region Métodos Adicionais

        public void RegistrarProtocoloNumero(string protocoloNumero, bool verTodosLancamentos)
        {
            // Loads every Nfse whose RpsLoteId is this lot, passing verTodosLancamentos to the
            // list query, and throws NFSeLoteRPSNaoVinculadoALote if there are none.
            System.Collections.ObjectModel.Collection<NfseViewChildInfo> nfseList = NfseViewListInfo.Get(string.Format("RpsLoteId='{0}'", this.Id), verTodosLancamentos);
            if (nfseList.Count == 0) { throw new Exception(MensagemErro.NFSeLoteRPSNaoVinculadoALote); }

            // Each note is saved on its own before the lot, so if a later note or the lot save
            // fails, the notes already saved stay marked LoteEnviado.
            foreach (NfseViewChildInfo nfse in nfseList)
            {
                Nfse nfseBO = Nfse.Get(nfse.Id);

                nfseBO.StatusRegistro = NfseStatusRegistro.LoteEnviado;
                // A new entry goes on a new line after any earlier text, as in "Lote 42 enviado em
                // ... Protocolo: 987".
                if (!string.IsNullOrEmpty(nfseBO.MensagemRetorno)) { nfseBO.MensagemRetorno += "\r\n"; }
                nfseBO.MensagemRetorno += string.Format("Lote {0} enviado em {1} Protocolo: {2}", this.NumeroLote, DateTime.Now, protocoloNumero);

                nfseBO.Save();
            }

            // The setters' guards apply here: a blank protocol over an existing one, or a lot
            // already Aceito, throws after the notes were saved.
            this.ProtocoloNumero = protocoloNumero;
            this.StatusRegistro = RpsLoteStatusRegistro.Enviado;
            // This runs the Save override below; Enviado is not among the statuses it stamps, so
            // ProcessadoDataHora stays as it was.
            this.Save();
        }

        public void SalvarXmlEmArquivo(string arquivoNome)
        {
            // Writes the request mirror XML to the given path, creating the file or overwriting
            // it.
            System.IO.File.WriteAllText(arquivoNome, _xmlEspelhoSolicitacao);
        }

        /// <summary>
        /// Timestamps are set through the properties so they mark the object dirty before base.Save
        /// chooses between insert and update.
        /// </summary>
        public override RpsLote Save()
        {
            if (this.IsNew)
            {
                // A new lot gets its generation time on its first save, replacing any earlier
                // value.
                this.GeradoDataHora = System.DateTime.Now;
            }
            else
            {
                // An existing lot in Aceito, Rejeitado or Cancelado gets ProcessadoDataHora set to
                // now on every save, so a second save of an accepted lot moves the time again;
                // other statuses leave it alone.
                switch (this.StatusRegistro)
                {
                    case RpsLoteStatusRegistro.Aceito:
                    case RpsLoteStatusRegistro.Rejeitado:
                    case RpsLoteStatusRegistro.Cancelado:
                        this.ProcessadoDataHora = System.DateTime.Now;
                        break;
                }
            }

            return base.Save();
        }

        public static int ObterNumeroLote(Guid rpsLoteId)
        {
            // Returns 0 for Guid.Empty and when the lot cannot be loaded or is not found, so 0
            // means no lot number.
            int numeroLote = 0;

            if (rpsLoteId != Guid.Empty)
            {
                RpsLote rpsLoteBO = null;

                if (TryGet(rpsLoteId, out rpsLoteBO).Sucesso)
                { numeroLote = rpsLoteBO.NumeroLote; }
            }

            return numeroLote;
        }

        #endregion
    }
}
