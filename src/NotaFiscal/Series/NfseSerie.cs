/*
 * Keeps one series record as an editable CSLA business object, and loads, inserts, updates and
 * deletes it through stored procedures on a SQL connection. Static factories pass criteria objects
 * to DataPortal, which calls the matching DataPortal_* method. That method opens a connection,
 * runs the procedure and maps reader columns to private fields. The connection string used by a
 * fetch or insert is kept in _databaseConnection, and the later update reuses it. SQL errors from
 * writes go through CheckDataBaseRules, which turns known constraint failures into validation
 * exceptions. The Try* methods wrap the factories and Save so that callers get a Mensagem instead
 * of an exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Csla.Validation;
using Csla.Core;
using System.Security.Permissions;
using TalberiaCoreSF;
using CoreLibrary;
using Mensagens;

namespace FiscalLibrary.NotaFiscal.Series
{
    /// <summary>
    /// Série de impressão de talão (generated).
    /// </summary>
    [Serializable()]
    public class NfseSerie : BusinessBase<NfseSerie>
    {
        #region PrivateFields

        /// <summary>
        /// Connection string recorded after a fetch or a successful insert; DataPortal_Update opens
        /// its connection with this value, not with CoreDatabase.PrincipalConnections.
        /// </summary>
        private String _databaseConnection;

        #endregion

        #region Properties

        /// <summary>
        /// Read-only key, marked as the primary key for data-bound designers; only FetchObject
        /// assigns it after construction.
        /// </summary>
        [System.ComponentModel.DataObjectField(true, false)]
        public Guid Id
        {
            get { return _id; }
        }
        private Guid _id = Guid.NewGuid();

        public Guid Principal_UnidadeOrganizacionalId
        {
            get { return _principal_UnidadeOrganizacionalId; }
            set
            {
                // The setter compares first, so PropertyHasChanged (which marks the object dirty
                // and reruns the rules) fires only on a real change.
                if (!_principal_UnidadeOrganizacionalId.Equals(value))
                {
                    _principal_UnidadeOrganizacionalId = value;
                    PropertyHasChanged("Principal_UnidadeOrganizacionalId");
                }
            }
        }
        private Guid _principal_UnidadeOrganizacionalId = Guid.Empty;

        public string NomeSerie
        {
            get { return _nomeSerie; }
            set
            {
                // Null becomes empty and the text is trimmed before the compare, so setting ' A1 '
                // when the field holds 'A1' raises no change.
                if (value == null) value = string.Empty; value = value.Trim();
                if (!_nomeSerie.Equals(value))
                {
                    _nomeSerie = value;
                    PropertyHasChanged("NomeSerie");
                }
            }
        }
        private string _nomeSerie = string.Empty;

        public string Descricao
        {
            get { return _descricao; }
            set
            {
                // Same normalisation as NomeSerie: null becomes empty, then the text is trimmed
                // before the compare.
                if (value == null) value = string.Empty; value = value.Trim();
                if (!_descricao.Equals(value))
                {
                    _descricao = value;
                    PropertyHasChanged("Descricao");
                }
            }
        }
        private string _descricao = string.Empty;

        public bool Ativo
        {
            get { return _ativo; }
            set
            {
                if (!_ativo.Equals(value))
                {
                    _ativo = value;
                    PropertyHasChanged("Ativo");
                }
            }
        }
        /// <summary>
        /// New series start active.
        /// </summary>
        private bool _ativo = true;

        /// <summary>
        /// CSLA uses this value as the object's identity for equality.
        /// </summary>
        protected override object GetIdValue()
        {
            return _id;
        }

        #endregion

        #region BusinessRules

        private void AddCustomRules()
        {
        }

        private void AddCommonRules()
        {
            // NomeSerie must be non-empty and at most 5 characters. For example, 'SERIE' passes,
            // while 'SERIE1' (6 characters) breaks the length rule and makes IsValid false.
            ValidationRules.AddRule(CommonRules.StringRequired, "NomeSerie");
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("NomeSerie", 5));
        }

        /// <summary>
        /// CSLA calls this to register rules; the common rules are added first, then the custom
        /// ones, which have no body.
        /// </summary>
        protected override void AddBusinessRules()
        {
            AddCommonRules();
            AddCustomRules();
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Protected, so instances come from New, Get or GetChild.
        /// </summary>
        protected NfseSerie()
        { /* require use of factory methods */ }

        public static NfseSerie New()
        {
            // DataPortal runs DataPortal_Create, which only checks rules, so a new object is
            // invalid until NomeSerie is set.
            return DataPortal.Create<NfseSerie>();
        }

        public static NfseSerie Get(Guid id)
        {
            // The Criteria type chooses which DataPortal_Fetch overload the portal invokes.
            Criteria criteria = new Criteria(id);            
            return DataPortal.Fetch<NfseSerie>(criteria);
        }

        /// <summary>
        /// Returns the RowCount that ExecuteDelete stores in the criteria from ExecuteNonQuery.
        /// </summary>
        public static int Delete(Guid id)
        {
            DeleteCriteria criteria = new DeleteCriteria(id);
            DataPortal.Delete(criteria);
            return criteria.RowCount;
        }
        #endregion

        #region Authorization Rules

        public static bool CanGetObject()
        {
                // Each Can* method returns true only when the current principal is in its fixed
                // role name.
                return ApplicationContext.User.IsInRole("Financeiro_SerieGet");
        }

        public static bool CanAddObject()
        {
                return ApplicationContext.User.IsInRole("Financeiro_SerieAdd");
        }

        public static bool CanUpdateObject()
        {
                return ApplicationContext.User.IsInRole("Financeiro_SerieUpdate");
        }
        public static bool CanDeleteObject()
        {
                return ApplicationContext.User.IsInRole("Financeiro_SerieDelete");
        }
        #endregion

        #region Create

        /// <summary>
        /// RunLocal keeps creation on the calling side; no database is touched, and the rules are
        /// evaluated against the default field values.
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Create()
        {
            ValidationRules.CheckRules();
        }
        #endregion

        #region DataAccess

        #region Fetch

        private void DataPortal_Fetch(Criteria criteria)
        {
            using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
            {
                // A failed open surfaces as DatabaseConnectionException carrying the
                // SqlConnection; the using block closes the connection once the fetch ends.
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
                cm.CommandText = "Fiscal_Series_Get";

                cm.Parameters.AddWithValue("@Id", criteria.Id);

                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // The connection string is stored as soon as the reader opens, so a later
                    // update goes to the same database.
                    _databaseConnection = cn.ConnectionString;

                    // When ReadData returns false, the fields keep their defaults; the rules are
                    // checked and no columns are mapped.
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
        /// Assigns the fields straight from the current row, bypassing the setters, so no trimming
        /// happens and no change is recorded; any reader failure is rethrown as
        /// DataReaderException.
        /// </summary>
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
                throw new DataReaderException(ex);
            }
            
            // The rules are rechecked because the fields were set without PropertyHasChanged.
            ValidationRules.CheckRules();
        }

        private void FetchChildren(SafeDataReader dr)
        {
        }

        #endregion

        #region Insert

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

                // The insert runs first; UpdateChildren then gets the same open connection.
                ExecuteInsert(cn);
                UpdateChildren(cn);
            }
        }

        private void ExecuteInsert(OtmSqlConnection cn)
        {
            using (OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Fiscal_Series_Add";

                AddInsertParameters(cm);

                try
                {
                    cm.ExecuteNonQuery();
                    // Recorded only after the procedure succeeds. On a SqlException,
                    // CheckDataBaseRules always throws, so the field is not set.
                    _databaseConnection = cn.ConnectionString;
                }
                catch (SqlException ex)
                {
                    CheckDataBaseRules(ex);
                }
            }
        }

        private void AddInsertParameters(OtmSqlCommand cm)
        {
            // Parameter names must match Fiscal_Series_Add; the column name
            // Principal_UnidadesOrganizacionaisId differs from the property name.
            cm.Parameters.AddWithValue("@Id", _id);
            cm.Parameters.AddWithValue("@Principal_UnidadesOrganizacionaisId", _principal_UnidadeOrganizacionalId);
            cm.Parameters.AddWithValue("@NomeSerie", _nomeSerie);
            cm.Parameters.AddWithValue("@Descricao", _descricao);
            cm.Parameters.AddWithValue("@Ativo", _ativo);
        }

        #endregion

        #region Update

        protected override void DataPortal_Update()
        {
            // Unlike fetch, insert and delete, this opens the connection string recorded when the
            // object was fetched or inserted.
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

                // The update procedure runs only when something changed; UpdateChildren runs
                // either way.
                if (base.IsDirty)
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
                cm.CommandText = "Fiscal_Series_Update";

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
            // Same parameter set as the insert, with @Id selecting the row to change.
            cm.Parameters.AddWithValue("@Id", _id);
            cm.Parameters.AddWithValue("@Principal_UnidadesOrganizacionaisId", _principal_UnidadeOrganizacionalId);
            cm.Parameters.AddWithValue("@NomeSerie", _nomeSerie);
            cm.Parameters.AddWithValue("@Descricao", _descricao);
            cm.Parameters.AddWithValue("@Ativo", _ativo);
        }

        private void UpdateChildren(OtmSqlConnection cn)
        {
        }

        #endregion

        #region DeleteSelf

        /// <summary>
        /// Self-deletion reuses the criteria path with the object's own Id.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            DataPortal_Delete(new DeleteCriteria(_id));
        }
        #endregion

        #region Delete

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
                cm.CommandText = "Fiscal_Series_Delete";

                cm.Parameters.AddWithValue("@Id", criteria.Id);

                try
                {
                    // RowCount receives the affected-row count, which the static Delete returns to
                    // its caller.
                    criteria.RowCount = cm.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    CheckDataBaseRules(ex);
                }
            }
        }
        #endregion

        #endregion

        #region Data Access - Child Data

        #region Child Fetch

        /// <summary>
        /// Builds an object from a row that a parent has already positioned the reader on; MarkOld
        /// flags it as existing and clean, so a later Save updates instead of inserting.
        /// </summary>
        internal static NfseSerie GetChild(SafeDataReader dr)
        {
            NfseSerie obj = new NfseSerie();
            obj.FetchObject(dr);
            obj.MarkOld();
            
            return obj;
        }

        #endregion

        #region DeleteChild

        internal void DeleteChild(OtmSqlConnection cn)
        {
            // Returns without work unless the object is dirty and already stored; a new object has
            // no row to delete.
            if (!this.IsDirty)
                return;

            if (this.IsNew)
                return;

            ExecuteDelete(cn, new DeleteCriteria(_id));
            
            // After the row is removed, the object is marked new, so saving it again would insert
            // it.
            MarkNew();
        }
        #endregion
        #endregion


        #region Exception Handling

        /// <summary>
        /// Returns the object produced by base.Save; callers must keep that instance, as TrySave
        /// does through its ref parameter.
        /// </summary>
        public override NfseSerie Save()
        {
            return base.Save();
        }

        /// <summary>
        /// Every path throws. Known constraint names in the message map to resource messages, and
        /// error number 50000 (what SQL Server gives RAISERROR with message text) passes the raw
        /// message through. Anything else is rethrown.
        /// </summary>
        private void CheckDataBaseRules(SqlException ex)
        {
            if(ex.Message.Contains("FK_Principal_UnidadesOrganizacionais_Nfse_Series"))
            {
                throw new DatabaseValidationException(MensagemRestricao.FK_Principal_UnidadesOrganizacionais_Nfse_Series);
            }

            if (ex.Message.Contains("ErroExcluirUltimoRegistroUnidadeOrganizacional"))
            {
                throw new DatabaseValidationException(MensagemRestricao.ErroExcluirUltimoRegistroUnidadeOrganizacional);
            }

            if (ex.Number == 50000)
            {
                throw new DatabaseValidationException(ex.Message);
            }

            throw ex;
        }

        #endregion

        #region Guard Methods

        /// <summary>
        /// Returns an empty Mensagem on success, and CatchGetBlock converts a load failure. With
        /// verificarHasData set, a record that is not found gives a not-found message naming the
        /// type, while businessObject still holds the empty object.
        /// </summary>
        public static Mensagem TryGet(Guid id, out NfseSerie businessObject, bool verificarHasData)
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
            if (verificarHasData)
            {
                if (!businessObject.HasData)
                {
                    mensagem = new Mensagem(string.Format(MensagemErroSF.RegistroNaoEncontrado, businessObject.GetType().Name));
                    return mensagem;
                }
            }

            return mensagem;
        }

        public static Mensagem TryGet(Guid id, out NfseSerie businessObject)
        {
            // Defaults to checking HasData.
            return TryGet(id, out businessObject, true);
        }

        public static Mensagem TryNew(out NfseSerie businessObject)
        {
            Mensagem mensagem = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = New();
            }
            catch (Exception ex)
            {
                // On failure, businessObject stays null and the converted message is returned.
                ExceptionHandlerBlock.CatchNewBlock(ex, ref mensagem);
            }
            return mensagem;
        }

        public static Mensagem TryDelete(Guid id)
        {
            Mensagem mensagem = new Mensagem();

            try
            {
                Delete(id);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchDeleteBlock(ex, ref mensagem);
                // Replaces the converted message with the delete-failure text, built from the
                // exception that CatchDeleteBlock stored in mensagem.
                mensagem = new Mensagem(string.Format(MensagemErro.FalhaAoExcluir, mensagem.Exception.Message));
            }
            return mensagem;
        }

        public static Mensagem TrySave(ref NfseSerie businessObject)
        {
            Mensagem mensagem = new Mensagem();

            try
            {
                // A null argument is reported through the message with its stack trace, not thrown
                // to the caller.
                if (businessObject == null)
                {
                    throw new ArgumentNullException("businessObject");
                }
            }
            catch (Exception ex)
            {
                mensagem = new Mensagem(string.Format(MensagemDefeitoSF.ArgumentoNulo, ex.StackTrace));
                return mensagem;
            }

            try
            {
                // An invalid object never reaches the database; the message carries the broken
                // rules.
                if (!businessObject.IsValid)
                {
                    mensagem = new Mensagem(string.Format(MensagemErroSF.ObjetoNaoValido, businessObject.BrokenRulesCollection));
                    return mensagem;
                }
                else
                {
                    //Faz apenas as regras de negócio sem mandar ou pegar no banco de dados
                    businessObject.ApplyEdit();

                    // Save returns the saved instance, so the ref argument is replaced; if Save
                    // throws, the argument keeps the original.
                    businessObject = businessObject.Save();
                }

            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchSaveBlock(ex, ref mensagem);
                mensagem = new Mensagem(string.Format(MensagemErro.FalhaAoSalvar, mensagem.Exception.Message));
            }
            return mensagem;
        }

        #endregion

        #region Outras chamadas
        public static String ObterNome(Guid serieId)
        {
            String retorno = String.Empty;
            // An empty Guid returns an empty string without a database call.
            if (serieId == Guid.Empty) return retorno;
            NfseSerie obj;
            // Any failure, including a record that is not found, leaves the result empty.
            if (TryGet(serieId, out obj).Sucesso)
            {
                retorno = obj._nomeSerie;
            }
            return retorno;
        }

        #endregion

        #region Criteria

        /// <summary>
        /// Serializable because DataPortal may carry criteria across a process boundary.
        /// </summary>
        [Serializable()]
        protected class DeleteCriteria
        {
            /// <summary>
            /// Id selects the row to delete; ExecuteDelete fills RowCount.
            /// </summary>
            public Guid Id;
            public int RowCount;

            public DeleteCriteria(Guid id)
            {
                Id = id;
            }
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

        #endregion
    }
}
