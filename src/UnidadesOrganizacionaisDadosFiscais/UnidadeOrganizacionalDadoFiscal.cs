/*
 * Holds the fiscal and NFS-e settings of one organizational unit as a CSLA editable object keyed
 * by Principal_UnidadeOrganizacionalId, and reads, inserts, updates and deletes its row through
 * four stored procedures. Static factories go through the data portal to the DataPortal_ methods,
 * each of which opens an OtmSqlConnection and runs one procedure; insert, update and delete turn
 * SqlException number 50000 into DatabaseValidationException. The internal child factories instead
 * load from a reader the caller already holds. Validation makes CNAE, series, rates, NFS-e
 * standard and municipality code required only while EmiteNfse is true. The connection string
 * captured on fetch or insert is reused by later updates, and the Try methods return Mensagem
 * results instead of throwing.
 */
using System;
using System.ComponentModel;
using Csla;
using Csla.Data;
using Csla.Validation;
using System.Data.SqlClient;
using System.Data;
using CoreLibrary;
using TalberiaCsla;
using TalberiaCoreSF;
using Mensagens;
using PrincipalLibrary.UnidadesOrganizacionais.PadraoNfse;
using PadraoMunicipio = PrincipalLibrary.UnidadesOrganizacionais.PadraoNfse.PadraoNfseMunicipio.PadraoMunicipio;

namespace FiscalLibrary.UnidadesOrganizacionaisDadosFiscais
{
	[Serializable]
	public partial class UnidadeOrganizacionalDadoFiscal : PrincipalLibrary.Historicos.HistoricoBusinessBase<UnidadeOrganizacionalDadoFiscal>
	{
		#region Atributos

		/// <summary>
		/// Connection string captured by ExecuteFetch, by the reader-based Get and by a successful
		/// ExecuteInsert; DataPortal_Update opens this string rather than
		/// CoreDatabase.PrincipalConnections, so an update reuses the connection the object was
		/// loaded or inserted through.
		/// </summary>
		string _databaseConnection;
        Guid _principal_UnidadeOrganizacionalId = Guid.Empty;
        string _unidadeOrganizacionalCpfCnpj = string.Empty;
        string _unidadeOrganizacionalNomeFantasia = string.Empty;
        string _unidadeOrganizacionalNomeRazaoSocial = string.Empty;
        int _municipioCodigoIBGE;
        /// <summary>
        /// The four tax rates start nonzero, so a new object passes the Aliquota...ObrigatoriaRule
        /// checks even after EmiteNfse is switched on; FetchObject overwrites them with the stored
        /// values.
        /// </summary>
        decimal _aliquotaPIS = 0.0065M;
        decimal _aliquotaCOFINS = 0.03M;
        decimal _aliquotaCS = 0.01M;
        decimal _aliquotaIR = 0.015M;
        byte _codigoRegimeEspecialTributacao;
        bool _optanteSimplesNacional;
        bool _incentivadorCultural;
        int _codigoNaturezaOperacaoPrincipal;
        string _serieRPS = string.Empty;
        Guid _cnaeId = Guid.Empty;
        string _cnaeCodigo = string.Empty;
        string _cnaeDescricao = string.Empty;
        Guid _cnaeServicoId = Guid.Empty;
        string _cnaeServicoCodigo = string.Empty;
        string _cnaeServicoDescricao = string.Empty;
        string _padraoNfse = string.Empty;
        bool _emiteNfse;
        bool _nfseConfigurada;
        bool _tomadorOutroMunicipioRetemISS;
        bool _tomadorDoMunicipioRetemISS;
        bool _pessoaFisicaRetemISS;
        int _prazoFaturamentoPadrao;
        bool _issNaoTributavel;
        Guid _nfse_SerieId = Guid.Empty;
        bool _retemIRAcumulativo;
        string _usuarioWebserviceMunicipio = string.Empty;
        string _senhaWebserviceMunicipio = string.Empty;
        bool _controlarSequencialRPS;
        /// <summary>
        /// Filled only by FetchChildren from the IBGE code; objects built by New, NewChild or
        /// GetChild leave it unset.
        /// </summary>
        PadraoMunicipio _padraoMunicipio;
        #endregion

		#region Propriedades

		/// <summary>
		/// Marks the id as the key field for data-binding designers; it is also the value
		/// GetIdValue returns and the only parameter of the Get and Delete procedures.
		/// </summary>
		[DataObjectField(true, false)]
		public System.Guid Principal_UnidadeOrganizacionalId
		{
			get { return _principal_UnidadeOrganizacionalId; }
			// Like the other value setters, it calls PropertyHasChanged only when the value
			// actually differs, so assigning the current value leaves the dirty state and broken
			// rules as they were.
			set
			{
				if (!_principal_UnidadeOrganizacionalId.Equals(value))
				{
					_principal_UnidadeOrganizacionalId = value;
					PropertyHasChanged("Principal_UnidadeOrganizacionalId");
				}
			}
		}

		public string UnidadeOrganizacionalCpfCnpj { get { return _unidadeOrganizacionalCpfCnpj; } }

		[NotNotifyPropertyChange]
		public string UnidadeOrganizacionalNomeFantasia { get { return _unidadeOrganizacionalNomeFantasia; } }

		public string UnidadeOrganizacionalNomeRazaoSocial { get { return _unidadeOrganizacionalNomeRazaoSocial; } }

		/// <summary>
		/// Changing the code here does not refresh PadraoMunicipio; that value is derived from this
		/// code only during a fetch, in FetchChildren.
		/// </summary>
		public int MunicipioCodigoIBGE
		{
			get { return _municipioCodigoIBGE; }
			set
			{
				if (!_municipioCodigoIBGE.Equals(value))
				{
					_municipioCodigoIBGE = value;
					PropertyHasChanged("MunicipioCodigoIBGE");
				}
			}
		}

		public decimal AliquotaPIS
		{
			get { return _aliquotaPIS; }
			set
			{
				if (!_aliquotaPIS.Equals(value))
				{
					_aliquotaPIS = value;
					PropertyHasChanged("AliquotaPIS");
				}
			}
		}

		public decimal AliquotaCOFINS
		{
			get { return _aliquotaCOFINS; }
			set
			{
				if (!_aliquotaCOFINS.Equals(value))
				{
					_aliquotaCOFINS = value;
					PropertyHasChanged("AliquotaCOFINS");
				}
			}
		}

		public decimal AliquotaCS
		{
			get { return _aliquotaCS; }
			set
			{
				if (!_aliquotaCS.Equals(value))
				{
					_aliquotaCS = value;
					PropertyHasChanged("AliquotaCS");
				}
			}
		}

		public decimal AliquotaIR
		{
			get { return _aliquotaIR; }
			set
			{
				if (!_aliquotaIR.Equals(value))
				{
					_aliquotaIR = value;
					PropertyHasChanged("AliquotaIR");
				}
			}
		}

		public byte CodigoRegimeEspecialTributacao
		{
			get { return _codigoRegimeEspecialTributacao; }
			set
			{
				if (!_codigoRegimeEspecialTributacao.Equals(value))
				{
					_codigoRegimeEspecialTributacao = value;
					PropertyHasChanged("CodigoRegimeEspecialTributacao");
				}
			}
		}

		public bool OptanteSimplesNacional
		{
			get { return _optanteSimplesNacional; }
			set
			{
				if (!_optanteSimplesNacional.Equals(value))
				{
					_optanteSimplesNacional = value;
					PropertyHasChanged("OptanteSimplesNacional");
				}
			}
		}

		public bool IncentivadorCultural
		{
			get { return _incentivadorCultural; }
			set
			{
				if (!_incentivadorCultural.Equals(value))
				{
					_incentivadorCultural = value;
					PropertyHasChanged("IncentivadorCultural");
				}
			}
		}

		public int CodigoNaturezaOperacaoPrincipal
		{
			get { return _codigoNaturezaOperacaoPrincipal; }
			set
			{
				if (!_codigoNaturezaOperacaoPrincipal.Equals(value))
				{
					_codigoNaturezaOperacaoPrincipal = value;
					PropertyHasChanged("CodigoNaturezaOperacaoPrincipal");
				}
			}
		}

		public string SerieRPS
		{
			get { return _serieRPS; }
			set
			{
				// Null becomes empty and whitespace is trimmed before comparing, so setting "A1 "
				// while the field holds "A1" counts as no change; the 5-character limit from
				// AddCommonRules therefore applies to the trimmed text.
				if (value == null) value = string.Empty;
				value = value.Trim();
				if (!_serieRPS.Equals(value))
				{
					_serieRPS = value;
					PropertyHasChanged("SerieRPS");
				}
			}
		}

		[NotNotifyPropertyChange]
		public System.Guid CnaeId
		{
			get { return _cnaeId; }
			set
			{
				if (!_cnaeId.Equals(value))
				{
					_cnaeId = value;
					PropertyHasChanged("CnaeId");
				}
			}
		}

		[NotNotifyPropertyChange]
		public string CnaeCodigo { get { return _cnaeCodigo; } }

		[System.ComponentModel.DisplayName("CNAE")]
		public string CnaeDescricao { get { return _cnaeDescricao; } }

		[NotNotifyPropertyChange]
		public System.Guid CnaeServicoId
		{
			get { return _cnaeServicoId; }
			set
			{
				if (!_cnaeServicoId.Equals(value))
				{
					_cnaeServicoId = value;
					PropertyHasChanged("CnaeServicoId");
				}
			}
		}

		[NotNotifyPropertyChange]
		public string CnaeServicoCodigo { get { return _cnaeServicoCodigo; } }

		[System.ComponentModel.DisplayName("CNAE Serviço")]
		public string CnaeServicoDescricao { get { return _cnaeServicoDescricao; } }

		public string PadraoNfse
		{
			get { return _padraoNfse; }
			set
			{
				// Trimming matters because EmpresaPodeEmitirRPS and EmpresaUtilizaPadraoGalroNix
				// compare exact text; for example " Outro" assigned here is stored as "Outro" and
				// matches.
				if (value == null) value = string.Empty;
				value = value.Trim();
				if (!_padraoNfse.Equals(value))
				{
					_padraoNfse = value;
					PropertyHasChanged("PadraoNfse");
				}
			}
		}

		public bool EmiteNfse
		{
			get { return _emiteNfse; }
			set
			{
				if (!_emiteNfse.Equals(value))
				{
					_emiteNfse = value;
					PropertyHasChanged("EmiteNfse");
				}
			}
		}

		public bool NfseConfigurada
		{
			get { return _nfseConfigurada; }
			set
			{
				if (!_nfseConfigurada.Equals(value))
				{
					_nfseConfigurada = value;
					PropertyHasChanged("NfseConfigurada");
				}
			}
		}

		public bool TomadorOutroMunicipioRetemISS
		{
			get { return _tomadorOutroMunicipioRetemISS; }
			set
			{
				if (!_tomadorOutroMunicipioRetemISS.Equals(value))
				{
					_tomadorOutroMunicipioRetemISS = value;
					PropertyHasChanged("TomadorOutroMunicipioRetemISS");
				}
			}
		}

		public bool TomadorDoMunicipioRetemISS
		{
			get { return _tomadorDoMunicipioRetemISS; }
			set
			{
				if (!_tomadorDoMunicipioRetemISS.Equals(value))
				{
					_tomadorDoMunicipioRetemISS = value;
					PropertyHasChanged("TomadorDoMunicipioRetemISS");
				}
			}
		}

		public bool PessoaFisicaRetemISS
		{
			get { return _pessoaFisicaRetemISS; }
			set
			{
				if (!_pessoaFisicaRetemISS.Equals(value))
				{
					_pessoaFisicaRetemISS = value;
					PropertyHasChanged("PessoaFisicaRetemISS");
				}
			}
		}

		public int PrazoFaturamentoPadrao
		{
			get { return _prazoFaturamentoPadrao; }
			set
			{
				if (!_prazoFaturamentoPadrao.Equals(value))
				{
					_prazoFaturamentoPadrao = value;
					PropertyHasChanged("PrazoFaturamentoPadrao");
				}
			}
		}

		public bool IssNaoTributavel
		{
			get { return _issNaoTributavel; }
			set
			{
				if (!_issNaoTributavel.Equals(value))
				{
					_issNaoTributavel = value;
					PropertyHasChanged("IssNaoTributavel");
				}
			}
		}

		public System.Guid Nfse_SerieId
		{
			get { return _nfse_SerieId; }
			set
			{
				if (!_nfse_SerieId.Equals(value))
				{
					_nfse_SerieId = value;
					PropertyHasChanged("Nfse_SerieId");
				}
			}
		}

		[System.ComponentModel.DisplayName("Retém IRRF acumulativo no dia")]
		public bool RetemIRAcumulativo
		{
			get { return _retemIRAcumulativo; }
			set
			{
				if (!_retemIRAcumulativo.Equals(value))
				{
					_retemIRAcumulativo = value;
					PropertyHasChanged("RetemIRAcumulativo");
				}
			}
		}

		public string UsuarioWebserviceMunicipio
		{
			get { return _usuarioWebserviceMunicipio; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if (!_usuarioWebserviceMunicipio.Equals(value))
				{
					_usuarioWebserviceMunicipio = value;
					PropertyHasChanged("UsuarioWebserviceMunicipio");
				}
			}
		}

		public string SenhaWebserviceMunicipio
		{
			get { return _senhaWebserviceMunicipio; }
			set
			{
				// Trimmed like the other strings, so leading or trailing spaces typed into the
				// web-service password are dropped on assignment.
				if (value == null) value = string.Empty;
				value = value.Trim();
				if (!_senhaWebserviceMunicipio.Equals(value))
				{
					_senhaWebserviceMunicipio = value;
					PropertyHasChanged("SenhaWebserviceMunicipio");
				}
			}
		}

		public bool ControlarSequencialRPS
		{
			get { return _controlarSequencialRPS; }
			set
			{
				if (!_controlarSequencialRPS.Equals(value))
				{
					_controlarSequencialRPS = value;
					PropertyHasChanged("ControlarSequencialRPS");
				}
			}
		}

		/// <summary>
		/// Read-only; returns whatever FetchChildren last resolved for the loaded IBGE code.
		/// </summary>
		public PadraoMunicipio PadraoMunicipio { get { return _padraoMunicipio; } }
		#endregion
		#region Validação

		/// <summary>
		/// Each required-field rule below fails only while _emiteNfse is true; with EmiteNfse false
		/// every one returns true whatever the value. Example: EmiteNfse true and CnaeId equal to
		/// Guid.Empty gives the broken rule "CNAE é obrigatório" on CnaeId.
		/// </summary>
		private bool CnaeObrigatorioRule(object target, RuleArgs e)
		{
			if (_emiteNfse && _cnaeId.Equals(Guid.Empty))
			{
				e.Description = "CNAE é obrigatório";
				return false;
			}

			return true;
		}

		private bool ServicoCnaeObrigatorioRule(object target, RuleArgs e)
		{
			if (_emiteNfse && _cnaeServicoId.Equals(Guid.Empty))
			{
				e.Description = "Serviços do CNAE é obrigatório";
				return false;
			}

			return true;
		}

		private bool CodigoNaturezaOperacaoPrincipalObrigatorioRule(object target, RuleArgs e)
		{
			if (_emiteNfse && _codigoNaturezaOperacaoPrincipal.Equals(0))
			{
				e.Description = "Natureza da Operação é obrigatória";
				return false;
			}

			return true;
		}

		private bool SerieRPSObrigatoriaRule(object target, RuleArgs e)
		{
			// IsNullOrEmpty is enough here because the SerieRPS setter already turns null and
			// blank input into an empty string.
			if (_emiteNfse && string.IsNullOrEmpty(_serieRPS))
			{
				e.Description = "Série RPS é obrigatória";
				return false;
			}

			return true;
		}

		private bool SerieIdObrigatoriaRule(object target, RuleArgs e)
		{
			if (_emiteNfse && _nfse_SerieId.Equals(Guid.Empty))
			{
				e.Description = "Cód. Série RPS é obrigatória";
				return false;
			}

			return true;
		}

		/// <summary>
		/// A zero rate counts as missing, while the MinValue rules in AddCommonRules reject
		/// negatives, so with EmiteNfse on each rate must be strictly positive; 0 fails here, -0.01
		/// fails there.
		/// </summary>
		private bool AliquotaIRObrigatoriaRule(object target, RuleArgs e)
		{
			if (_emiteNfse && _aliquotaIR.Equals(0))
			{
				e.Description = "Alíquota IR é obrigatória";
				return false;
			}

			return true;
		}

		private bool AliquotaPISObrigatoriaRule(object target, RuleArgs e)
		{
			if (_emiteNfse && _aliquotaPIS.Equals(0))
			{
				e.Description = "Alíquota PIS é obrigatória";
				return false;
			}

			return true;
		}

		private bool AliquotaCOFINSObrigatoriaRule(object target, RuleArgs e)
		{
			if (_emiteNfse && _aliquotaCOFINS.Equals(0))
			{
				e.Description = "Alíquota COFINS é obrigatória";
				return false;
			}

			return true;
		}

		private bool AliquotaCSObrigatoriaRule(object target, RuleArgs e)
		{
			if (_emiteNfse && _aliquotaCS.Equals(0))
			{
				e.Description = "Alíquota CS é obrigatória";
				return false;
			}

			return true;
		}

		private bool PadraoNfseObrigatorioRule(object target, RuleArgs e)
		{
			if (_emiteNfse && string.IsNullOrEmpty(_padraoNfse))
			{
				e.Description = "Padrão Nfse é obrigatório";
				return false;
			}

			return true;
		}

		private bool MunicipioCodigoIBGEObrigatorioRule(object target, RuleArgs e)
		{
			// Reads through the property, which returns the same field the other rules read
			// directly.
			if (_emiteNfse && MunicipioCodigoIBGE.Equals(0))
			{
				e.Description = "Município IBGE é obrigatório";
				return false;
			}

			return true;
		}

		private void AddCustomRules()
		{
		}

		/// <summary>
		/// Per-type rules: non-negative rates, length limits on SerieRPS and PadraoNfse, and
		/// dependencies that recheck the EmiteNfse-conditioned fields.
		/// </summary>
		private void AddCommonRules()
		{
			ValidationRules.AddRule(CommonRules.MinValue<decimal>, new CommonRules.MinValueRuleArgs<decimal>("AliquotaPIS", 0, "O valor da alíquota do PIS não pode ser negativo"));
			ValidationRules.AddRule(CommonRules.MinValue<decimal>, new CommonRules.MinValueRuleArgs<decimal>("AliquotaCOFINS", 0, "O valor da alíquota do COFINS não pode ser negativo"));
			ValidationRules.AddRule(CommonRules.MinValue<decimal>, new CommonRules.MinValueRuleArgs<decimal>("AliquotaCS", 0, "O valor da alíquota do CSLL não pode ser negativo"));
			ValidationRules.AddRule(CommonRules.MinValue<decimal>, new CommonRules.MinValueRuleArgs<decimal>("AliquotaIR", 0, "O valor da alíquota do IR não pode ser negativo"));

			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("SerieRPS", 5));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs("PadraoNfse", 20));

			// When EmiteNfse changes, the rules of each listed property are rechecked as well;
			// without these, switching EmiteNfse on would not flag an already empty CnaeId until
			// CnaeId itself changed.
			ValidationRules.AddDependantProperty("EmiteNfse", "CnaeId");
			ValidationRules.AddDependantProperty("EmiteNfse", "CnaeServicoId");
			ValidationRules.AddDependantProperty("EmiteNfse", "CodigoNaturezaOperacaoPrincipal");
			ValidationRules.AddDependantProperty("EmiteNfse", "SerieRPS");
			ValidationRules.AddDependantProperty("EmiteNfse", "Nfse_SerieId");
			ValidationRules.AddDependantProperty("EmiteNfse", "AliquotaIR");
			ValidationRules.AddDependantProperty("EmiteNfse", "AliquotaCOFINS");
			ValidationRules.AddDependantProperty("EmiteNfse", "AliquotaCS");
			ValidationRules.AddDependantProperty("EmiteNfse", "AliquotaPIS");
			ValidationRules.AddDependantProperty("EmiteNfse", "PadraoNfse");
			ValidationRules.AddDependantProperty("EmiteNfse", "MunicipioCodigoIBGE");
		}


		protected override void AddBusinessRules()
		{
			AddCommonRules();
			AddCustomRules();
		}

		/// <summary>
		/// The required-field rules are registered per object because they are instance methods
		/// reading this object's private fields; each rule is attached to the property whose
		/// broken-rule entry it produces.
		/// </summary>
		protected override void AddInstanceBusinessRules()
		{
			ValidationRules.AddInstanceRule(CnaeObrigatorioRule, "CnaeId");
			ValidationRules.AddInstanceRule(ServicoCnaeObrigatorioRule, "CnaeServicoId");
			ValidationRules.AddInstanceRule(CodigoNaturezaOperacaoPrincipalObrigatorioRule, "CodigoNaturezaOperacaoPrincipal");
			ValidationRules.AddInstanceRule(SerieRPSObrigatoriaRule, "SerieRPS");
			ValidationRules.AddInstanceRule(SerieIdObrigatoriaRule, "Nfse_SerieId");
			ValidationRules.AddInstanceRule(AliquotaIRObrigatoriaRule, "AliquotaIR");
			ValidationRules.AddInstanceRule(AliquotaPISObrigatoriaRule, "AliquotaPIS");
			ValidationRules.AddInstanceRule(AliquotaCOFINSObrigatoriaRule, "AliquotaCOFINS");
			ValidationRules.AddInstanceRule(AliquotaCSObrigatoriaRule, "AliquotaCS");
			ValidationRules.AddInstanceRule(PadraoNfseObrigatorioRule, "PadraoNfse");
			ValidationRules.AddInstanceRule(MunicipioCodigoIBGEObrigatorioRule, "MunicipioCodigoIBGE");
		}
		#endregion        
		#region Construtores
		/// <summary>
		/// Protected so callers go through New, Get or the internal child factories.
		/// </summary>
		protected UnidadeOrganizacionalDadoFiscal() { /* require use of factory method */ }


		/// <summary>
		/// Goes through the data portal to DataPortal_Create, which only runs validation, so the
		/// result carries the field defaults.
		/// </summary>
		public static UnidadeOrganizacionalDadoFiscal New()
		{
            return DataPortal.Create<UnidadeOrganizacionalDadoFiscal>();
		}

		public static UnidadeOrganizacionalDadoFiscal Get(Guid principal_UnidadeOrganizacionalId)
        {
            // Runs DataPortal_Fetch with the id; when no row comes back the object keeps its
            // defaults rather than failing, which TryGet reports through HasData when asked.
            return DataPortal.Fetch<UnidadeOrganizacionalDadoFiscal>(new Criteria(principal_UnidadeOrganizacionalId));
		}

		public static int Delete(Guid principal_UnidadeOrganizacionalId)
		{
			// Returns the RowCount that ExecuteDelete stores on this same criteria object from
			// ExecuteNonQuery.
			var result = new DeleteCriteria(principal_UnidadeOrganizacionalId);
			DataPortal.Delete(result);
			return result.RowCount;
		}

		internal static UnidadeOrganizacionalDadoFiscal NewChild()
        {
			// Built directly without the data portal or database; checking rules makes the
			// broken-rule list match the defaults.
			var returnValue = new UnidadeOrganizacionalDadoFiscal();
			returnValue.ValidationRules.CheckRules();
            return returnValue;
		}

		/// <summary>
		/// For a caller that already holds a reader positioned on a row: records the connection
		/// string for later updates and loads through Fetch, which marks the object old.
		/// </summary>
		internal static UnidadeOrganizacionalDadoFiscal Get(string databaseConnection, SafeDataReader dr)
        {
			var returnValue = new UnidadeOrganizacionalDadoFiscal();
			returnValue._databaseConnection = databaseConnection;
			returnValue.Fetch(dr);
            return returnValue;
		}
		#endregion
		#region Data Access Portal

		private void Fetch(SafeDataReader dr)
		{
			// Order matters: FetchChildren needs the IBGE code FetchObject has just loaded, and
			// MarkOld afterwards makes a later Save run DataPortal_Update instead of
			// DataPortal_Insert.
			FetchObject(dr);
			FetchChildren(dr);
			MarkOld();
		}

		#region Cria Novo

		/// <summary>
		/// RunLocal keeps creation on the calling side, since it touches no database and only runs
		/// the rules.
		/// </summary>
		[RunLocal]
        protected override void DataPortal_Create()
		{
			ValidationRules.CheckRules();
		}
		#endregion
		#region Carrega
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
					// A failure to open is rethrown as DatabaseConnectionException carrying the
					// SqlConnection and the original exception; insert, update and delete repeat
					// this pattern.
					throw new Csla.DatabaseConnectionException(cn.SqlConnection, ex);
				}

				ExecuteFetch(cn, criteria);
			}
		}

		private void ExecuteFetch(OtmSqlConnection cn, Criteria criteria)
		{
			using (OtmSqlCommand cm = cn.CreateCommand())
			{
				cm.CommandType = CommandType.StoredProcedure;
				cm.CommandText = "Financeiro_UnidadesOrganizacionaisDadosFiscais_Get";
				cm.Parameters.AddWithValue("@Principal_UnidadeOrganizacionalId", criteria.Principal_UnidadeOrganizacionalId);

				using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
				{
					// Stored before the row check, so an object whose row is missing can still be
					// saved later over the same connection.
					_databaseConnection = cn.ConnectionString;
					// When ReadData reports no row, the object keeps its defaults, rules are
					// rechecked against them, and FetchChildren is skipped, leaving
					// PadraoMunicipio unset.
					if (!ReadData(dr)) { ValidationRules.CheckRules(); return; }
					FetchObject(dr);
					FetchChildren(dr);
				}
			}
		}

		private void FetchObject(SafeDataReader dr)
		{
			// Copies each column straight into its field, bypassing the setters, so no
			// PropertyHasChanged fires and no trimming applies; any read or cast error is wrapped
			// in DataReaderException.
			try
			{
				_principal_UnidadeOrganizacionalId = dr.GetGuid("Principal_UnidadeOrganizacionalId");
				_municipioCodigoIBGE = dr.GetInt32("MunicipioCodigoIBGE");
				// Rates come back as double and are converted; Convert.ToDecimal on a double keeps
				// at most 15 significant digits, so a stored 0.03 comes back as 0.03M rather than
				// a long binary fraction.
				_aliquotaPIS = Convert.ToDecimal(dr.GetDouble("AliquotaPIS"));
				_aliquotaCOFINS = Convert.ToDecimal(dr.GetDouble("AliquotaCOFINS"));
				_aliquotaCS = Convert.ToDecimal(dr.GetDouble("AliquotaCS"));
				_aliquotaIR = Convert.ToDecimal(dr.GetDouble("AliquotaIR"));
				_codigoRegimeEspecialTributacao = dr.GetByte("CodigoRegimeEspecialTributacao");
				_optanteSimplesNacional = dr.GetBoolean("OptanteSimplesNacional");
				_incentivadorCultural = dr.GetBoolean("IncentivadorCultural");
				_codigoNaturezaOperacaoPrincipal = dr.GetInt32("CodigoNaturezaOperacaoPrincipal");
				_serieRPS = dr.GetString("SerieRPS");
				_cnaeId = dr.GetGuid("CnaeId");
				_cnaeServicoId = dr.GetGuid("CnaeServicoId");
				_padraoNfse = dr.GetString("PadraoNfse");
				_emiteNfse = dr.GetBoolean("EmiteNfse");
				_nfseConfigurada = dr.GetBoolean("NfseConfigurada");
				_tomadorOutroMunicipioRetemISS = dr.GetBoolean("TomadorOutroMunicipioRetemISS");
				_tomadorDoMunicipioRetemISS = dr.GetBoolean("TomadorDoMunicipioRetemISS");
				_pessoaFisicaRetemISS = dr.GetBoolean("PessoaFisicaRetemISS");
				_prazoFaturamentoPadrao = dr.GetInt32("PrazoFaturamentoPadrao");
				_issNaoTributavel = dr.GetBoolean("IssNaoTributavel");
				_nfse_SerieId = dr.GetGuid("Nfse_SerieId");
				_retemIRAcumulativo = dr.GetBoolean("RetemIRAcumulativo");
				_usuarioWebserviceMunicipio = dr.GetString("UsuarioWebserviceMunicipio");
				_senhaWebserviceMunicipio = dr.GetString("SenhaWebserviceMunicipio");
				_controlarSequencialRPS = dr.GetBoolean("ControlarSequencialRPS");
			}
			catch (Exception ex)
			{
				throw new Csla.DataReaderException(ex);
			}

			// Rechecks all rules once the fields are loaded, since the direct field assignments
			// above triggered none.
			ValidationRules.CheckRules();
		}

		private void FetchChildren(SafeDataReader dr)
		{
			// Resolves the municipality's NFS-e standard from the IBGE code set by FetchObject.
			var criteria = new PadraoNfseMunicipio(_municipioCodigoIBGE);
			_padraoMunicipio = criteria.ObterPadraoMunicipio();
		}
		#endregion
		#region Insere


		protected override void DataPortal_Insert()
		{
			// Inserts always use the principal connection; UpdateChildren has no body, so only the
			// main row is written.
			using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
			{
				try
				{
					cn.Open();
				}
				catch (Exception ex)
				{
					throw new Csla.DatabaseConnectionException(cn.SqlConnection, ex);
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
				cm.CommandText = "Financeiro_UnidadesOrganizacionaisDadosFiscais_Add";
				AddInsertParameters(cm);

				try
				{
					cm.ExecuteNonQuery();

					// Set only after the procedure succeeds, so a failed insert leaves the stored
					// connection string as it was.
					_databaseConnection = cn.ConnectionString;
				}
				catch (SqlException ex)
				{
					// Every SqlException leaves this method as an exception; CheckDataBaseRules
					// only decides which type.
					CheckDataBaseRules(ex);
				}
			}
		}

		private void AddInsertParameters(OtmSqlCommand cm)
		{
			// Parameter names and order mirror AddUpdateParameters; the three optional Guids go as
			// typed UniqueIdentifier NULL when empty, while the unit id is always sent as is.
			cm.Parameters.AddWithValue("@Principal_UnidadeOrganizacionalId", _principal_UnidadeOrganizacionalId);
			cm.Parameters.AddWithValue("@MunicipioCodigoIBGE", _municipioCodigoIBGE);
			cm.Parameters.AddWithValue("@AliquotaPIS", _aliquotaPIS);
			cm.Parameters.AddWithValue("@AliquotaCOFINS", _aliquotaCOFINS);
			cm.Parameters.AddWithValue("@AliquotaCS", _aliquotaCS);
			cm.Parameters.AddWithValue("@AliquotaIR", _aliquotaIR);
			cm.Parameters.AddWithValue("@CodigoRegimeEspecialTributacao", _codigoRegimeEspecialTributacao);
			cm.Parameters.AddWithValue("@OptanteSimplesNacional", _optanteSimplesNacional);
			cm.Parameters.AddWithValue("@IncentivadorCultural", _incentivadorCultural);
			cm.Parameters.AddWithValue("@CodigoNaturezaOperacaoPrincipal", _codigoNaturezaOperacaoPrincipal);
			cm.Parameters.AddWithValue("@SerieRPS", _serieRPS);
			// For example, with EmiteNfse false and no CNAE chosen, _cnaeId is Guid.Empty and
			// @CnaeId is sent as NULL rather than Guid.Empty.
			if (_cnaeId != Guid.Empty) cm.Parameters.AddWithValue("@CnaeId", _cnaeId);
			else cm.Parameters.Add("@CnaeId", SqlDbType.UniqueIdentifier).Value = DBNull.Value;
			if (_cnaeServicoId != Guid.Empty) cm.Parameters.AddWithValue("@CnaeServicoId", _cnaeServicoId);
			else cm.Parameters.Add("@CnaeServicoId", SqlDbType.UniqueIdentifier).Value = DBNull.Value;
			cm.Parameters.AddWithValue("@PadraoNfse", _padraoNfse);
			cm.Parameters.AddWithValue("@EmiteNfse", _emiteNfse);
			cm.Parameters.AddWithValue("@NfseConfigurada", _nfseConfigurada);
			cm.Parameters.AddWithValue("@TomadorOutroMunicipioRetemISS", _tomadorOutroMunicipioRetemISS);
			cm.Parameters.AddWithValue("@TomadorDoMunicipioRetemISS", _tomadorDoMunicipioRetemISS);
			cm.Parameters.AddWithValue("@PessoaFisicaRetemISS", _pessoaFisicaRetemISS);
			cm.Parameters.AddWithValue("@PrazoFaturamentoPadrao", _prazoFaturamentoPadrao);
			cm.Parameters.AddWithValue("@IssNaoTributavel", _issNaoTributavel);
			if (_nfse_SerieId != Guid.Empty) cm.Parameters.AddWithValue("@Nfse_SerieId", _nfse_SerieId);
			else cm.Parameters.Add("@Nfse_SerieId", SqlDbType.UniqueIdentifier).Value = DBNull.Value;
			cm.Parameters.AddWithValue("@RetemIRAcumulativo", _retemIRAcumulativo);
			cm.Parameters.AddWithValue("@UsuarioWebserviceMunicipio", _usuarioWebserviceMunicipio);
			cm.Parameters.AddWithValue("@SenhaWebserviceMunicipio", _senhaWebserviceMunicipio);
			cm.Parameters.AddWithValue("@ControlarSequencialRPS", _controlarSequencialRPS);
		}
		#endregion
		#region Atualiza


		protected override void DataPortal_Update()
		{
			// Opens the connection string captured at fetch or insert; the update procedure runs
			// only when IsDirty, while UpdateChildren is called either way.
			using (OtmSqlConnection cn = new OtmSqlConnection(_databaseConnection))
			{
				try
				{
					cn.Open();
				}
				catch (Exception ex)
				{
					throw new Csla.DatabaseConnectionException(cn.SqlConnection, ex);
				}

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
				cm.CommandText = "Financeiro_UnidadesOrganizacionaisDadosFiscais_Update";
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
			// Same values and order as AddInsertParameters; a change to one list needs the
			// matching change in the other so both procedures receive the same set.
			cm.Parameters.AddWithValue("@Principal_UnidadeOrganizacionalId", _principal_UnidadeOrganizacionalId);
			cm.Parameters.AddWithValue("@MunicipioCodigoIBGE", _municipioCodigoIBGE);
			cm.Parameters.AddWithValue("@AliquotaPIS", _aliquotaPIS);
			cm.Parameters.AddWithValue("@AliquotaCOFINS", _aliquotaCOFINS);
			cm.Parameters.AddWithValue("@AliquotaCS", _aliquotaCS);
			cm.Parameters.AddWithValue("@AliquotaIR", _aliquotaIR);
			cm.Parameters.AddWithValue("@CodigoRegimeEspecialTributacao", _codigoRegimeEspecialTributacao);
			cm.Parameters.AddWithValue("@OptanteSimplesNacional", _optanteSimplesNacional);
			cm.Parameters.AddWithValue("@IncentivadorCultural", _incentivadorCultural);
			cm.Parameters.AddWithValue("@CodigoNaturezaOperacaoPrincipal", _codigoNaturezaOperacaoPrincipal);
			cm.Parameters.AddWithValue("@SerieRPS", _serieRPS);
			if (_cnaeId != Guid.Empty) cm.Parameters.AddWithValue("@CnaeId", _cnaeId);
			else cm.Parameters.Add("@CnaeId", SqlDbType.UniqueIdentifier).Value = DBNull.Value;
			if (_cnaeServicoId != Guid.Empty) cm.Parameters.AddWithValue("@CnaeServicoId", _cnaeServicoId);
			else cm.Parameters.Add("@CnaeServicoId", SqlDbType.UniqueIdentifier).Value = DBNull.Value;
			cm.Parameters.AddWithValue("@PadraoNfse", _padraoNfse);
			cm.Parameters.AddWithValue("@EmiteNfse", _emiteNfse);
			cm.Parameters.AddWithValue("@NfseConfigurada", _nfseConfigurada);
			cm.Parameters.AddWithValue("@TomadorOutroMunicipioRetemISS", _tomadorOutroMunicipioRetemISS);
			cm.Parameters.AddWithValue("@TomadorDoMunicipioRetemISS", _tomadorDoMunicipioRetemISS);
			cm.Parameters.AddWithValue("@PessoaFisicaRetemISS", _pessoaFisicaRetemISS);
			cm.Parameters.AddWithValue("@PrazoFaturamentoPadrao", _prazoFaturamentoPadrao);
			cm.Parameters.AddWithValue("@IssNaoTributavel", _issNaoTributavel);
			if (_nfse_SerieId != Guid.Empty) cm.Parameters.AddWithValue("@Nfse_SerieId", _nfse_SerieId);
			else cm.Parameters.Add("@Nfse_SerieId", SqlDbType.UniqueIdentifier).Value = DBNull.Value;
			cm.Parameters.AddWithValue("@RetemIRAcumulativo", _retemIRAcumulativo);
			cm.Parameters.AddWithValue("@UsuarioWebserviceMunicipio", _usuarioWebserviceMunicipio);
			cm.Parameters.AddWithValue("@SenhaWebserviceMunicipio", _senhaWebserviceMunicipio);
			cm.Parameters.AddWithValue("@ControlarSequencialRPS", _controlarSequencialRPS);
		}


		/// <summary>
		/// Empty; called after every insert and update.
		/// </summary>
		private void UpdateChildren(OtmSqlConnection cn)
		{
		}
		#endregion
		#region Delete

		protected override void DataPortal_DeleteSelf()
		{
			// Deletes through the same path as the static Delete, using this object's id.
			DataPortal_Delete(new DeleteCriteria(_principal_UnidadeOrganizacionalId));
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
					throw new Csla.DatabaseConnectionException(cn.SqlConnection, ex);
				}

				ExecuteDelete(cn, criteria);
			}
		}

		private void ExecuteDelete(OtmSqlConnection cn, DeleteCriteria criteria)
		{
			using (OtmSqlCommand cm = cn.CreateCommand())
			{
				cm.CommandType = CommandType.StoredProcedure;
				cm.CommandText = "Financeiro_UnidadesOrganizacionaisDadosFiscais_Delete";
				cm.Parameters.AddWithValue("@Principal_UnidadeOrganizacionalId", criteria.Principal_UnidadeOrganizacionalId);
				try
				{
					// RowCount is written only when the procedure succeeds; on a SqlException
					// CheckDataBaseRules throws, so the count stays at its previous value.
					criteria.RowCount = cm.ExecuteNonQuery();
				}
				catch (SqlException ex)
				{
					CheckDataBaseRules(ex);
				}
			}
		}
		/// <summary>
		/// Serializable so the criteria can pass through the data portal; RowCount carries the
		/// affected-row count back to the static Delete.
		/// </summary>
		[Serializable]
		protected class DeleteCriteria
		{
			public Guid Principal_UnidadeOrganizacionalId;
			public int RowCount;

			public DeleteCriteria(Guid principal_UnidadeOrganizacionalId)
			{
				Principal_UnidadeOrganizacionalId = principal_UnidadeOrganizacionalId;
			}
		}

		/// <summary>
		/// Fetch criteria; DataPortal.Fetch picks DataPortal_Fetch(Criteria) by this type.
		/// </summary>
		[Serializable]
		protected class Criteria
		{
			public Guid Principal_UnidadeOrganizacionalId;

			public Criteria(Guid principal_UnidadeOrganizacionalId)
			{
				Principal_UnidadeOrganizacionalId = principal_UnidadeOrganizacionalId;
			}
		}
		#endregion
		#endregion
		#region Filhos
		internal static UnidadeOrganizacionalDadoFiscal GetChild(SafeDataReader dr)
		{
			// Loads from the caller's reader and marks old, but skips FetchChildren and does not
			// record _databaseConnection, so PadraoMunicipio stays unset.
			var returnValue = new UnidadeOrganizacionalDadoFiscal();
			returnValue.FetchObject(dr);
			returnValue.MarkOld();
			return returnValue;
		}

		internal void DeleteChild(OtmSqlConnection cn)
		{
			// The delete runs only for an object that is both dirty and already persisted;
			// afterwards MarkNew means a later save would insert the row again.
			if (!IsDirty) return;
			if (IsNew) return;

			var criteria = new DeleteCriteria(_principal_UnidadeOrganizacionalId);

			ExecuteDelete(cn, criteria);

			MarkNew();
		}
		#endregion

		/// <summary>
		/// CSLA uses this value as the object's identity.
		/// </summary>
		protected override object GetIdValue() { return _principal_UnidadeOrganizacionalId; }

		public override UnidadeOrganizacionalDadoFiscal Save()
		{
			return base.Save();
		}

		private void CheckDataBaseRules(SqlException ex)
		{
			// SQL Server reports RAISERROR with a message text as error number 50000, so those
			// become DatabaseValidationException with the procedure's message; any other
			// SqlException is rethrown.
			if (ex.Number == 50000)
			{
				throw new DatabaseValidationException(ex.Message);
			}

			throw ex;
		}

		#region Try
		public static Mensagem TryGet(Guid principal_UnidadeOrganizacionalId, out UnidadeOrganizacionalDadoFiscal businessObject, bool verificarHasData)
		{
			var retorno = new Mensagem();
			businessObject = null;
			// A fetch failure never escapes: the exception goes to
			// ExceptionHandlerBlock.CatchGetBlock, which receives retorno by reference, and
			// businessObject stays null.
			try
			{
				businessObject = Get(principal_UnidadeOrganizacionalId);
			}
			catch (Exception ex)
			{
				ExceptionHandlerBlock.CatchGetBlock(ex, ref retorno);
				return retorno;
			}

			// With verificarHasData true, a missing row is reported as a not-found message naming
			// the type, while businessObject still holds the empty instance.
			if (verificarHasData && !businessObject.HasData)
			{
				retorno = new Mensagem(string.Format(MensagemErroSF.RegistroNaoEncontrado, businessObject.GetType().Name));
				return retorno;
			}

			return retorno;
		}

		public static Mensagem TryGet(Guid principal_UnidadeOrganizacionalId, out UnidadeOrganizacionalDadoFiscal businessObject)
		{
			// Overload that always checks HasData.
			return TryGet(principal_UnidadeOrganizacionalId, out businessObject, true);
		}

		public static Mensagem TryNew(out UnidadeOrganizacionalDadoFiscal businessObject)
		{
			var retorno = new Mensagem();
			businessObject = null;
			try
			{
				businessObject = New();
			}
			catch (Exception ex)
			{
				ExceptionHandlerBlock.CatchNewBlock(ex, ref retorno);
			}
			return retorno;
		}

		public static Mensagem TryDelete(Guid principal_UnidadeOrganizacionalId)
		{
			var retorno = new Mensagem();

			try
			{
				Delete(principal_UnidadeOrganizacionalId);
			}
			catch (Exception ex)
			{
				ExceptionHandlerBlock.CatchDeleteBlock(ex, ref retorno);
			}

			return retorno;
		}

		public static Mensagem TrySave(ref UnidadeOrganizacionalDadoFiscal businessObject)
		{
			var retorno = new Mensagem();

			try
			{
				// A null argument is thrown and caught at once so the message can include the
				// stack trace; nothing is saved.
				if (businessObject == null) throw new ArgumentNullException("businessObject");
			}
			catch (Exception ex)
			{
				retorno = new Mensagem(string.Format(MensagemDefeitoSF.ArgumentoNulo, ex.StackTrace));
				return retorno;
			}

			try
			{
				// Broken rules are returned as a message without saving; for example EmiteNfse
				// true with an empty SerieRPS puts "Série RPS é obrigatória" in the text.
				if (!businessObject.IsValid)
				{
					retorno = new Mensagem(string.Format(MensagemErroSF.ObjetoNaoValido, businessObject.BrokenRulesCollection.ToString()));
					return retorno;
				}

				// ApplyEdit commits any open edit level before saving; Save returns the saved
				// instance, which replaces the caller's reference through ref, and if Save throws
				// the caller keeps the old reference.
				businessObject.ApplyEdit();

				businessObject = businessObject.Save();
			}
			catch (Exception ex)
			{
				ExceptionHandlerBlock.CatchSaveBlock(ex, ref retorno);
			}

			return retorno;
		}
		#endregion

		public bool EmpresaPodeEmitirRPS
		{
			get
			{
				// False only when PadraoNfse is exactly "Otimiza" (case-sensitive) and the IBGE
				// code is one of the two listed; "Otimiza" with any other code, or another
				// standard with either code, returns true.
				if (PadraoNfse == "Otimiza" && (MunicipioCodigoIBGE == 3106200 || MunicipioCodigoIBGE == 3557105))
				{
					return false;
				}
				return true;
			}
		}

		public bool EmpresaUtilizaPadraoGalroNix
		{
			get
			{
				// True only for the exact text "Outro"; values loaded by FetchObject are not
				// trimmed, so stored padding around the text would make this false.
				return PadraoNfse == "Outro";
			}
		}
	}
}
