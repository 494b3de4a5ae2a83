/*
 * Holds the per-organizational-unit parameters for issuing electronic service invoices as a CSLA
 * business object and persists them through the Fiscal_ParametrosGalroNix_* stored procedures.
 * Most file and folder paths are not read from their own fields but are computed from
 * DiretorioPadrao; the matching fields are only loaded from and written back to the database. The
 * static factories go through DataPortal, which calls the DataPortal_* methods that open a
 * connection, run one procedure and map columns to fields. The connection string captured by a
 * fetch or an insert is kept in _databaseConnection and is what a later update uses. The Try*
 * wrappers turn exceptions into a Mensagem instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using CoreLibrary;
using TalberiaCoreSF;
using Csla;
using Csla.Data;
using Csla.Validation;
using PrincipalLibrary.Historicos;
using PrincipalLibrary.UnidadesOrganizacionais;
using PrincipalLibrary.UnidadesOrganizacionais.PadraoNfse;

namespace FiscalLibrary.NotaFiscal.ParametrosGalroNix
{
    /// <summary>
    /// Serializable so the object and its state can be carried through the CSLA data portal;
    /// history support comes from HistoricoBusinessBase.
    /// </summary>
    [Serializable]
    public class ParametrosGalroNix : HistoricoBusinessBase<ParametrosGalroNix>
    {
        #region Attributes

        private Guid _id = Guid.NewGuid();
        private Guid _unidadeOrganizacionalId = System.Guid.Empty;
        private string _nomeCertificado = string.Empty;
        private string _diretorioPadrao = string.Empty;
        /// <summary>
        /// This field and the path fields that follow are persisted as they are, but the public
        /// properties of the same names ignore them and build their values from DiretorioPadrao.
        /// </summary>
        private string _arquivoLocais = "nfseLocais.ini";
        private string _arquivoServidoresHom = "nfseServidoresHom.ini";
        private string _arquivoServidoresProd = "nfseServidoresProd.ini";
        private string _tipoCertificado = "FILE";
        private string _diretorioEsquemas = @"Esquemas\";
        private string _diretorioTemplates = @"Templates\";
        private string _diretorioLog = @"Log\";
        private string _diretorioXmlImpressao = @"XmlImpressao\";
        /// <summary>
        /// Default sent on insert when no other value is set; a value of 0 would be written as NULL
        /// by the parameter builders.
        /// </summary>
        private int _ambiente = 2;
        private string _repositorio = "CURRENT_USER_STORE";
        /// <summary>
        /// Connection string captured by ExecuteFetch and ExecuteInsert; DataPortal_Update opens
        /// its connection with it, so it stays empty until one of those has run.
        /// </summary>
        private string _databaseConnection = string.Empty;
        /// <summary>
        /// Has no setter; it only changes when FetchObject loads it, and the default 0 is saved as
        /// NULL.
        /// </summary>
        private int _validarEsquema = 0;
        private string _mappingFileName = "Mapping.txt";
        private string _diretorioScripts = @"Scripts\";
        /// <summary>
        /// Persisted on insert and update but never returned by the BrasaoCidade property, which
        /// computes its own path.
        /// </summary>
        private string _brasaoCidade = @"C:\";
        private string _logotipoEmitente = @"";
        private string _tituloImpressao = "PREFEITURA MUNICIPAL DE EXEMPLO";
        private string _secretariaResponsavel = "SECRETARIA MUNICIPAL DE FINANÇAS";
        private string _subtituloRPS = "RECIBO PROVISÓRIO DE SERVIÇO - RPS";
        private string _subtituloNfse = "NOTA FISCAL DE SERVIÇOS ELETRÔNICA - NFS-e";

        #endregion

        #region Properties

        /// <summary>
        /// Marks Id as the primary key for data-bound controls; it is read-only because the key is
        /// fixed at construction or load.
        /// </summary>
        [DataObjectField(true, false)]
        public Guid Id { get { return _id; } }
        /// <summary>
        /// Like the other setters, it calls PropertyHasChanged only when the value really differs,
        /// so assigning the same Guid does not mark the object dirty.
        /// </summary>
        public Guid UnidadeOrganizacionalId
        {
            get { return _unidadeOrganizacionalId; }
            set
            {
                if (!_unidadeOrganizacionalId.Equals(value))
                {
                    _unidadeOrganizacionalId = value;
                    PropertyHasChanged("UnidadeOrganizacionalId");
                }
            }
        }
        public string NomeCertificado
        {
            get { return _nomeCertificado; }
            set
            {
                // Null is turned into an empty string and the value is trimmed before comparison,
                // so "  ABC " and "ABC" count as the same value and an empty name is later saved
                // as NULL.
                if (value == null)
                    value = string.Empty;
                value = value.Trim();
                if (!_nomeCertificado.Equals(value))
                {
                    _nomeCertificado = value;
                    PropertyHasChanged("NomeCertificado");
                }
            }
        }
        public string DiretorioPadrao
        {
            get { return _diretorioPadrao; }
            set
            {
                // Unlike the other string setters, this one does not trim, so leading or trailing
                // spaces are kept and flow into every derived path.
                if (value == null)
                    value = string.Empty;
                if (!_diretorioPadrao.Equals(value))
                {
                    _diretorioPadrao = value;
                    PropertyHasChanged("DiretorioPadrao");
                }
            }
        }
        /// <summary>
        /// Derived from DiretorioPadrao on each read: "C:\Nfse" gives "C:\Nfse\nfseLocais.ini", a
        /// base ending in a backslash gives a doubled separator, and an empty base gives
        /// "\nfseLocais.ini".
        /// </summary>
        public string ArquivoLocais { get { return string.Format(@"{0}\nfseLocais.ini", DiretorioPadrao); } }
        public string ArquivoServidoresHom { get { return string.Format(@"{0}\nfseServidoresHom.ini", DiretorioPadrao); } }
        public string ArquivoServidoresProd { get { return string.Format(@"{0}\nfseServidoresProd.ini", DiretorioPadrao); } }
        public string TipoCertificado
        {
            get { return _tipoCertificado; }
            set
            {
                // Same null-to-empty and trim handling as NomeCertificado; the trimmed value is
                // what the 50-character rule checks.
                if (value == null)
                    value = string.Empty;
                value = value.Trim();
                if (!_tipoCertificado.Equals(value))
                {
                    _tipoCertificado = value;
                    PropertyHasChanged("TipoCertificado");
                }
            }
        }
        /// <summary>
        /// Each of these folder paths is the base directory plus a fixed subfolder and a trailing
        /// backslash, for example "C:\Nfse" gives "C:\Nfse\Log\".
        /// </summary>
        public string DiretorioEsquemas { get { return string.Format(@"{0}\Esquemas\", DiretorioPadrao); } }
        public string DiretorioTemplates { get { return string.Format(@"{0}\Templates\", DiretorioPadrao); } }
        public string DiretorioLog { get { return string.Format(@"{0}\Log\", DiretorioPadrao); } }
        public string DiretorioXmlImpressao { get { return string.Format(@"{0}\XmlImpressao\", DiretorioPadrao); } }
        public int Ambiente
        {
            get { return _ambiente; }
            set
            {
                // No range check is applied, so any integer is accepted; 0 is later stored as NULL
                // and read back as 0.
                if (!_ambiente.Equals(value))
                {
                    _ambiente = value;
                    PropertyHasChanged("Ambiente");
                }
            }
        }
        public string Repositorio
        {
            get { return _repositorio; }
            set
            {
                if (value == null)
                    value = string.Empty;
                value = value.Trim();
                if (!_repositorio.Equals(value))
                {
                    _repositorio = value;
                    PropertyHasChanged("Repositorio");
                }
            }
        }
        public int ValidarEsquema { get { return _validarEsquema; } }
        /// <summary>
        /// Computed the same way as the other derived paths, for example "C:\Nfse" gives
        /// "C:\Nfse\Mapping.txt".
        /// </summary>
        public string MappingFileName { get { return string.Format(@"{0}\Mapping.txt", DiretorioPadrao); } }
        public string DiretorioScripts { get { return string.Format(@"{0}\Scripts\", DiretorioPadrao); } }
        /// <summary>
        /// Built on every read rather than stored: it loads the organizational unit, takes its
        /// trimmed Municipio and returns an empty string when there is no unit id, when the lookup
        /// fails or when the municipality is blank.
        /// </summary>
        public string BrasaoCidade
        {
            get
            {
                if (_unidadeOrganizacionalId == System.Guid.Empty)
                {
                    return string.Empty;
                }

                UnidadeOrganizacional unidadeOrganizacional;
                // TryGet reports failure through the returned Mensagem instead of throwing, so a
                // missing unit makes this property return an empty string rather than an
                // exception.
                Mensagem mensagem = UnidadeOrganizacional.TryGet(_unidadeOrganizacionalId, out unidadeOrganizacional);

                if (!mensagem.Sucesso)
                {
                    return string.Empty;
                }

                string municipio = unidadeOrganizacional.Municipio.Trim();

                if (municipio == string.Empty)
                {
                    return string.Empty;
                }

                // The municipality text is passed through PadraoNfseMunicipio and its Municipio
                // value names the image; with DiretorioPadrao "D:\Nfse" the result is
                // "D:\Nfse\Templates\Impressao\Brasoes\<Municipio>.jpg".
                PadraoNfseMunicipio padraoNfseMunicipio = new PadraoNfseMunicipio(municipio);

                return string.Format(@"{0}\Templates\Impressao\Brasoes\{1}.jpg", DiretorioPadrao, padraoNfseMunicipio.Municipio);
            }
        }
        public string LogotipoEmitente
        {
            get { return _logotipoEmitente; }
            set
            {
                // An empty logo path is allowed, since only a maximum-length rule is registered
                // for it, and it is sent to the database as NULL.
                if (value == null)
                    value = string.Empty;
                value = value.Trim();
                if (!_logotipoEmitente.Equals(value))
                {
                    _logotipoEmitente = value;
                    PropertyHasChanged("LogotipoEmitente");
                }
            }
        }
        public string TituloImpressao
        {
            get { return _tituloImpressao; }
            set
            {
                // Null becomes empty and the value is trimmed; an empty title then breaks the
                // required rule, so IsValid turns false and TrySave refuses to save.
                if (value == null)
                    value = string.Empty;
                value = value.Trim();
                if (!_tituloImpressao.Equals(value))
                {
                    _tituloImpressao = value;
                    PropertyHasChanged("TituloImpressao");
                }
            }
        }
        public string SecretariaResponsavel
        {
            get { return _secretariaResponsavel; }
            set
            {
                if (value == null)
                    value = string.Empty;
                value = value.Trim();
                if (!_secretariaResponsavel.Equals(value))
                {
                    _secretariaResponsavel = value;
                    PropertyHasChanged("SecretariaResponsavel");
                }
            }
        }
        public string SubtituloRPS
        {
            get { return _subtituloRPS; }
            set
            {
                if (value == null)
                    value = string.Empty;
                value = value.Trim();
                if (!_subtituloRPS.Equals(value))
                {
                    _subtituloRPS = value;
                    PropertyHasChanged("SubtituloRPS");
                }
            }
        }
        public string SubtituloNfse
        {
            get { return _subtituloNfse; }
            set
            {
                if (value == null)
                    value = string.Empty;
                value = value.Trim();
                if (!_subtituloNfse.Equals(value))
                {
                    _subtituloNfse = value;
                    PropertyHasChanged("SubtituloNfse");
                }
            }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Protected so instances come only from the DataPortal factories, which run the matching
        /// DataPortal_* methods.
        /// </summary>
        protected ParametrosGalroNix()
        { }

        /// <summary>
        /// DataPortal.Create ends in DataPortal_Create, which only runs the rules against the field
        /// defaults; nothing is written until Save.
        /// </summary>
        public static ParametrosGalroNix New()
        {
            return DataPortal.Create<ParametrosGalroNix>();
        }

        /// <summary>
        /// DataPortal.Fetch routes the Criteria to DataPortal_Fetch; a missing row surfaces as the
        /// RowNotFoundException thrown by FetchObject.
        /// </summary>
        public static ParametrosGalroNix Get(Guid id)
        {
            return DataPortal.Fetch<ParametrosGalroNix>(new Criteria(id));
        }

        /// <summary>
        /// Returns criteria.RowCount, which ExecuteDelete fills from ExecuteNonQuery on the same
        /// DeleteCriteria instance.
        /// </summary>
        public static int Delete(Guid id)
        {
            DeleteCriteria criteria = new DeleteCriteria(id);
            DataPortal.Delete(criteria);
            return criteria.RowCount;
        }
        #endregion

        #region Cache Invalidation
        #endregion

        #region Object Authorization
        #endregion

        #region System Methods
        /// <summary>
        /// CSLA uses this value as the object's identity, so two instances with the same _id are
        /// treated as the same object.
        /// </summary>
        protected override object GetIdValue() { return _id; }
        #endregion

        #region Validation Rules
        /// <summary>
        /// Hook for rules beyond the common ones; AddBusinessRules calls it after AddCommonRules.
        /// </summary>
        private void AddCustomRules()
        {
        }
        #endregion

        #region Common Rules
        /// <summary>
        /// Length and required rules are tied to property names, so they check the public getters;
        /// for the derived paths that is the computed string, which always contains its fixed
        /// suffix and is never empty, leaving the DiretorioPadrao rule as the one that catches an
        /// empty base.
        /// </summary>
        private void AddCommonRules()
        {
            // NomeCertificado only has a length limit, so it can be empty and is then saved as
            // NULL.
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("NomeCertificado", 200));

            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("ArquivoLocais", 300));
            ValidationRules.AddRule(CommonRules.StringRequired, "ArquivoLocais");
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("ArquivoServidoresHom", 300));
            ValidationRules.AddRule(CommonRules.StringRequired, "ArquivoServidoresHom");
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("ArquivoServidoresProd", 300));
            ValidationRules.AddRule(CommonRules.StringRequired, "ArquivoServidoresProd");
            // TipoCertificado is limited to 50 characters and has no required rule, so an empty
            // type passes validation.
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("TipoCertificado", 50));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("DiretorioEsquemas", 300));
            ValidationRules.AddRule(CommonRules.StringRequired, "DiretorioEsquemas");
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("DiretorioTemplates", 300));
            ValidationRules.AddRule(CommonRules.StringRequired, "DiretorioTemplates");
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("DiretorioLog", 300));
            ValidationRules.AddRule(CommonRules.StringRequired, "DiretorioLog");
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("DiretorioXmlImpressao", 300));
            ValidationRules.AddRule(CommonRules.StringRequired, "DiretorioXmlImpressao");
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("Repositorio", 300));
            ValidationRules.AddRule(CommonRules.StringRequired, "Repositorio");
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("MappingFileName", 300));
            ValidationRules.AddRule(CommonRules.StringRequired, "MappingFileName");
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("DiretorioScripts", 300));
            ValidationRules.AddRule(CommonRules.StringRequired, "DiretorioScripts");
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("LogotipoEmitente", 300));
            // The four print texts are limited to 200 characters and required, so clearing any of
            // them makes the object invalid.
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("TituloImpressao", 200));
            ValidationRules.AddRule(CommonRules.StringRequired, "TituloImpressao");
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("SecretariaResponsavel", 200));
            ValidationRules.AddRule(CommonRules.StringRequired, "SecretariaResponsavel");
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("SubtituloRPS", 200));
            ValidationRules.AddRule(CommonRules.StringRequired, "SubtituloRPS");
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("SubtituloNfse", 200));
            ValidationRules.AddRule(CommonRules.StringRequired, "SubtituloNfse");
            // Every derived path adds its suffix to this value, so a base close to 300 characters
            // can push a derived path over its own 300-character limit.
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("DiretorioPadrao", 300));
            ValidationRules.AddRule(CommonRules.StringRequired, "DiretorioPadrao");
        }
        #endregion

        #region Validation
        /// <summary>
        /// Called by CSLA when the rule set for the object is built; the order puts the common
        /// rules ahead of the custom ones.
        /// </summary>
        protected override void AddBusinessRules()
        {
            AddCommonRules();
            AddCustomRules();
        }
        #endregion

        #region Data Access

        /// <summary>
        /// Carries the key through the data portal to DataPortal_Fetch; it must stay serializable
        /// for that reason.
        /// </summary>
        [Serializable()]
        protected class Criteria
        {
            public Guid Id;

            public Criteria(Guid id)
            { Id = id; }
        }

        /// <summary>
        /// Shared between Delete and ExecuteDelete: the row count is written into this instance
        /// after the procedure runs.
        /// </summary>
        [Serializable()]
        protected class DeleteCriteria
        {
            public Guid Id;
            public int RowCount;

            public DeleteCriteria(Guid id)
            { Id = id; }
        }

        /// <summary>
        /// RunLocal keeps creation on the calling side, since it touches no database and only
        /// evaluates the rules.
        /// </summary>
        [RunLocal]
        protected override void DataPortal_Create()
        {
            // Runs every registered rule against the defaults so IsValid and the broken-rules list
            // are correct before the user edits anything.
            ValidationRules.CheckRules();
        }

        private void DataPortal_Fetch(Criteria criteria)
        {
            // Always reads from the principal connection; the connection string actually used is
            // then kept in _databaseConnection by ExecuteFetch.
            using (var cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
            {
                try
                {
                    cn.Open();
                }
                catch (Exception ex)
                {
                    // Any failure to open is wrapped with the underlying SqlConnection, so callers
                    // see a DatabaseConnectionException and not the raw error.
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
                cm.CommandText = "Fiscal_ParametrosGalroNix_Get";

                cm.Parameters.AddWithValue("@Id", criteria.Id);

                using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    // Recorded before reading so that DataPortal_Update later writes to the same
                    // database this object was loaded from.
                    _databaseConnection = cn.ConnectionString;
                    FetchObject(dr);
                    // Rules are rechecked after the fields are set directly, bypassing the
                    // setters, so IsValid reflects the loaded data.
                    ValidationRules.CheckRules();
                    FetchChildren(dr);
                }
            }
        }

        private void FetchObject(SafeDataReader dr)
        {
            // Only the first row is read; a result with no rows becomes a RowNotFoundException and
            // any further rows are ignored.
            if (!dr.Read())
                throw new RowNotFoundException();

            try
            {
                // SafeDataReader turns NULL columns into defaults, so values saved as NULL come
                // back as empty strings, 0 or Guid.Empty, matching how the parameter builders
                // write empty values.
                _id = dr.GetGuid("Id");
                _unidadeOrganizacionalId = dr.GetGuid("UnidadeOrganizacionalId");
                _nomeCertificado = dr.GetString("NomeCertificado");
                _arquivoLocais = dr.GetString("ArquivoLocais");
                _arquivoServidoresHom = dr.GetString("ArquivoServidoresHom");
                _arquivoServidoresProd = dr.GetString("ArquivoServidoresProd");
                _tipoCertificado = dr.GetString("TipoCertificado");
                _diretorioEsquemas = dr.GetString("DiretorioEsquemas");
                _diretorioTemplates = dr.GetString("DiretorioTemplates");
                _diretorioLog = dr.GetString("DiretorioLog");
                _diretorioXmlImpressao = dr.GetString("DiretorioXmlImpressao");
                _ambiente = dr.GetInt32("Ambiente");
                _repositorio = dr.GetString("Repositorio");
                _validarEsquema = dr.GetInt32("ValidarEsquema");
                _mappingFileName = dr.GetString("MappingFileName");
                _diretorioScripts = dr.GetString("DiretorioScripts");
                _brasaoCidade = dr.GetString("BrasaoCidade");
                _logotipoEmitente = dr.GetString("LogotipoEmitente");
                _tituloImpressao = dr.GetString("TituloImpressao");
                _secretariaResponsavel = dr.GetString("SecretariaResponsavel");
                _subtituloRPS = dr.GetString("SubtituloRPS");
                _subtituloNfse = dr.GetString("SubtituloNfse");
                _diretorioPadrao = dr.GetString("DiretorioPadrao");

            }
            catch (Exception ex)
            {
                // Any error while reading a column, such as a missing or renamed column, is
                // wrapped in DataReaderException.
                throw new DataReaderException(ex);
            }
        }

        private void FetchChildren(SafeDataReader dr)
        {
        }

        protected override void DataPortal_Insert()
        {
            // Inserts always go to the principal connection, unlike updates, which use the
            // connection string stored on the object.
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
                ExecuteInsert(cn);
                // Runs after the main row is written; it is currently empty and exists for
                // dependent records.
                UpdateChildren(cn);
            }
        }

        private void ExecuteInsert(OtmSqlConnection cn)
        {
            using (OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Fiscal_ParametrosGalroNix_Add";

                // Parameters are built from the backing fields, not the public properties, so the
                // stored path columns receive the field values and not the computed paths.
                AddInsertParameters(cm);
                try
                {
                    cm.ExecuteNonQuery();
                    // Set only after ExecuteNonQuery succeeds, so an object whose insert failed
                    // still has no connection string for later updates.
                    _databaseConnection = cn.ConnectionString;
                }
                catch (SqlException ex)
                {
                    // CheckDataBaseRules throws on every branch, so a failed insert never
                    // continues past this point.
                    CheckDataBaseRules(ex);
                }
            }
        }

        private void AddInsertParameters(OtmSqlCommand cm)
        {
            // The key is always sent, including the Guid generated at construction for a new
            // object.
            cm.Parameters.AddWithValue("@Id", _id);

            // Guid.Empty is treated as no unit and stored as NULL; the explicit UniqueIdentifier
            // type is needed because DBNull gives no type to infer.
            if (_unidadeOrganizacionalId != Guid.Empty)
                cm.Parameters.AddWithValue("@UnidadeOrganizacionalId", _unidadeOrganizacionalId);
            else
                cm.Parameters.Add("@UnidadeOrganizacionalId", SqlDbType.UniqueIdentifier).Value = DBNull.Value;

            // Each string follows the same mapping: a non-empty value is sent as is, an empty one
            // as a VarChar NULL; for example a default object sends @LogotipoEmitente as NULL and
            // @BrasaoCidade as "C:\".
            if (_nomeCertificado.Length > 0)
                cm.Parameters.AddWithValue("@NomeCertificado", _nomeCertificado);
            else
                cm.Parameters.Add("@NomeCertificado", SqlDbType.VarChar).Value = DBNull.Value;

            if (_arquivoLocais.Length > 0)
                cm.Parameters.AddWithValue("@ArquivoLocais", _arquivoLocais);
            else
                cm.Parameters.Add("@ArquivoLocais", SqlDbType.VarChar).Value = DBNull.Value;

            if (_arquivoServidoresHom.Length > 0)
                cm.Parameters.AddWithValue("@ArquivoServidoresHom", _arquivoServidoresHom);
            else
                cm.Parameters.Add("@ArquivoServidoresHom", SqlDbType.VarChar).Value = DBNull.Value;

            if (_arquivoServidoresProd.Length > 0)
                cm.Parameters.AddWithValue("@ArquivoServidoresProd", _arquivoServidoresProd);
            else
                cm.Parameters.Add("@ArquivoServidoresProd", SqlDbType.VarChar).Value = DBNull.Value;

            if (_tipoCertificado.Length > 0)
                cm.Parameters.AddWithValue("@TipoCertificado", _tipoCertificado);
            else
                cm.Parameters.Add("@TipoCertificado", SqlDbType.VarChar).Value = DBNull.Value;

            if (_diretorioEsquemas.Length > 0)
                cm.Parameters.AddWithValue("@DiretorioEsquemas", _diretorioEsquemas);
            else
                cm.Parameters.Add("@DiretorioEsquemas", SqlDbType.VarChar).Value = DBNull.Value;

            if (_diretorioTemplates.Length > 0)
                cm.Parameters.AddWithValue("@DiretorioTemplates", _diretorioTemplates);
            else
                cm.Parameters.Add("@DiretorioTemplates", SqlDbType.VarChar).Value = DBNull.Value;

            if (_diretorioLog.Length > 0)
                cm.Parameters.AddWithValue("@DiretorioLog", _diretorioLog);
            else
                cm.Parameters.Add("@DiretorioLog", SqlDbType.VarChar).Value = DBNull.Value;

            if (_diretorioXmlImpressao.Length > 0)
                cm.Parameters.AddWithValue("@DiretorioXmlImpressao", _diretorioXmlImpressao);
            else
                cm.Parameters.Add("@DiretorioXmlImpressao", SqlDbType.VarChar).Value = DBNull.Value;

            // Zero is stored as NULL, so a default object sends @Ambiente as 2 and @ValidarEsquema
            // as NULL.
            if (_ambiente != 0)
                cm.Parameters.AddWithValue("@Ambiente", _ambiente);
            else
                cm.Parameters.Add("@Ambiente", SqlDbType.Int).Value = DBNull.Value;

            if (_repositorio.Length > 0)
                cm.Parameters.AddWithValue("@Repositorio", _repositorio);
            else
                cm.Parameters.Add("@Repositorio", SqlDbType.VarChar).Value = DBNull.Value;

            if (_validarEsquema != 0)
                cm.Parameters.AddWithValue("@ValidarEsquema", _validarEsquema);
            else
                cm.Parameters.Add("@ValidarEsquema", SqlDbType.Int).Value = DBNull.Value;

            if (_mappingFileName.Length > 0)
                cm.Parameters.AddWithValue("@MappingFileName", _mappingFileName);
            else
                cm.Parameters.Add("@MappingFileName", SqlDbType.VarChar).Value = DBNull.Value;

            if (_diretorioScripts.Length > 0)
                cm.Parameters.AddWithValue("@DiretorioScripts", _diretorioScripts);
            else
                cm.Parameters.Add("@DiretorioScripts", SqlDbType.VarChar).Value = DBNull.Value;

            if (_brasaoCidade.Length > 0)
                cm.Parameters.AddWithValue("@BrasaoCidade", _brasaoCidade);
            else
                cm.Parameters.Add("@BrasaoCidade", SqlDbType.VarChar).Value = DBNull.Value;

            if (_logotipoEmitente.Length > 0)
                cm.Parameters.AddWithValue("@LogotipoEmitente", _logotipoEmitente);
            else
                cm.Parameters.Add("@LogotipoEmitente", SqlDbType.VarChar).Value = DBNull.Value;

            if (_tituloImpressao.Length > 0)
                cm.Parameters.AddWithValue("@TituloImpressao", _tituloImpressao);
            else
                cm.Parameters.Add("@TituloImpressao", SqlDbType.VarChar).Value = DBNull.Value;

            if (_secretariaResponsavel.Length > 0)
                cm.Parameters.AddWithValue("@SecretariaResponsavel", _secretariaResponsavel);
            else
                cm.Parameters.Add("@SecretariaResponsavel", SqlDbType.VarChar).Value = DBNull.Value;

            if (_subtituloRPS.Length > 0)
                cm.Parameters.AddWithValue("@SubtituloRPS", _subtituloRPS);
            else
                cm.Parameters.Add("@SubtituloRPS", SqlDbType.VarChar).Value = DBNull.Value;

            if (_subtituloNfse.Length > 0)
                cm.Parameters.AddWithValue("@SubtituloNfse", _subtituloNfse);
            else
                cm.Parameters.Add("@SubtituloNfse", SqlDbType.VarChar).Value = DBNull.Value;

            if (_diretorioPadrao.Length > 0)
                cm.Parameters.AddWithValue("@DiretorioPadrao", _diretorioPadrao);
            else
                cm.Parameters.Add("@DiretorioPadrao", SqlDbType.VarChar).Value = DBNull.Value;

        }

        /// <summary>
        /// Opens the connection captured by an earlier fetch or insert, so the object must have
        /// been loaded or inserted before it can be updated.
        /// </summary>
        protected override void DataPortal_Update()
        {
            using (var cn = new OtmSqlConnection(_databaseConnection))
            {
                try
                {
                    cn.Open();
                }
                catch (Exception ex)
                {
                    throw new DatabaseConnectionException(cn.SqlConnection, ex);
                }

                // The update procedure runs only when something changed through a setter;
                // UpdateChildren still runs either way.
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
                cm.CommandText = "Fiscal_ParametrosGalroNix_Update";

                // Uses the same parameter names and null mapping as AddInsertParameters, so a
                // column added to one builder needs the same change in the other.
                AddUpdateParameters(cm);
                try
                {
                    cm.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    // As on insert, every SqlException ends in a thrown exception from
                    // CheckDataBaseRules.
                    CheckDataBaseRules(ex);
                }
            }
        }

        private void AddUpdateParameters(OtmSqlCommand cm)
        {
            // @Id selects the row to update; it is never changed by a setter.
            cm.Parameters.AddWithValue("@Id", _id);

            if (_unidadeOrganizacionalId != Guid.Empty)
                cm.Parameters.AddWithValue("@UnidadeOrganizacionalId", _unidadeOrganizacionalId);
            else
                cm.Parameters.Add("@UnidadeOrganizacionalId", SqlDbType.UniqueIdentifier).Value = DBNull.Value;

            if (_nomeCertificado.Length > 0)
                cm.Parameters.AddWithValue("@NomeCertificado", _nomeCertificado);
            else
                cm.Parameters.Add("@NomeCertificado", SqlDbType.VarChar).Value = DBNull.Value;

            if (_arquivoLocais.Length > 0)
                cm.Parameters.AddWithValue("@ArquivoLocais", _arquivoLocais);
            else
                cm.Parameters.Add("@ArquivoLocais", SqlDbType.VarChar).Value = DBNull.Value;

            if (_arquivoServidoresHom.Length > 0)
                cm.Parameters.AddWithValue("@ArquivoServidoresHom", _arquivoServidoresHom);
            else
                cm.Parameters.Add("@ArquivoServidoresHom", SqlDbType.VarChar).Value = DBNull.Value;

            if (_arquivoServidoresProd.Length > 0)
                cm.Parameters.AddWithValue("@ArquivoServidoresProd", _arquivoServidoresProd);
            else
                cm.Parameters.Add("@ArquivoServidoresProd", SqlDbType.VarChar).Value = DBNull.Value;

            if (_tipoCertificado.Length > 0)
                cm.Parameters.AddWithValue("@TipoCertificado", _tipoCertificado);
            else
                cm.Parameters.Add("@TipoCertificado", SqlDbType.VarChar).Value = DBNull.Value;

            if (_diretorioEsquemas.Length > 0)
                cm.Parameters.AddWithValue("@DiretorioEsquemas", _diretorioEsquemas);
            else
                cm.Parameters.Add("@DiretorioEsquemas", SqlDbType.VarChar).Value = DBNull.Value;

            if (_diretorioTemplates.Length > 0)
                cm.Parameters.AddWithValue("@DiretorioTemplates", _diretorioTemplates);
            else
                cm.Parameters.Add("@DiretorioTemplates", SqlDbType.VarChar).Value = DBNull.Value;

            if (_diretorioLog.Length > 0)
                cm.Parameters.AddWithValue("@DiretorioLog", _diretorioLog);
            else
                cm.Parameters.Add("@DiretorioLog", SqlDbType.VarChar).Value = DBNull.Value;

            if (_diretorioXmlImpressao.Length > 0)
                cm.Parameters.AddWithValue("@DiretorioXmlImpressao", _diretorioXmlImpressao);
            else
                cm.Parameters.Add("@DiretorioXmlImpressao", SqlDbType.VarChar).Value = DBNull.Value;

            // Same zero-to-NULL rule as the insert, so setting Ambiente to 0 clears the stored
            // value.
            if (_ambiente != 0)
                cm.Parameters.AddWithValue("@Ambiente", _ambiente);
            else
                cm.Parameters.Add("@Ambiente", SqlDbType.Int).Value = DBNull.Value;

            if (_repositorio.Length > 0)
                cm.Parameters.AddWithValue("@Repositorio", _repositorio);
            else
                cm.Parameters.Add("@Repositorio", SqlDbType.VarChar).Value = DBNull.Value;

            if (_validarEsquema != 0)
                cm.Parameters.AddWithValue("@ValidarEsquema", _validarEsquema);
            else
                cm.Parameters.Add("@ValidarEsquema", SqlDbType.Int).Value = DBNull.Value;

            if (_mappingFileName.Length > 0)
                cm.Parameters.AddWithValue("@MappingFileName", _mappingFileName);
            else
                cm.Parameters.Add("@MappingFileName", SqlDbType.VarChar).Value = DBNull.Value;

            if (_diretorioScripts.Length > 0)
                cm.Parameters.AddWithValue("@DiretorioScripts", _diretorioScripts);
            else
                cm.Parameters.Add("@DiretorioScripts", SqlDbType.VarChar).Value = DBNull.Value;

            if (_brasaoCidade.Length > 0)
                cm.Parameters.AddWithValue("@BrasaoCidade", _brasaoCidade);
            else
                cm.Parameters.Add("@BrasaoCidade", SqlDbType.VarChar).Value = DBNull.Value;

            if (_logotipoEmitente.Length > 0)
                cm.Parameters.AddWithValue("@LogotipoEmitente", _logotipoEmitente);
            else
                cm.Parameters.Add("@LogotipoEmitente", SqlDbType.VarChar).Value = DBNull.Value;

            if (_tituloImpressao.Length > 0)
                cm.Parameters.AddWithValue("@TituloImpressao", _tituloImpressao);
            else
                cm.Parameters.Add("@TituloImpressao", SqlDbType.VarChar).Value = DBNull.Value;

            if (_secretariaResponsavel.Length > 0)
                cm.Parameters.AddWithValue("@SecretariaResponsavel", _secretariaResponsavel);
            else
                cm.Parameters.Add("@SecretariaResponsavel", SqlDbType.VarChar).Value = DBNull.Value;

            if (_subtituloRPS.Length > 0)
                cm.Parameters.AddWithValue("@SubtituloRPS", _subtituloRPS);
            else
                cm.Parameters.Add("@SubtituloRPS", SqlDbType.VarChar).Value = DBNull.Value;

            if (_subtituloNfse.Length > 0)
                cm.Parameters.AddWithValue("@SubtituloNfse", _subtituloNfse);
            else
                cm.Parameters.Add("@SubtituloNfse", SqlDbType.VarChar).Value = DBNull.Value;

            // Empty DiretorioPadrao is stored as NULL, although the required rule normally blocks
            // saving with an empty base.
            if (_diretorioPadrao.Length > 0)
                cm.Parameters.AddWithValue("@DiretorioPadrao", _diretorioPadrao);
            else
                cm.Parameters.Add("@DiretorioPadrao", SqlDbType.VarChar).Value = DBNull.Value;

        }

        /// <summary>
        /// Called after both insert and update on the same open connection; it has no body, so no
        /// child records are written.
        /// </summary>
        private void UpdateChildren(OtmSqlConnection cn)
        {
        }

        /// <summary>
        /// Reuses the criteria-based delete with this object's key, so deleting an instance and
        /// deleting by id follow the same path.
        /// </summary>
        protected override void DataPortal_DeleteSelf()
        {
            DataPortal_Delete(new DeleteCriteria(_id));
        }

        private void DataPortal_Delete(DeleteCriteria criteria)
        {
            // Always uses the principal connection, not _databaseConnection.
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
                ExecuteDelete(cn, criteria);
            }
        }

        private void ExecuteDelete(OtmSqlConnection cn, DeleteCriteria criteria)
        {
            using (OtmSqlCommand cm = cn.CreateCommand())
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.CommandText = "Fiscal_ParametrosGalroNix_Delete";

                cm.Parameters.AddWithValue("@Id", criteria.Id);

                try
                {
                    // RowCount receives the value returned by ExecuteNonQuery; a failed call
                    // leaves it at 0 because CheckDataBaseRules throws.
                    criteria.RowCount = cm.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    CheckDataBaseRules(ex);
                }
            }
        }

        #endregion

        /// <summary>
        /// Realiza validações de business rules no banco de dados
        /// Caso ocorra erro, será disparado uma exceção.
        /// </summary>
        public override ParametrosGalroNix Save()
        {
            // CSLA's Save returns the persisted object, which can be a different instance, so
            // callers must keep the returned reference as TrySave does.
            return base.Save();
        }

        private void CheckDataBaseRules(SqlException ex)
        {
            // The constraint is recognised by its name in the message text, so renaming that
            // constraint in the database turns this into the generic branch.
            if (ex.Message.Contains("FK_Nfse_NfseConfig_Principal_UnidadesOrganizacionais"))
            {
                throw new DatabaseValidationException(Mensagens.MensagemRestricao.FK_Principal_UnidadesOrganizacionais_Nfse_NfseConfig);
            }
            else if (ex.Number == 50000)
            {
                throw new DatabaseValidationException(ex.Message);
            }
            else
            {
                // Any other SqlException is rethrown, so each branch ends in an exception and the
                // method never returns normally.
                throw ex;
            }
        }

        #region Métodos Estáticos

        #region TryGet

        /// <summary>
        /// Tenta consultar um objeto, sem causar exceptions.
        /// </summary>
        /// <param name="id">identificador do objeto.</param>
        /// <param name="businessObject">Objeto de referência.</param>
        /// <returns>Mensagem informando o sucesso ou fracasso da consulta.</returns>
        public static Mensagem TryGet(Guid id, out ParametrosGalroNix businessObject)
        {
            // businessObject stays null unless Get succeeds, so a caller can test either the
            // message or the out value.
            Mensagem mensagem = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = Get(id);
            }
            catch (Exception ex)
            {
                // The handler fills the Mensagem with the failure details in place of the
                // exception, which is never rethrown.
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }

        /// <summary>
        /// Tenta consultar um objeto, sem causar exceptions.
        /// </summary>
        /// <param name="unOrganizacionalId">Id da unidade organizacional.</param>
        /// <param name="businessObject">Objeto de referência.</param>
        /// <returns>Mensagem informando o sucesso ou fracasso da consulta.</returns>
        public static Mensagem TryGetPorUnOrganizacional(Guid unOrganizacionalId, out ParametrosGalroNix businessObject)
        {
            Mensagem mensagem = new Mensagem();
            businessObject = null;

            ParametrosGalroNixViewListInfo listInfo;
            // Finds the id through the view list; the full object is then loaded by id.
            mensagem = ParametrosGalroNixViewListInfo.TryGetByUnidadeOrganizacionalId(unOrganizacionalId, out listInfo);

            // A failed lookup or an empty list returns the lookup's own Mensagem with
            // businessObject still null, so callers should test businessObject as well as the
            // message.
            if (!mensagem.Sucesso || listInfo.Count == 0)
                return mensagem;

            try
            {
                // When several rows match the unit, only the first one in the list is loaded.
                businessObject = Get(listInfo[0].Id);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }

            return mensagem;
        }

        #endregion

        #region TryNew

        /// <summary>
        /// Tenta criar uma nova instância do objeto, sem causar exceptions.
        /// </summary>
        /// <param name="businessObject">Armazena a instância a ser criada.</param>
        /// <returns>Mensagem informando o sucesso ou fracasso da consulta.</returns>
        public static Mensagem TryNew(out ParametrosGalroNix businessObject)
        {
            businessObject = null;
            Mensagem mensagem = new Mensagem();
            try
            {
                // New runs DataPortal_Create, so the returned object already has its rules
                // evaluated.
                businessObject = New();
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchNewBlock(ex, ref mensagem);
            }
            return mensagem;
        }


        #endregion

        #region TryDelete

        /// <summary>
        /// Tenta deletar um objeto, sem causar exceptions.
        /// </summary>
        /// <param name="id">Id do objeto a ser deletado.</param>
        /// <returns>Mensagem informando o sucesso ou fracasso da consulta.</returns>
        public static Mensagem TryDelete(Guid id)
        {
            Mensagem mensagem = new Mensagem();
            try
            {
                // The affected row count from Delete is discarded, so deleting an id that does not
                // exist is not reported as a failure here.
                Delete(id);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchDeleteBlock(ex, ref mensagem);
                // The message filled by CatchDeleteBlock is replaced by the formatted
                // FalhaAoExcluir text built from its Exception, so that Exception must be set by
                // the handler.
                mensagem = new Mensagem(string.Format(Mensagens.MensagemErro.FalhaAoExcluir, mensagem.Exception.Message));
            }
            return mensagem;
        }

        #endregion

        #region TrySave

        /// <summary>
        /// Tenta salvar um objeto, sem causar exceptions.
        /// </summary>
        /// <param name="businessObject">Objeto a ser salvo.</param>
        /// <returns>Mensagem informando o sucesso ou fracasso da consulta.</returns>
        public static Mensagem TrySave(ref ParametrosGalroNix businessObject)
        {
            Mensagem mensagem = new Mensagem();
            try
            {
                // The null check throws and catches at once so the message can include the stack
                // trace; it returns before any save is attempted.
                if (businessObject == null)
                    throw new ArgumentNullException("businessObject");
            }
            catch (Exception ex)
            {
                mensagem = new Mensagem(string.Format(MensagemDefeitoSF.ArgumentoNulo, ex.StackTrace));
                return mensagem;
            }
            try
            {
                // An invalid object is not sent to the database; the message lists the broken
                // rules as text, for example after a required print title was cleared.
                if (!businessObject.IsValid)
                {
                    mensagem = new Mensagem(string.Format(MensagemErroSF.ObjetoNaoValido, businessObject.BrokenRulesCollection.ToString()));
                    return mensagem;
                }
                // ApplyEdit commits any pending edit level before saving, and the saved object is
                // written back through ref so the caller holds the current instance.
                businessObject.ApplyEdit();
                businessObject = businessObject.Save();
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchSaveBlock(ex, ref mensagem);
                // Exceptions from Save, including the DatabaseValidationException raised by
                // CheckDataBaseRules, end up in the FalhaAoSalvar text built from the handler's
                // Exception.
                mensagem = new Mensagem(string.Format(Mensagens.MensagemErro.FalhaAoSalvar, mensagem.Exception.Message));
            }

            return mensagem;
        }

        #endregion

        #endregion


    }
}
