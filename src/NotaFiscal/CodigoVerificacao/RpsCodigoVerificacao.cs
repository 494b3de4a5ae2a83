/*
 * Loads, creates, saves and deletes a single verification code keyed by an RPS number and a series
 * Guid, going through the CSLA data portal to the Fiscal_RpsCodigoVerificacao Get, Add, Update and
 * Delete stored procedures. Static factories wrap the keys in a Criteria, and the portal calls the
 * matching DataPortal_ method. That method opens a connection from
 * CoreLibrary.CoreDatabase.PrincipalConnections, except for insert, update and delete when
 * ExistingConnection is set, which run on the caller's connection. A second, internal path builds
 * objects from a reader row supplied by a list fetch and marks them old. The Try methods report
 * exceptions, validation failures and missing data through a Mensagem instead of throwing.
 */
using System;
using Csla;
using Csla.Core;
using Csla.Validation;
using Csla.Data;
using System.Data;
using System.Data.SqlClient;
using TalberiaCoreSF;

namespace FiscalLibrary.NotaFiscal.CodigoVerificacao
{
    [global::System.Serializable]
    public class RpsCodigoVerificacao : BusinessBase<RpsCodigoVerificacao>
    {
        #region Propriedades de Controle

        /// <summary>
        /// Holds the connection string of the connection that last loaded or inserted this object,
        /// or the one handed to the reader-based factory.
        /// </summary>
        private string _databaseConnection = string.Empty;
        /// <summary>
        /// When set, insert, update and delete run on this connection instead of opening their own;
        /// it is never opened, closed or disposed here, so its lifetime stays with the caller.
        /// </summary>
        private CoreLibrary.OtmSqlConnection _existingConnection = null;

        public CoreLibrary.OtmSqlConnection ExistingConnection
        {
            get { return _existingConnection; }
            set { _existingConnection = value; }
        }

        #endregion

        #region Primary Key

        private int _rpsNumero = 0;
        private Guid _rpsSerieId = Guid.Empty;

        [System.ComponentModel.DataObjectField(true, false)]
        public int RpsNumero
        {
            get { return _rpsNumero; }
        }
        [System.ComponentModel.DataObjectField(true, false)]
        public Guid RpsSerieId
        {
            get { return _rpsSerieId; }
        }

        /// <summary>
        /// Combines both key parts into one id, so RpsNumero 15 gives "15:" followed by the Guid's
        /// standard string form; CSLA uses this value for equality, so the two parts together must
        /// identify a record.
        /// </summary>
        protected override object GetIdValue()
        {
            return string.Format("{0}:{1}",_rpsNumero.ToString(), _rpsSerieId.ToString());
        }

        #endregion

        #region Propriedades Simples

        private string _codigoVerificacao = string.Empty;

        public string CodigoVerificacao
        {
            get { return _codigoVerificacao; }
            // Null becomes empty and whitespace is trimmed, so "  AB12 " is stored as "AB12";
            // PropertyHasChanged marks the object dirty and reruns this property's rules, and it
            // fires only when the normalized value differs, so assigning the same code leaves
            // IsDirty untouched.
            set
            {
                if (value == null) value = string.Empty;
                value = value.Trim();
                if (!_codigoVerificacao.Equals(value))
                {
                    _codigoVerificacao = value;
                    PropertyHasChanged("CodigoVerificacao");
                }
            }
        }

        #endregion

        #region Validação das Regras de Negócio

        private void AddCustomRules()
        {
        }

        /// <summary>
        /// The code is required, so an empty string breaks the rule, and so does null or blank
        /// input because the setter normalizes both to empty; it is also capped at 50 characters,
        /// so a freshly created object stays invalid until a code is assigned.
        /// </summary>
        private void AddCommonRules()
        {
            /* DECLARATIVE RULES */

            /******************** CodigoVerificacao RULES ********************/

            /* This rule validates that the field is not empty. */
            ValidationRules.AddRule(CommonRules.StringRequired, "CodigoVerificacao");

            /* This rule validate that the field has no more que Length characters.*/
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("CodigoVerificacao", 50));
        }

        /// <summary>
        /// Registers the common rules first, then the custom ones.
        /// </summary>
        protected override void AddBusinessRules()
        {
            AddCommonRules();
            AddCustomRules();
        }

        #endregion

        #region Authorization Rules

        /// <summary>
        /// Each check asks the current ApplicationContext user about one fixed role name; they are
        /// static, so permission can be tested before any instance exists.
        /// </summary>
        public static bool CanGetObject()
        {
            return ApplicationContext.User.IsInRole("RpsCodigoVerificacaoGet");
        }

        public static bool CanAddObject()
        {
            return ApplicationContext.User.IsInRole("RpsCodigoVerificacaoAdd");
        }

        public static bool CanUpdateObject()
        {
            return ApplicationContext.User.IsInRole("RpsCodigoVerificacaoUpdate");
        }

        public static bool CanDeleteObject()
        {
            return ApplicationContext.User.IsInRole("RpsCodigoVerificacaoDelete");
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Protected, so instances come only from the factories, the reader-based Get or the data
        /// portal.
        /// </summary>
        protected RpsCodigoVerificacao()
        { /* Sem construtor público. */ }

        /// <summary>
        /// Runs DataPortal_Create on the client because it carries RunLocal; that method only
        /// stores the keys and checks rules, and nothing is written until Save.
        /// </summary>
        public static RpsCodigoVerificacao New(int rpsNumero, Guid rpsSerieId)
        {
            return DataPortal.Create<RpsCodigoVerificacao>(new Criteria(rpsNumero, rpsSerieId));
        }

        /// <summary>
        /// Goes through DataPortal_Fetch, which opens its own connection and calls the Get stored
        /// procedure.
        /// </summary>
        public static RpsCodigoVerificacao Get(int rpsNumero, Guid rpsSerieId)
        {
            return DataPortal.Fetch<RpsCodigoVerificacao>(new Criteria(rpsNumero, rpsSerieId));
        }

        /// <summary>
        /// The portal calls DataPortal_Delete on a new instance whose ExistingConnection is null,
        /// so this path always opens its own connection.
        /// </summary>
        public static void Delete(int rpsNumero, Guid rpsSerieId)
        {
            DataPortal.Delete(new Criteria(rpsNumero, rpsSerieId));
        }


        #region OtimizaSF paralell

        /// <summary>
        /// Builds the object from the reader's current row, so the caller must already have
        /// advanced the reader; MarkOld makes a later Save take the update path instead of insert.
        /// When the object implements the history logging interface, StoreFields is called right
        /// after the values are loaded.
        /// </summary>
        internal static RpsCodigoVerificacao Get(string databaseConnection, SafeDataReader dr)
        {
            RpsCodigoVerificacao obj = new RpsCodigoVerificacao();
            obj._databaseConnection = databaseConnection;
            obj.FetchObject(dr);
            obj.FetchChildren(dr);
            obj.MarkOld();

            global::TalberiaCsla.HistoryLogging.IHistoryLogging iHistoryLoggingPattern = obj as global::TalberiaCsla.HistoryLogging.IHistoryLogging;
            if (iHistoryLoggingPattern != null)
            {
                ((global::TalberiaCsla.Core.INoticeable) obj).StoreFields();
            }

            return obj;
        }


        /// <summary>
        /// Deletes on the caller's connection, but returns without touching the database when the
        /// object is not dirty or is still new; afterwards it notifies history logging and calls
        /// MarkNew, so a later Save would insert the record again.
        /// </summary>
        internal void Delete(CoreLibrary.OtmSqlConnection cn)
        {
            if (!this.IsDirty) return;

            if (base.IsNew) return;

            ExecuteDelete(cn, new Criteria(_rpsNumero, _rpsSerieId));

            global::TalberiaCsla.HistoryLogging.IHistoryLogging iHistoryLoggingPattern = this as global::TalberiaCsla.HistoryLogging.IHistoryLogging;
            if (iHistoryLoggingPattern != null)
            {
                ((global::TalberiaCsla.Core.INoticeable)this).NotifyDeleted();
                ((global::TalberiaCsla.Core.INoticeable)this).StoreFields();
            }

            MarkNew();
        }

        #endregion

        #endregion

        #region Data Access

        /// <summary>
        /// Serializable so it can cross the data portal carrying the two key parts.
        /// </summary>
        [global::System.Serializable]
        protected class Criteria
        {
            public int RpsNumero;
            public Guid RpsSerieId;

            public Criteria(int rpsNumero, Guid rpsSerieId)
            {
                RpsNumero = rpsNumero;
                RpsSerieId = rpsSerieId;
            }
        }

        #region Factory Methods and Creation

        /// <summary>
        /// No database access is needed here, since only the keys are set and the rules checked.
        /// </summary>
        [RunLocal]
        private void DataPortal_Create(Criteria criteria)
        {
            _rpsNumero = criteria.RpsNumero;
            _rpsSerieId = criteria.RpsSerieId;
            ValidationRules.CheckRules();
        }

        /// <summary>
        /// Opens a fresh connection and wraps any open failure in DatabaseConnectionException
        /// together with the connection; the using block disposes it once the fetch ends.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            using (CoreLibrary.OtmSqlConnection cn = new CoreLibrary.OtmSqlConnection(CoreLibrary.CoreDatabase.PrincipalConnections))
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

        /// <summary>
        /// Runs the Get procedure with both keys. If ReadData returns false, the fields keep their
        /// initial values and only the rules are checked, so the object comes back with an empty
        /// code and a broken required rule.
        /// </summary>
        private void ExecuteFetch(CoreLibrary.OtmSqlConnection cn, Criteria criteria)
        {
            using (CoreLibrary.OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Fiscal_RpsCodigoVerificacao_Get";
                cm.Parameters.AddWithValue("@RpsNumero", criteria.RpsNumero);
                cm.Parameters.AddWithValue("@RpsSerieId", criteria.RpsSerieId);

                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    _databaseConnection = cn.ConnectionString;

                    if (!ReadData(dr))
                    {
                        ValidationRules.CheckRules();
                        return;
                    }

                    FetchObject(dr);
                    FetchChildren(dr);
                }

            }
        }

        /// <summary>
        /// Errors from any of the three columns are rethrown as DataReaderException; rules are
        /// rechecked after loading so broken rules reflect the stored data, for example a stored
        /// code longer than 50 characters.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            try
            {
                _rpsNumero = dr.GetInt32("RpsNumero");
                _rpsSerieId = dr.GetGuid("RpsSerieId");

                _codigoVerificacao = dr.GetString("CodigoVerificacao");
            }
            catch (Exception ex)
            {
                throw new DataReaderException(ex);
            }

            ValidationRules.CheckRules();
        }

        private void FetchChildren(SafeDataReader dr)
        {

        }


        #endregion

        #region DataPortal_Insert

        /// <summary>
        /// With ExistingConnection set, the insert runs on it as is; otherwise a connection is
        /// opened and disposed here. In both branches the insert runs before UpdateChildren.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            if (_existingConnection != null)
            {
               
                ExecuteInsert(_existingConnection);
                UpdateChildren(_existingConnection);
            }
            else
            {
                using (CoreLibrary.OtmSqlConnection cn = new CoreLibrary.OtmSqlConnection(CoreLibrary.CoreDatabase.PrincipalConnections))
                {
                    try
                    {
                        cn.Open();
                    }
                    catch (Exception ex)
                    {
                        throw new DatabaseConnectionException(cn.SqlConnection, ex);
                    }
                    ExecuteInsert(cn);
                    UpdateChildren(cn);
                }
            }
        }

        /// <summary>
        /// The connection string is recorded only after ExecuteNonQuery succeeds; a SqlException
        /// goes to CheckDataBaseRules, which throws on every path.
        /// </summary>
        private void ExecuteInsert(CoreLibrary.OtmSqlConnection cn)
        {

            using (CoreLibrary.OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Fiscal_RpsCodigoVerificacao_Add";
                AddInsertParameters(cm);
                try
                {
                    cm.ExecuteNonQuery();
                    _databaseConnection = cn.ConnectionString;
                }
                catch (SqlException ex)
                {
                    CheckDataBaseRules(ex);
                }
            }
        }

        private void AddInsertParameters(CoreLibrary.OtmSqlCommand cm)
        {
            cm.Parameters.AddWithValue("@RpsNumero", _rpsNumero);
            cm.Parameters.AddWithValue("@RpsSerieId", _rpsSerieId);

            cm.Parameters.AddWithValue("@CodigoVerificacao", _codigoVerificacao);
        }


        #endregion

        #region DataPortal_Update

        /// <summary>
        /// Skips the Update procedure when the object is not dirty but still calls UpdateChildren,
        /// on the shared connection when one was set.
        /// </summary>
        protected override void DataPortal_Update()
        {
            if (_existingConnection != null)
            {
                
                if (base.IsDirty)
                {
                    ExecuteUpdate(_existingConnection);
                }
                UpdateChildren(_existingConnection);
            }

            else
            {
                using (CoreLibrary.OtmSqlConnection cn = new CoreLibrary.OtmSqlConnection(CoreLibrary.CoreDatabase.PrincipalConnections))
                {
                    try
                    {
                        cn.Open();
                    }
                    catch (Exception ex)
                    {
                        throw new DatabaseConnectionException(cn.SqlConnection, ex);
                    }
                    if (base.IsDirty)
                    {
                        ExecuteUpdate(cn);
                    }
                    UpdateChildren(cn);
                }
            }
        }


        /// <summary>
        /// Like insert, it passes both keys and the code, and it routes any SqlException through
        /// CheckDataBaseRules.
        /// </summary>
        private void ExecuteUpdate(CoreLibrary.OtmSqlConnection cn)
        {
            using (CoreLibrary.OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Fiscal_RpsCodigoVerificacao_Update";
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

        private void AddUpdateParameters(CoreLibrary.OtmSqlCommand cm)
        {
            cm.Parameters.AddWithValue("@RpsNumero", _rpsNumero);
            cm.Parameters.AddWithValue("@RpsSerieId", _rpsSerieId);

            cm.Parameters.AddWithValue("@CodigoVerificacao", _codigoVerificacao);
        }        

        #endregion

        #region UpdateChildren

        private void UpdateChildren(CoreLibrary.OtmSqlConnection cn)
        {


        }
        #endregion

        #region DataPortal_DeleteSelf

        /// <summary>
        /// Called when Save runs on an object marked for deletion; it delegates with the object's
        /// own keys, so it honors ExistingConnection.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            DataPortal_Delete(new Criteria(_rpsNumero, _rpsSerieId));
        }

        #endregion

        #region DataPortal_Delete

        private void DataPortal_Delete(Criteria criteria)
        {
            if (_existingConnection != null)
            {
                ExecuteDelete(_existingConnection, criteria);
            }
            else
            {
                using (CoreLibrary.OtmSqlConnection cn = new CoreLibrary.OtmSqlConnection(CoreLibrary.CoreDatabase.PrincipalConnections))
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
        }

        /// <summary>
        /// Any SqlException is translated by CheckDataBaseRules, which throws on every path.
        /// </summary>
        private void ExecuteDelete(CoreLibrary.OtmSqlConnection cn, Criteria criteria)
        {


            using (CoreLibrary.OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Fiscal_RpsCodigoVerificacao_Delete";
                cm.Parameters.AddWithValue("@RpsNumero", criteria.RpsNumero);
                cm.Parameters.AddWithValue("@RpsSerieId", criteria.RpsSerieId);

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


        #endregion

        #region [Csla]Save

        /// <summary>
        /// Passes straight to the CSLA Save, which returns the saved instance; callers must keep
        /// the returned object, as TrySave does through its ref parameter.
        /// </summary>
        public override RpsCodigoVerificacao Save()
        {
            return base.Save();
        }
        #endregion

        #region Other

        /// <summary>
        /// Converts a SqlException into a DatabaseValidationException or rethrows it. A message
        /// containing "IX_" is reported as an existing RPS number, so number 15 produces a message
        /// naming '15'. That check comes first, so it wins over number 50000, the number SQL Server
        /// gives to errors raised with custom text, which is passed through unchanged.
        /// </summary>
        private void CheckDataBaseRules(SqlException ex)
        {
            if (ex.Message.Contains("IX_"))
            {
                throw new DatabaseValidationException(string.Format("O Número RPS '{0}' já existe no sistema.", _rpsNumero));
            }

            if (ex.Number == 50000)
            {
                throw new DatabaseValidationException(ex.Message);
            }
            throw ex;
        }

        #endregion

        #endregion

        #region "Otimiza Mensagem de Resposta"

        #region TryGet

        #region [Csla]TryGet Negativado

        /// <summary>
        /// Invoca o método de consulta (estático) da classe de negócio, retornando a instância do objeto de negócio através de parâmetro.
        /// Caso exceção, a mensagem é retornada para ser tratado pelo invocador.
        /// Os parâmetros necessário para a consulta da classe de negócio são repassados via parâmetro repassado ao método.
        /// </summary>
        /// <param name="businessObject">Retorna a instância do objeto de negócio.</param>
        /// <param name="verificarHasData">Se True, verifica através da propriedade Business.HasData se o objeto retornado possui Dados.</param>
        /// <returns></returns>
        public static Mensagem TryGet(int rpsNumero, Guid rpsSerieId, out RpsCodigoVerificacao businessObject, bool verificarHasData)
        {

            // The caller gets this default message back unchanged when the fetch succeeds and any
            // requested HasData check passes.
            Mensagem mensagemRetorno = new Mensagem();

            businessObject = null;
            try
            {
                businessObject = RpsCodigoVerificacao.Get(rpsNumero, rpsSerieId);
            }
            catch (Exception exc)
            {
                // On failure businessObject stays null and the handler fills in the message.
                TalberiaCoreSF.ExceptionHandlerBlock.CatchGetBlock(exc, ref mensagemRetorno);
                return mensagemRetorno;
            }


            // With the check on and HasData false, the message names the type through
            // RegistroNaoEncontrado, while businessObject still holds the loaded instance.
            if (verificarHasData && businessObject.HasData == false)
            {
                mensagemRetorno = new Mensagem(string.Format(MensagemErroSF.RegistroNaoEncontrado,
                                                             businessObject.GetType().Name));
                return mensagemRetorno;
            }

            return mensagemRetorno;

        }

        /// <summary>
        /// Invoca o método de consulta (estático) da classe de negócio, retornando a instância do objeto de negócio através de parâmetro.
        /// Caso exceção, a mensagem é retornada para ser tratado pelo invocador.
        /// Os parâmetros necessário para a consulta da classe de negócio são repassados via parâmetro repassado ao método.
        /// Verifica através da propriedade Business.HasData se o objeto retornado possui Dados.
        /// </summary>
        /// <param name="businessObject">Retorna a instância do objeto de negócio.</param>
        /// <returns></returns>
        public static Mensagem TryGet(int rpsNumero, Guid rpsSerieId, out RpsCodigoVerificacao businessObject)
        {
            // Same as the full overload with the HasData check switched on.
            return RpsCodigoVerificacao.TryGet(rpsNumero, rpsSerieId, out businessObject, true);
        }
        #endregion

        #endregion

        #region [Csla]TryNew

        /// <summary>
        /// Creation failures are reported through the message, and businessObject then stays null.
        /// </summary>
        public static Mensagem TryNew(int rpsNumero, Guid rpsSerieId, out RpsCodigoVerificacao businessObject)
        {
            Mensagem mensagemRetorno = new Mensagem();

            businessObject = null;
            try
            {
                businessObject = RpsCodigoVerificacao.New(rpsNumero, rpsSerieId);
            }
            catch (Exception exc)
            {
                TalberiaCoreSF.ExceptionHandlerBlock.CatchNewBlock(exc, ref mensagemRetorno);
            }


            return mensagemRetorno;
        }
        #endregion

        #region [Csla]TryDelete

        /// <summary>
        /// Deletes directly by key without loading the object first; any failure is reported
        /// through the message.
        /// </summary>
        public static Mensagem TryDelete(int rpsNumero, Guid rpsSerieId)
        {

            Mensagem mensagemRetorno = new Mensagem();

            try
            {
                RpsCodigoVerificacao.Delete(rpsNumero, rpsSerieId);
            }
            catch (Exception exc)
            {
                TalberiaCoreSF.ExceptionHandlerBlock.CatchDeleteBlock(exc, ref mensagemRetorno);
            }

            return mensagemRetorno;
        }
        #endregion

        #region [Csla]TrySave

        /// <summary>
        /// Invoca o método de salvameto (.Save) da instância do objeto de negócio.
        /// Caso exceção, a mensagem é retornada para ser tratado pelo invocador.
        /// O parâmetro necessário para o salvamento da instância do objeto de negócio é repassado via parâmetro repassado ao método.
        /// </summary>
        /// <param name="businessObject"></param>
        /// <returns></returns>
        public static Mensagem TrySave(ref RpsCodigoVerificacao businessObject)
        {
            // A null argument is reported as a message carrying the stack trace instead of being
            // thrown.
            Mensagem mensagemRetorno = new Mensagem();
            try
            {
                if(businessObject == null)
                {
                    throw new ArgumentNullException("businessObject");
                }
            }
            catch (Exception exc)
            {
                mensagemRetorno = new Mensagem(String.Format(MensagemDefeitoSF.ArgumentoNulo, exc.StackTrace));
                return mensagemRetorno;
            }


            try
            {
                //Verifica se é Valido
                if (businessObject.IsValid == false)
                {
                    // Invalid objects are not sent to the database; the message lists the broken
                    // rules, such as an empty code.
                    mensagemRetorno = new Mensagem(String.Format(MensagemErroSF.ObjetoNaoValido, businessObject.BrokenRulesCollection.ToString()));
                    return mensagemRetorno;
                }
                // ApplyEdit commits any pending edit level, since CSLA refuses to save a root
                // object with an open edit; the ref parameter then receives the instance that Save
                // returns.
                businessObject.ApplyEdit();
                businessObject = businessObject.Save();
            }
            catch (Exception exc)
            {
                // When Save throws, businessObject still refers to the instance that was passed
                // in.
                TalberiaCoreSF.ExceptionHandlerBlock.CatchSaveBlock(exc, ref mensagemRetorno);
            }


            return mensagemRetorno;


        }
        #endregion

        #endregion
    }
}
