/*
 * Persists a single row that links an NfseId to an NfseBaseId, as a CSLA editable object. Callers
 * use the static factories or the Try* wrappers, which go through DataPortal into the DataPortal_*
 * methods. Each of those methods opens a connection, runs one stored procedure and translates SQL
 * errors through CheckDataBaseRules before rethrowing. Fetch and insert record the connection
 * string in _databaseConnection, and update reopens with that string, so an object must be fetched
 * or inserted before it can be updated. The nested Command calls a stored procedure keyed only by
 * NfseId.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;

using Csla;
using Csla.Data;
using CoreLibrary;
using Mensagens;
using TalberiaCoreSF;
using TalberiaCsla;

namespace FiscalLibrary.NotaFiscal.Retencoes
{
    [Serializable()]
    public class NfseBaseRetencao : BusinessBase<NfseBaseRetencao>
    {
        #region Properties

        /// <summary>
        /// Generated at construction, so a new object already has its key before insert;
        /// FetchObject overwrites it with the stored value.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        /// <summary>
        /// Marks Id as the primary key and not an identity column for data-binding tools that read
        /// this attribute.
        /// </summary>
        [System.ComponentModel.DataObjectField(true, false)]
        public Guid Id
        {
            get { return _id; }
        }

        private Guid _nfseId = Guid.Empty;
        public Guid NfseId
        {
            get { return _nfseId; }
            set
            {
                // Only a real change calls PropertyHasChanged, so assigning the current value
                // leaves IsDirty untouched and DataPortal_Update will skip the update procedure.
                if (!_nfseId.Equals(value))
                {
                    _nfseId = value;
                    PropertyHasChanged("NfseId");
                }
            }
        }

        private Guid _nfseBaseId = Guid.Empty;
        public Guid NfseBaseId
        {
            get { return _nfseBaseId; }
            set
            {
                // Same change check as NfseId: equal values do not mark the object dirty.
                if (!_nfseBaseId.Equals(value))
                {
                    _nfseBaseId = value;
                    PropertyHasChanged("NfseBaseId");
                }
            }
        }

        #endregion

        #region BusinessBase<NfseBaseRetencao> overrides

        /// <summary>
        /// CSLA uses this value to tell instances apart, so two objects with the same _id are
        /// treated as the same entity.
        /// </summary>
        protected override object GetIdValue()
        {
            return _id;
        }

        #endregion

        #region Metodos de Instancia

        /// <summary>
        /// Connection string captured by ExecuteFetch and ExecuteInsert and reused by
        /// DataPortal_Update; an object built by New or GetChild has none until one of those runs.
        /// </summary>
        private string _databaseConnection;

        #endregion

        #region Validation Rules

        /// <summary>
        /// Adiciona regras de validação customizadas.
        /// </summary>
        private void AddCustomRules()
        {
        }

        /// <summary>
        /// Adiciona regras de validação comum a todos objetos.
        /// </summary>
        private void AddCommonRules()
        {
        }

        /// <summary>
        /// Both rule hooks have no body, so CheckRules in create and fetch finds no broken rules
        /// and IsValid depends only on what these methods add.
        /// </summary>
        protected override void AddBusinessRules()
        {
            AddCommonRules();
            AddCustomRules();
        }

        #endregion

        #region Autorization Rules

        /// <summary>
        /// Each check asks the current CSLA principal for one role per operation; the factories in
        /// this class do not call them, so enforcement rests with whoever does.
        /// </summary>
        public static bool CanGetObject()
        {
            return ApplicationContext.User.IsInRole("Financeiro_NfseBaseRetencaoGet");
        }

        public static bool CanAddObject()
        {
            return ApplicationContext.User.IsInRole("Financeiro_NfseBaseRetencaoAdd");
        }

        public static bool CanUpdateObject()
        {
            return ApplicationContext.User.IsInRole("Financeiro_NfseBaseRetencaoUpdate");
        }

        public static bool CanDeleteObject()
        {
            return ApplicationContext.User.IsInRole("Financeiro_NfseBaseRetencaoDelete");
        }

        #endregion

        #region Factory Methods
        /// <summary>
        /// Protected so instances come from New, Get, GetChild or the data portal, which constructs
        /// them itself.
        /// </summary>
        protected NfseBaseRetencao()
        {
            /* require use of factory method */
        }

        /// <summary>
        /// DataPortal.Create runs DataPortal_Create, which is RunLocal, so the new object is built
        /// on the client without a database call.
        /// </summary>
        public static NfseBaseRetencao New()
        {
            return DataPortal.Create<NfseBaseRetencao>();
        }

        public static NfseBaseRetencao Get(Guid id)
        {
            return DataPortal.Fetch<NfseBaseRetencao>(new Criteria(id));
        }

        /// <summary>
        /// Returns the RowCount that ExecuteDelete stores from ExecuteNonQuery, the number of rows
        /// the procedure reports as affected.
        /// </summary>
        public static int Delete(Guid id)
        {
            DeleteCriteria criteria = new DeleteCriteria(id);
            DataPortal.Delete(criteria);

            return criteria.RowCount;
        }

        #endregion

        #region Server-side code

        /// <summary>
        /// Carries the id into the delete and the affected row count back out.
        /// </summary>
        [Serializable()]
        protected class DeleteCriteria
        {
            public Guid Id;
            public int RowCount;
            public DeleteCriteria(Guid id)
            {
                this.Id = id;
            }
        }

        [Serializable()]
        protected class Criteria
        {
            public Guid Id;
            public Criteria(Guid id)
            {
                this.Id = id;
            }
        }

        [RunLocal()]
        protected override void DataPortal_Create()
        {
            ValidationRules.CheckRules();
        }

        /// <summary>
        /// CSLA calls this for Get through the Criteria type; the using block disposes the
        /// connection even when ExecuteFetch throws, and an Open failure is rethrown as
        /// DatabaseConnectionException with the connection attached.
        /// </summary>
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
                cm.CommandText = "Fiscal_BaseRetencoes_Get";
                cm.Parameters.AddWithValue("@Id", criteria.Id);

                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Stored before reading, so DataPortal_Update later reconnects to the same
                    // database this row came from.
                    this._databaseConnection = cn.ConnectionString;
                    // When ReadData returns false, the fields keep their constructor defaults (a
                    // fresh Guid and two Guid.Empty keys) and only the rules run.
                    if (ReadData(dr))
                    {
                        FetchObject(dr);
                        FetchChildren(dr);
                    }
                    else
                    {
                        ValidationRules.CheckRules();
                    }
                }
            }
        }

        /// <summary>
        /// Any failure while reading the three columns is rethrown as DataReaderException; rules
        /// are checked only after all three fields are set.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            try
            {
                this._id = dr.GetGuid("Id");
                this._nfseId = dr.GetGuid("NfseId");
                this._nfseBaseId = dr.GetGuid("NfseBaseId");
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

        /// <summary>
        /// Insert em banco de dados.
        /// </summary>
        protected override void DataPortal_Insert()
        {
            // Uses the principal connections, not _databaseConnection, because a new object has
            // none yet; ExecuteInsert records it on success.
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
                ExecuteInsert(cn);
                UpdateChildren(cn);
            }
        }

        private void ExecuteInsert(OtmSqlConnection cn)
        {
            using (OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Fiscal_BaseRetencoes_Add";
                AddInsertParameters(cm);
                try
                {
                    cm.ExecuteNonQuery();
                    // Set only after the procedure succeeds, so a failed insert leaves
                    // _databaseConnection unchanged.
                    this._databaseConnection = cn.ConnectionString;
                }
                catch (SqlException ex)
                {
                    // CheckDataBaseRules throws a DatabaseValidationException for the cases it
                    // knows; when it returns instead, the original SqlException is rethrown with
                    // its stack intact.
                    CheckDataBaseRules(ex);
                    throw;
                }
            }
        }

        private void AddInsertParameters(OtmSqlCommand cm)
        {
            cm.Parameters.AddWithValue("@Id", this._id);
            cm.Parameters.AddWithValue("@NfseId", this._nfseId);
            cm.Parameters.AddWithValue("@NfseBaseId", this._nfseBaseId);
        }

        /// <summary>
        /// Update em banco de dados.
        /// </summary>
        protected override void DataPortal_Update()
        {
            // Opens with the string captured at fetch or insert rather than the principal
            // connections.
            using (OtmSqlConnection cn = new OtmSqlConnection(this._databaseConnection))
            {
                try
                {
                    cn.Open();
                }
                catch (Exception ex)
                {
                    throw new DatabaseConnectionException(cn.SqlConnection, ex);
                }
                // A clean object skips the update procedure but still reaches UpdateChildren.
                if (IsDirty)
                {
                    ExecuteUpdate(cn);
                }
                UpdateChildren(cn);
            }
        }

        private void ExecuteUpdate(OtmSqlConnection cn)
        {
            using (OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Fiscal_BaseRetencoes_Update";
                AddUpdateParameters(cm);
                try
                {
                    cm.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    // Same translation as in ExecuteInsert: known errors become
                    // DatabaseValidationException, others rethrow unchanged.
                    CheckDataBaseRules(ex);
                    throw;
                }
            }
        }

        private void AddUpdateParameters(OtmSqlCommand cm)
        {
            cm.Parameters.AddWithValue("@Id", this._id);
            cm.Parameters.AddWithValue("@NfseId", this._nfseId);
            cm.Parameters.AddWithValue("@NfseBaseId", this._nfseBaseId);
        }

        private void UpdateChildren(OtmSqlConnection cn)
        {
        }

        /// <summary>
        /// Delete em banco de dados.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            // Deleting a loaded object reuses the criteria path with its own _id; the RowCount set
            // there is discarded.
            DataPortal_Delete(new DeleteCriteria(this._id));
        }

        private void DataPortal_Delete(DeleteCriteria criteria)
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
                ExecuteDelete(cn, criteria);
            }
        }

        private void ExecuteDelete(OtmSqlConnection cn, DeleteCriteria criteria)
        {
            using (OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Fiscal_BaseRetencoes_Delete";
                cm.Parameters.AddWithValue("@Id", criteria.Id);
                try
                {
                    // The count returned by ExecuteNonQuery flows back to the static Delete
                    // through this shared criteria object.
                    criteria.RowCount = cm.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    CheckDataBaseRules(ex);
                    throw;
                }
            }
        }

        #endregion

        #region Métodos Children

        internal static NfseBaseRetencao NewChild()
        {
            return NfseBaseRetencao.New();
        }

        /// <summary>
        /// Expects the caller's reader to be on a row already; MarkOld makes a later save run an
        /// update rather than an insert.
        /// </summary>
        internal static NfseBaseRetencao GetChild(SafeDataReader dr)
        {
            NfseBaseRetencao child = new NfseBaseRetencao();
            // carrega valores do banco para propriedades
            child.FetchObject(dr);
            // aplica as marcações de um objeto novo ou antigo
            child.MarkOld();
            return child;
        }

        /// <summary>
        /// Runs on a connection the parent already opened, then MarkOld so the next save treats the
        /// object as existing and clean.
        /// </summary>
        internal void InsertChild(OtmSqlConnection cn)
        {
            ExecuteInsert(cn);
            // aplica as marcações de um objeto novo ou antigo
            MarkOld();
        }

        /// <summary>
        /// Like InsertChild, uses the parent's connection and marks the object old and clean
        /// afterwards.
        /// </summary>
        internal void UpdateChild(OtmSqlConnection cn)
        {
            ExecuteUpdate(cn);
            // aplica as marcações de um objeto novo ou antigo
            MarkOld();
        }

        internal void DeleteChild(OtmSqlConnection cn)
        {
            if (!IsDirty)
            {
                return;
            }
            if (IsNew)
            {
                return;
            }
            ExecuteDelete(cn, new DeleteCriteria(this._id));
            // aplica as marcações de um objeto novo ou antigo
            MarkNew();
        }
        #endregion

        #region Metodos Overriden

        /// <summary>
        /// Base Save picks insert, update or delete-self from IsNew and IsDeleted and returns the
        /// object the data portal hands back, which callers must use in place of the old reference.
        /// </summary>
        public override NfseBaseRetencao Save()
        {
            return base.Save();
        }

        #endregion

        #region Metodos de Exceção

        /// <summary>
        /// Maps errors naming the IX_Nfse_BaseRetencoes_NfseId_NfseBaseId index to its catalogued
        /// message, and passes through the text of error 50000, the number SQL Server gives
        /// RAISERROR messages raised as plain text; for any other error it returns and the caller
        /// rethrows.
        /// </summary>
        private void CheckDataBaseRules(SqlException ex)
        {
            if (ex.Message.Contains("IX_Nfse_BaseRetencoes_NfseId_NfseBaseId"))
            {
                throw new DatabaseValidationException(MensagemRestricao.IX_Nfse_BaseRetencoes_NfseId_NfseBaseId);
            }
            else if (ex.Number == 50000)
            {
                throw new DatabaseValidationException(ex.Message);
            }
        }

        #endregion

        #region Métodos de retorno de mensagens

        /// <summary>
        /// Exceptions from Get become the message built by CatchGetBlock and businessObject stays
        /// null; with verificarHasData, a fetched object without data yields a not-found message
        /// naming the type, while businessObject is still returned.
        /// </summary>
        public static Mensagem TryGet(Guid id, out NfseBaseRetencao businessObject, bool verificarHasData)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = NfseBaseRetencao.Get(id);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref msg);
                return msg;
            }
            if (verificarHasData && !businessObject.HasData)
            {
                msg = new Mensagem(string.Format(MensagemErroSF.RegistroNaoEncontrado, businessObject.GetType().Name));
            }

            return msg;
        }

        /// <summary>
        /// Defaults to checking HasData, so a missing row is reported as not found.
        /// </summary>
        public static Mensagem TryGet(Guid id, out NfseBaseRetencao businessObject)
        {
            return TryGet(id, out businessObject, true);
        }

        /// <summary>
        /// A failed create leaves businessObject null and returns the message from CatchNewBlock.
        /// </summary>
        public static Mensagem TryNew(out NfseBaseRetencao businessObject)
        {
            Mensagem msg = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = NfseBaseRetencao.New();
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchNewBlock(ex, ref msg);
            }

            return msg;
        }

        /// <summary>
        /// Ignores the affected row count, so an id with no row still returns the initial Mensagem
        /// when nothing throws.
        /// </summary>
        public static Mensagem TryDelete(Guid id)
        {
            Mensagem msg = new Mensagem();

            try
            {
                NfseBaseRetencao.Delete(id);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchDeleteBlock(ex, ref msg);
            }

            return msg;
        }

        /// <summary>
        /// Null input returns a message carrying the stack trace without touching the data portal;
        /// an invalid object returns its broken rules as text and is not saved.
        /// </summary>
        public static Mensagem TrySave(ref NfseBaseRetencao businessObject)
        {
            Mensagem msg = new Mensagem();

            try
            {
                if (businessObject == null)
                    throw new ArgumentNullException("businessObject");
            }
            catch (Exception ex)
            {
                msg = new Mensagem(string.Format(MensagemDefeitoSF.ArgumentoNulo, ex.StackTrace));
                return msg;
            }

            try
            {
                if (!businessObject.IsValid)
                {
                    msg = new Mensagem(string.Format(MensagemErroSF.ObjetoNaoValido, businessObject.BrokenRulesCollection.ToString()));
                    return msg;
                }

                // ApplyEdit commits any open edit level so Save is not refused for a pending edit;
                // the saved result replaces the caller's reference only when Save succeeds.
                businessObject.ApplyEdit();
                businessObject = businessObject.Save();
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchSaveBlock(ex, ref msg);
            }

            return msg;
        }

        #endregion

        #region DeleteAll

        /// <summary>
        /// Runs the nested Command through the data portal, so all rows for one NfseId go through a
        /// single procedure call with no per-object loading.
        /// </summary>
        public static void DeleteAll(Guid nfseId)
        {
            Csla.DataPortal.Execute<Command>(new Command(nfseId));
        }

        [Serializable()]
        private class Command : CommandBase
        {
            private Guid _nfseId;
            public Guid NfseId
            {
                get { return _nfseId; }
                set { _nfseId = value; }
            }

            public Command(Guid nfseId)
            {
                _nfseId = nfseId;
            }

            protected override void DataPortal_Execute()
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
                    ExecuteDelete(cn, _nfseId);
                }
            }

            private void ExecuteDelete(OtmSqlConnection cn, Guid nfseId)
            {
                using (OtmSqlCommand cm = cn.CreateCommand())
                {
                    cm.CommandType = CommandType.StoredProcedure;
                    cm.CommandText = "Fiscal_BaseRetencoes_DeleteAll";
                    cm.Parameters.AddWithValue("@NfseId", nfseId);
                    try
                    {
                        cm.ExecuteNonQuery();
                    }
                    catch (SqlException ex)
                    {
                        // This CheckDataBaseRules is the Command's own, which maps only error
                        // 50000 and not the index message handled by the outer class.
                        CheckDataBaseRules(ex);
                        throw;
                    }
                }
            }

            private void CheckDataBaseRules(SqlException ex)
            {
                if (ex.Number == 50000)
                {
                    throw new DatabaseValidationException(ex.Message);
                }
            }

        }
        #endregion
    }
}
