using System;
using Csla;
using Csla.Validation;
using Csla.Data;
using System.Data;
using CoreLibrary;
using System.ComponentModel;

namespace FiscalLibrary.ContatosDadosFiscais
{
    /// <summary>
    /// CSLA editable object holding the fiscal data of one contact, keyed by ContatoId. CPF_CNPJ
    /// and InscricaoMunicipal are never sent to the database, but Save reads them to decide which
    /// retentions may stay on.
    /// </summary>
    [Serializable]
    public class ContatoDadoFiscal : PrincipalLibrary.Historicos.HistoricoBusinessBase<ContatoDadoFiscal>
    {
        /// <summary>
        /// Captured after a successful fetch or insert. DataPortal_Update opens its connection with
        /// this string instead of CoreDatabase.PrincipalConnections.
        /// </summary>
        string _databaseConnection;
        #region "Atributos"
        /// <summary>
        /// A new object gets a fresh key at construction. FetchObject overwrites it with the stored
        /// value.
        /// </summary>
        private Guid _contatoId = Guid.NewGuid();
        private int _municipioCodigoIBGE;
        private bool _retemIR;
        private bool _retemPCC;
        private bool _retemISS;
        private int _prazoFaturamento;

        #region "Não Persistentes"
        /// <summary>
        /// Starts as empty so the setter's Equals call has an instance to run on. The setter does
        /// not call PropertyHasChanged, so changing it never marks the object dirty.
        /// </summary>
        private string _cpfCnpj = string.Empty;
        private string _inscricaoMunicipal = string.Empty;
        #endregion
        #endregion

        #region "Não Persistente"
        /// <summary>
        /// Propriedade Informativa, não grava o CPFCNPJ.
        /// </summary>
        public string CPF_CNPJ { get { return this._cpfCnpj; } set { if (!_cpfCnpj.Equals(value)) { _cpfCnpj = value; } } }


        /// <summary>
        /// Propriedade Informativa, não grava o InscricaoMunicipal.
        /// </summary>
        public string InscricaoMunicipal { get { return this._inscricaoMunicipal; } set { if (!_inscricaoMunicipal.Equals(value)) { _inscricaoMunicipal = value; } } }


        #endregion

        #region "Propriedades"

        /// <summary>
        /// Marked as the primary key (not identity) for data binding. The key is generated on the
        /// client and sent on insert.
        /// </summary>
        [DataObjectField(true, false), TalberiaCsla.NotNotifyPropertyChange]
        public Guid ContatoId { get { return this._contatoId; } set { if (!this._contatoId.Equals(value)) { this._contatoId = value; this.PropertyHasChanged("ContatoId"); } } }
        public int MunicipioCodigoIBGE { get { return this._municipioCodigoIBGE; } set { if (!this._municipioCodigoIBGE.Equals(value)) { this._municipioCodigoIBGE = value; this.PropertyHasChanged("MunicipioCodigoIBGE"); } } }
        public bool RetemIR { get { return this._retemIR; } set { if (!this._retemIR.Equals(value)) { this._retemIR = value; this.PropertyHasChanged("RetemIR"); } } }
        public bool RetemPCC { get { return this._retemPCC; } set { if (!this._retemPCC.Equals(value)) { this._retemPCC = value; this.PropertyHasChanged("RetemPCC"); } } }
        public bool RetemISS { get { return this._retemISS; } set { if (!this._retemISS.Equals(value)) { this._retemISS = value; this.PropertyHasChanged("RetemISS"); } } }
        public int PrazoFaturamento { get { return this._prazoFaturamento; } set { if (!this._prazoFaturamento.Equals(value)) { this._prazoFaturamento = value; this.PropertyHasChanged("PrazoFaturamento"); } } }
        #endregion

        /// <summary>
        /// True only when the current CPF_CNPJ text validates as a CNPJ. A CPF or an empty value
        /// yields false.
        /// </summary>
        public bool PessoaJuridica
        {
            get 
            {
                return Talberia.Validations.CnpjValid(_cpfCnpj);
            }
        }

        /// <summary>
        /// CSLA uses this value for object identity and equality.
        /// </summary>
        protected override object GetIdValue() { return _contatoId; }

        #region "Validação"

        //Regras Customizadas
        private void AddCustomRules()
        {
        }

        //Regras Comuns
        private void AddCommonRules()
        {
        }

        /// <summary>
        /// Acrescenta regras de validação para os atributos do objeto de negócio
        /// </summary>
        protected override void AddBusinessRules()
        {
            // Chamar AddCommonRules e AddCustomRules
            AddCommonRules();
            // Both rule sets are empty, so CheckRules currently reports no broken rules.
            AddCustomRules();
        }

        #endregion

        #region "Criteria"

        /// <summary>
        /// ExecuteDelete stores the rows affected by the delete procedure in RowCount.
        /// </summary>
        [Serializable]
        protected class DeleteCriteria
        {
            public Guid ContatoId;
            public int RowCount;

            public DeleteCriteria(Guid contatoId) { ContatoId = contatoId; }
        }

        /// <summary>
        /// Carries only the key to DataPortal_Fetch.
        /// </summary>
        [Serializable]
        protected class Criteria
        {
            public Guid ContatoId;

            public Criteria(Guid contatoId) { ContatoId = contatoId; }
        }

        #endregion

        #region Métodos

        #region "Factory Methods"

        /// <summary>
        /// Protected so callers go through New, Get or GetChild.
        /// </summary>
        protected ContatoDadoFiscal() { }

        /// <summary>
        /// Acessa o método de criação do DataPortal
        /// </summary>
        /// <returns></returns> 
        public static ContatoDadoFiscal New()
        {
            // DataPortal_Create is RunLocal, so this builds the object without touching the
            // database.
            return DataPortal.Create<ContatoDadoFiscal>();
        }

        /// <summary>
        /// Acessa o método de leitura do DataPortal
        /// </summary>
        ///<param name="contatoId">Identificador</param>
        /// <returns></returns>
        public static ContatoDadoFiscal Get(Guid contatoId)
        {
            return DataPortal.Fetch<ContatoDadoFiscal>(new Criteria(contatoId));
        }

        /// <summary>
        /// Acessa o método de remoção do DataPortal
        /// </summary>
        /// <param name="contatoId">Identificador</param>
        public static int Delete(Guid contatoId)
        {
            DeleteCriteria criteria = new DeleteCriteria(contatoId);
            DataPortal.Delete(criteria);

            // This is 0 when no row matched the key. If the procedure raised an error,
            // CheckDataBaseRules has already thrown and nothing is returned.
            return criteria.RowCount;
        }

        #endregion

        #region "Data Access"

        /// <summary>
        /// Método de criação do DataPortal
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Create()
        {
            // Nothing is loaded here, so only the initial field values are validated.
            ValidationRules.CheckRules();
        }

        /// <summary>
        /// Método de leitura do DataPortal
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
            {
                try { cn.Open(); }
                catch (Exception ex)
                { throw new Csla.DatabaseConnectionException(cn.SqlConnection, ex); }
                // The connection is opened here so a failure surfaces as
                // DatabaseConnectionException rather than a command error.
                ExecuteFetch(cn, criteria);
            }
        }

        /// <summary>
        /// Realiza a execução da busca dos atributos do objeto de negócio no banco de dados.
        /// </summary>
        private void ExecuteFetch(OtmSqlConnection cn, Criteria criteria)
        {
            using (OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Financeiro_ContatosDadosFiscais_Get";

                cm.Parameters.AddWithValue("@ContatoId", criteria.ContatoId);

                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Remembered so a later Update goes to the same database the row was read
                    // from.
                    _databaseConnection = cn.ConnectionString;
                    // When ReadData returns false, FetchObject is skipped and the fields keep
                    // their initial values, including the fresh ContatoId. TryGet reports this
                    // case through HasData.
                    if (!ReadData(dr)){ValidationRules.CheckRules(); return;}
                    FetchObject(dr);
                    FetchChildren(dr);
                }
            }
        }

        /// <summary>
        /// Busca os dados do objeto de negócio no banco de dados.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            // Column names must match the result set of Financeiro_ContatosDadosFiscais_Get. Any
            // read failure is rethrown as DataReaderException.
            try
            {
                this._contatoId = dr.GetGuid("ContatoId");
                this._municipioCodigoIBGE = dr.GetInt32("MunicipioCodigoIBGE");
                this._retemIR = dr.GetBoolean("RetemIR");
                this._retemPCC = dr.GetBoolean("RetemPCC");
                this._retemISS = dr.GetBoolean("RetemISS");
                this._prazoFaturamento = dr.GetInt32("PrazoFaturamento");
            }
            catch (Exception ex)
            {
                throw new Csla.DataReaderException(ex);
            }
            ValidationRules.CheckRules();
        }
        /// <summary>
        /// Busca os dados dos filhos do objeto de negócio no banco de dados.
        /// </summary>
        private void FetchChildren(SafeDataReader dr)
        {
        }

        /// <summary>
        /// Método de inserção do DataPortal
        /// </summary>
        protected override void DataPortal_Insert()
        {
            using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
            {
                try { cn.Open(); }
                catch (Exception ex)
                { throw new Csla.DatabaseConnectionException(cn.SqlConnection, ex); }
                // The insert runs before the children so they can be saved on the same open
                // connection.
                ExecuteInsert(cn);
                UpdateChildren(cn);
            }
        }

        /// <summary>
        /// Realiza a execução da inserção dos atributos do objeto de negócio no banco de dados.
        /// </summary>
        private void ExecuteInsert(OtmSqlConnection cn)
        {
            using (var cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Financeiro_ContatosDadosFiscais_Add";

                AddInsertParameters(cm);

                try
                {
                    cm.ExecuteNonQuery();
                    // Set only after the insert succeeded, so a failed insert leaves the previous
                    // value.
                    _databaseConnection = cn.ConnectionString;
                    }
                catch (System.Data.SqlClient.SqlException ex) { CheckDataBaseRules(ex); }

            }
        }

        /// <summary>
        /// Adiciona os parâmetros de inserção do objeto de negócio no banco de dados.
        /// </summary>
        private void AddInsertParameters(OtmSqlCommand cm)
        {
            // These names must match the parameters of the stored procedure. Insert and update
            // send the same six values.
            cm.Parameters.AddWithValue("@ContatoId", this._contatoId);
            cm.Parameters.AddWithValue("@MunicipioCodigoIBGE", this._municipioCodigoIBGE);
            cm.Parameters.AddWithValue("@RetemIR", this._retemIR);
            cm.Parameters.AddWithValue("@RetemPCC", this._retemPCC);
            cm.Parameters.AddWithValue("@RetemISS", this._retemISS);
            cm.Parameters.AddWithValue("@PrazoFaturamento", this._prazoFaturamento);
        }

        /// <summary>
        /// Método de Atualização do DataPortal
        /// </summary>
        protected override void DataPortal_Update()
        {
            // This relies on _databaseConnection having been set by a fetch or insert on this
            // instance.
            using (OtmSqlConnection cn = new OtmSqlConnection(this._databaseConnection))
            {
                try { cn.Open(); }
                catch (Exception ex)
                { throw new Csla.DatabaseConnectionException(cn.SqlConnection, ex); }
                // The update procedure runs only when something changed, but the children are
                // always visited.
                if (base.IsDirty) { ExecuteUpdate(cn); }
                UpdateChildren(cn);
            }
        }
        /// <summary>
        /// Realiza a execução da atualização dos atributos do objeto de negócio no banco de dados.
        /// </summary>
        private void ExecuteUpdate(OtmSqlConnection cn)
        {
            using (OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Financeiro_ContatosDadosFiscais_Update";

                AddUpdateParameters(cm);

                try { cm.ExecuteNonQuery(); }
                catch (System.Data.SqlClient.SqlException ex) { CheckDataBaseRules(ex); }
            }
        }

        /// <summary>
        /// Adiciona os parâmetros de atualização do objeto de negócio no banco de dados.
        /// </summary>
        private void AddUpdateParameters(OtmSqlCommand cm)
        {

            cm.Parameters.AddWithValue("@ContatoId", this._contatoId);
            cm.Parameters.AddWithValue("@MunicipioCodigoIBGE", this._municipioCodigoIBGE);
            cm.Parameters.AddWithValue("@RetemIR", this._retemIR);
            cm.Parameters.AddWithValue("@RetemPCC", this._retemPCC);
            cm.Parameters.AddWithValue("@RetemISS", this._retemISS);
            cm.Parameters.AddWithValue("@PrazoFaturamento", this._prazoFaturamento);
        }

        /// <summary>
        /// Salva nos filhos do objeto de negócio de negócio no banco de dados.
        /// </summary>
        private void UpdateChildren(OtmSqlConnection cn)
        {
        }

        /// <summary>
        /// Acessa o método de deleção pelo DataPortal
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            // Any row count written by the delete is discarded here.
            this.DataPortal_Delete(new DeleteCriteria(this._contatoId));
        }

        /// <summary>
        /// Método de deleção do DataPortal.
        /// </summary>
        private void DataPortal_Delete(DeleteCriteria criteria)
        {
            using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
            {
                try { cn.Open(); }
                catch (Exception ex)
                { throw new Csla.DatabaseConnectionException(cn.SqlConnection, ex); }
                ExecuteDelete(cn, criteria);
            }
        }

        /// <summary>
        /// Realiza a execução da deleção dos atributos do objeto no banco de dados.
        /// </summary>
        private void ExecuteDelete(OtmSqlConnection cn, DeleteCriteria criteria)
        {
            using (OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Financeiro_ContatosDadosFiscais_Delete";

                cm.Parameters.AddWithValue("@ContatoId", criteria.ContatoId);

                // RowCount is assigned only when the procedure succeeds. A SqlException is mapped
                // and rethrown by CheckDataBaseRules.
                try { criteria.RowCount = cm.ExecuteNonQuery(); }
                catch (System.Data.SqlClient.SqlException ex) { CheckDataBaseRules(ex); }
            }
        }



        /// <summary>
        /// Busca o filho pelo DataReader.
        /// </summary>
        internal static ContatoDadoFiscal GetChild(SafeDataReader dr)
        {
            // The caller must pass a reader already positioned on a row. MarkOld makes a later
            // save update the row rather than insert it.
            ContatoDadoFiscal child = new ContatoDadoFiscal();
            child.FetchObject(dr);
            child.MarkOld();
            return child;
        }

        /// <summary>
        /// Deleta o filho.
        /// </summary>
        internal void DeleteChild(OtmSqlConnection cn)
        {
            // Only an object that is dirty and already persisted is deleted. MarkNew afterwards
            // means a later save would insert it again.
            if (!this.IsDirty) return;
            if (base.IsNew) return;

            ExecuteDelete(cn, new DeleteCriteria(this._contatoId));
            this.MarkNew();
        }

        #endregion
        #region "Base Methods"

        /// <summary>
        /// Salva o objeto de negócio.
        /// </summary>
        public override ContatoDadoFiscal Save()
        {
            // CPF_CNPJ is required because PessoaJuridica, which decides the retentions below, is
            // derived from it.
            if (string.IsNullOrEmpty(CPF_CNPJ))
                throw new Exception("INFORMAR O CPFCNPJ NOS DADOS FISCAIS");


            // For a CPF, PCC and IR are cleared through the fields. This bypasses
            // PropertyHasChanged, so these changes alone do not mark the object dirty.
            if(!PessoaJuridica)
            {
                _retemPCC = false;
                _retemIR = false;
            }

            // Goes through the property so the change marks the object dirty. Example: a CPF, an
            // empty InscricaoMunicipal and RetemISS true are saved with RetemISS false. A CNPJ
            // keeps all three flags as set.
            if (!PessoaJuridica && string.IsNullOrEmpty(_inscricaoMunicipal))
                RetemISS = false;
    

            // Commits any pending edit level before base.Save runs.
            ApplyEdit();
            return base.Save();
        }
        #endregion

        #region "Base Métodos Estáticos"
        /// <summary>
        /// Verifica o código enviado da exceção do SQL e Dispara a exceção correta.
        /// </summary>
        private void CheckDataBaseRules(System.Data.SqlClient.SqlException ex)
        {
            // SQL Server reports error number 50000 for RAISERROR with message text. That case is
            // surfaced as a validation error carrying the procedure's message.
            if (ex.Number == 50000)
            {
                throw new Csla.DatabaseValidationException(ex.Message);
            }
            else
            {
                throw ex;
            }
        }

        #endregion

        #region "Métodos Estáticos"

        /// <summary>
        /// Tenta acessar o método de leitura do DataPortal 
        /// </summary>
        /// <param name="contatoId">Identificador</param>
        /// <param name="businessObject">Objeto de negócio (out)</param>
        /// <param name="verificarHasData">Verifica se a leitura retornou dados</param>
        /// <returns>Retorna Mensagem</returns>
        public static TalberiaCoreSF.Mensagem TryGet(Guid contatoId, out ContatoDadoFiscal businessObject, bool verificarHasData)
        {
            // Fetch errors never escape. They become the returned message, and businessObject is
            // null in that case.
            TalberiaCoreSF.Mensagem msg = new TalberiaCoreSF.Mensagem();
            businessObject = null;
            try
            {
                businessObject = ContatoDadoFiscal.Get(contatoId);
            }
            catch (System.Exception e)
            {
                TalberiaCoreSF.ExceptionHandlerBlock.CatchGetBlock(e, ref msg);
                return msg;
            }
            // When no row was found, the message reports it, but businessObject is still the empty
            // object that was fetched.
            if (verificarHasData && !businessObject.HasData)
            {
                msg = new TalberiaCoreSF.Mensagem(string.Format(TalberiaCoreSF.MensagemErroSF.RegistroNaoEncontrado, businessObject.GetType().Name));
                return msg;
            }
            return msg;

        }


        /// <summary>
        /// Tenta acessar o método de leitura do DataPortal 
        /// </summary>
        /// <param name="contatoId">Identificador</param>
        /// <param name="businessObject">Objeto de negócio (out)</param>
        /// <returns>Retorna Mensagem</returns>
        public static TalberiaCoreSF.Mensagem TryGet(Guid contatoId, out ContatoDadoFiscal businessObject)
        {
            // The short overload always checks that a row was found.
            return ContatoDadoFiscal.TryGet(contatoId, out businessObject, true);

        }

        /// <summary>
        /// Tenta acessar o método de criação do DataPortal
        /// </summary>
        /// <param name="businessObject">Objeto de negócio (out)</param>
        /// <returns>Retorna Mensagem</returns>
        public static TalberiaCoreSF.Mensagem TryNew(out ContatoDadoFiscal businessObject)
        {
            TalberiaCoreSF.Mensagem msg = new TalberiaCoreSF.Mensagem();
            businessObject = null;
            try
            {
                businessObject = ContatoDadoFiscal.New();
            }
            catch (System.Exception e)
            {
                // On failure the message carries the error and businessObject stays null.
                TalberiaCoreSF.ExceptionHandlerBlock.CatchNewBlock(e, ref msg);
            }
            return msg;
        }

        /// <summary>
        /// Tenta acessar o método de remoção do DataPortal
        /// </summary>
        /// <param name="contatoId">Identificador</param>
        /// <returns>Retorna Mensagem</returns>
        public static TalberiaCoreSF.Mensagem TryDelete(Guid contatoId)
        {
            TalberiaCoreSF.Mensagem msg = new TalberiaCoreSF.Mensagem();
            try
            {
                // The returned row count is ignored, so deleting a key that does not exist is not
                // reported.
                ContatoDadoFiscal.Delete(contatoId);
            }
            catch (System.Exception e)
            {
                TalberiaCoreSF.ExceptionHandlerBlock.CatchDeleteBlock(e, ref msg);
            }
            return msg;
        }

        /// <summary>
        /// Valida e salva o objeto de negócio.
        /// </summary>
        /// <param name="businessObject">Objeto de negócio</param>
        /// <returns>Retorna Mensagem.</returns>
        public static TalberiaCoreSF.Mensagem TrySave(ref ContatoDadoFiscal businessObject)
        {
            TalberiaCoreSF.Mensagem msg = new TalberiaCoreSF.Mensagem();
            try
            {
                // Checked inside the try so a null argument comes back as the ArgumentoNulo
                // message instead of an exception.
                if (businessObject == null)
                {
                    // Gerar exceção caso o objeto venha com valor null.
                    throw new System.ArgumentNullException("businessObject");
                }
            }
            catch (System.Exception e)
            {
                msg = new TalberiaCoreSF.Mensagem(string.Format(TalberiaCoreSF.MensagemDefeitoSF.ArgumentoNulo, e.StackTrace));
                return msg;
            }
            // Verifica se o objeto não é válido.
            try
            {
                // An invalid object is not saved. The message lists its broken rules.
                if (!businessObject.IsValid)
                {
                    msg = new TalberiaCoreSF.Mensagem(string.Format(TalberiaCoreSF.MensagemErroSF.ObjetoNaoValido, businessObject.BrokenRulesCollection.ToString()));
                    return msg;
                }
                businessObject.ApplyEdit();
                // Save returns a new instance, and the ref parameter is replaced only on success.
                // On an exception the caller keeps the old reference.
                businessObject = businessObject.Save();
            }
            catch (System.Exception e)
            {
                TalberiaCoreSF.ExceptionHandlerBlock.CatchSaveBlock(e, ref msg);
            }
            return msg;
        }

        #endregion

        #endregion
    }
}
