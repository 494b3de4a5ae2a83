/*
 * Holds one service invoice and its RPS as a CSLA editable object. It keeps the provider, taker,
 * intermediary, service codes, dates, tax rates, amounts, status and returned data. Setters
 * normalise their input, and many of them cascade into AtualizarCalculoImpostos. That method
 * derives the calculation base, ISS, IRRF and PIS/COFINS/CSLL retentions and the net value, and
 * for accumulative IRRF it may load, link and re-save related notes. Loading, inserting, updating
 * and deleting go through DataPortal to the Fiscal_Nfse_* stored procedures. Fetch and insert
 * record the connection string and row version that a later update reuses, and static Try* helpers
 * turn exceptions into Mensagem results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Csla.Validation;
using System.ComponentModel;
using System.Text;
using UtilLibrary;
using Talberia;
using Talberia.TagManagement;
using Mensagens;
using TalberiaCoreSF;
using TalberiaCsla;
using CoreLibrary;
using PrincipalLibrary.Historicos;

namespace FiscalLibrary.NotaFiscal
{
	/// <summary>
	/// Serializable so DataPortal can move the object between tiers. The base type supplies the
	/// editing, dirty-tracking and validation members used below: PropertyHasChanged, ApplyEdit,
	/// ValidationRules, IsNew and IsDirty.
	/// </summary>
	[Serializable]
	public class Nfse : HistoricoBusinessBase<Nfse>
	{
		#region Business Methods
		/// <summary>
		/// Connection string captured by ExecuteFetch and ExecuteInsert. DataPortal_Update opens
		/// its connection with this value rather than CoreDatabase.PrincipalConnections, so a fetch
		/// or an insert must have set it first.
		/// </summary>
		private string _databaseConnection;
		
		#region [ TesteVariavel ]

		/// <summary>
		/// Plain flag: its setter skips PropertyHasChanged, so changing it neither marks the object
		/// dirty nor runs rules.
		/// </summary>
		private bool _teste_Variavel;
 		
		public bool Teste_Variavel
		{
			get { return _teste_Variavel; }
			set { _teste_Variavel = value; }
		}

		#endregion

		
		public const string SEPARADOR_DISCRIMINACAO_ADICIONAL = "\r\n";

		/// <summary>
		/// NotUndoable keeps the key out of CSLA's n-level undo snapshots. Each new instance gets a
		/// fresh Guid, and FetchObject replaces it with the stored one.
		/// </summary>
		[Csla.NotUndoable()]
		private System.Guid _id = System.Guid.NewGuid();

		[Csla.NotUndoable()]
		private System.Guid _rpsLoteId = System.Guid.Empty;

		/// <summary>
		/// The GuidRequired rule rejects this empty default. Changing the unit re-runs
		/// AtualizarDadosCodigoTributacaoMunicipio.
		/// </summary>
		[Csla.NotUndoable()]
		private System.Guid _unidadeOrganizacionalId = System.Guid.Empty;

		[Csla.NotUndoable()]
		private System.Guid _contatoId = System.Guid.Empty;

		/// <summary>
		/// The NfseNumero setter keeps this in step with _nfseNumeroAbreviado. FetchObject reads
		/// both columns as stored, without recomputing the short form.
		/// </summary>
		private string _nfseNumero = string.Empty;
		private string _nfseNumeroAbreviado = string.Empty;
		private string _nfseCodigoVerificacao = string.Empty;
		/// <summary>
		/// new SmartDate(true) starts empty, with empty treated as DateTime.MinValue. The
		/// competence, RPS and due dates instead start at today or now.
		/// </summary>
		private SmartDate _nfseDataEmissao = new SmartDate(true);
		private string _nfseSubstituida = string.Empty;
		private int _orgaoGeradorCodigoMunicipio;
		private string _orgaoGeradorUf = string.Empty;
		/// <summary>
		/// Defaults to today. CompetenciaDataRule checks it against the tax-payment deadline while
		/// the note is Gerado.
		/// </summary>
		private SmartDate _competencia = new SmartDate(DateTime.Today, true);
		private string _outrasInformacoes = string.Empty;
		/// <summary>
		/// Rates are stored as fractions, so 5% is 0.05. The *Formatada properties read and accept
		/// the percentage form.
		/// </summary>
		private decimal _aliquotaIss;
		private decimal _aliquotaPis;
		private decimal _aliquotaCofins;
		private decimal _aliquotaCsll;
		private decimal _aliquotaIr;
		private string _rpsIdTag = string.Empty;
		private string _rpsSerie = string.Empty;
		private int _rpsNumero;
		/// <summary>
		/// RPS type and status are enums that are persisted and read back as bytes.
		/// </summary>
		private RpsTipoEnum _rpsTipo = RpsTipoEnum.RPS;
		private RpsStatusEnum _rpsStatus = RpsStatusEnum.Normal;
		/// <summary>
		/// Stamped with the construction time. StringRequired on RpsGeradoDataHoraString checks
		/// that its text isn't empty.
		/// </summary>
		private SmartDate _rpsGeradoDataHora = new SmartDate(DateTime.Now, true);
		/// <summary>
		/// Its date part, without the time, is passed to the accumulated IRRF lookup. An empty
		/// value stops AtualizarCalculoImpostos before any calculation.
		/// </summary>
		private SmartDate _rpsDataEmissao = new SmartDate(DateTime.Today, true);
		/// <summary>
		/// The field initializer doesn't pass through CalcularDiaUtil, so a note created on a
		/// weekend starts with a weekend due date until the property is set.
		/// </summary>
		private SmartDate _dataVencimento = new SmartDate(DateTime.Today, true);
		private int _codigoNaturezaOperacao;
		/// <summary>
		/// Key into the special-regime list; the setter looks up its description.
		/// </summary>
		private byte _codigoRegimeEspecialTributacao;
		private bool _optanteSimplesNacional;
		private bool _incentivadorCultural;
		private string _rpsSubstituidoSerie = string.Empty;
		private int _rpsSubstituidoNumero;
		private byte _rpsSubstituidoTipo;
		/// <summary>
		/// Gross service value. Validation requires at least 0.01, and a zero value makes
		/// AtualizarCalculoImpostos return without computing anything.
		/// </summary>
		private decimal _valorServicos;
		private decimal _valorDeducoes;
		private decimal _valorPis;
		private decimal _valorCofins;
		private decimal _valorInss;
		private decimal _valorIr;
		private decimal _valorCsll;
		private bool _issRetido;
		private decimal _valorIss;
		private decimal _outrasRetencoes;
		/// <summary>
		/// Derived by CalcularBaseCalculo as services minus deductions minus the unconditional
		/// discount.
		/// </summary>
		private decimal _baseCalculo;
		/// <summary>
		/// Derived by AtualizarValorLiquido. ValorRetencoes reports BaseCalculo minus this value.
		/// </summary>
		private decimal _valorLiquidoNfse;
		/// <summary>
		/// ISS withheld by the taker, which is separate from _valorIss. Recalculation sets it only
		/// while _tomadorRetemISS is true and otherwise resets it to 0.
		/// </summary>
		private decimal _valorIssRetido;
		private decimal _descontoCondicionado;
		private decimal _descontoIncondicionado;
		private int _codigoCnae;
		private string _codigoTributacaoMunicipio = string.Empty;
		/// <summary>
		/// Has no public setter; only FetchObject and DefinirDadosCodigoTributacaoMunicipio write
		/// it. A StringRequired rule still checks it.
		/// </summary>
		private string _codigoItemListaServico = string.Empty;
		/// <summary>
		/// Filled from the database, but the insert and update send Descricao, the separator and
		/// DescricaoAdicional in its place.
		/// </summary>
		private string _discriminacao = string.Empty;
		private string _descricao = string.Empty;
		private string _descricaoAdicional = string.Empty;
		/// <summary>
		/// The initial 0 fails the IntegerMinValue rule until AtualizarCodigoMunicipio or a direct
		/// assignment fills it.
		/// </summary>
		private int _servicoCodigoMunicipio = 0;
		private string _servicoMunicipio = string.Empty;
		private string _servicoUf = string.Empty;
		private string _prestadorCnpj = string.Empty;
		private string _prestadorInscricaoMunicipal = string.Empty;
		private string _prestadorNomeFantasia = string.Empty;
		private string _prestadorRazaoSocial = string.Empty;
		private string _prestadorEndereco = string.Empty;
		private string _prestadorNumero = string.Empty;
		private string _prestadorComplemento = string.Empty;
		private string _prestadorBairro = string.Empty;
		private string _prestadorMunicipio = string.Empty;
		/// <summary>
		/// TryNew copies this from the unit's fiscal data. CalcularRetencaoImpostos compares it
		/// with fixed municipality codes to decide whether ISS is computed.
		/// </summary>
		private int _prestadorCodigoMunicipio;
		private string _prestadorCep = string.Empty;
		private string _prestadorUf = string.Empty;
		private string _prestadorEmail = string.Empty;
		private string _prestadorTelefone = string.Empty;
		/// <summary>
		/// Kept in the form produced by FormatHelpers.FormatarCpfCnpj when set through the
		/// property. TomadorTipoCadastro strips the mask and counts digits.
		/// </summary>
		private string _tomadorCpfCnpj = string.Empty;
		private string _tomadorInscricaoMunicipal = string.Empty;
		private string _tomadorRazaoSocial = string.Empty;
		private string _tomadorEndereco = string.Empty;
		private string _tomadorNumero = string.Empty;
		private string _tomadorComplemento = string.Empty;
		private string _tomadorBairro = string.Empty;
		private string _tomadorMunicipio = string.Empty;
		private string _tomadorUf = string.Empty;
		private int _tomadorCodigoMunicipio;
		/// <summary>
		/// Numeric CEP, where 0 means none; ValidarDadosContatoParaEmissaoNfse reports that as an
		/// alert.
		/// </summary>
		private int _tomadorCep;
		private string _tomadorEmail = string.Empty;
		private string _tomadorTelefone = string.Empty;
		private bool _tomadorRetemISS;
		/// <summary>
		/// IR and PCC retention default to on for a new note, while ISS retention defaults to off.
		/// </summary>
		private bool _tomadorRetemIR = true;
		private bool _tomadorRetemPCC = true;
		private string _intermediarioRazaoSocial = string.Empty;
		private string _intermediarioCpfCnpj = string.Empty;
		private string _intermediarioInscricaoMunicipal = string.Empty;
		private string _construcaoCivilCodigoObra = string.Empty;
		private string _construcaoCivilArt = string.Empty;
		private string _mensagemRetorno = string.Empty;
		private string _xmlEspelho = string.Empty;
		/// <summary>
		/// The StatusRegistro setter guards changes. The value is converted to and from a string
		/// key through NfseStatusRegistroListValue when read or written.
		/// </summary>
		private NfseStatusRegistro _statusRegistro;
		private bool _nfseImportada;
		private int _rpsLoteNr;
		/// <summary>
		/// Text summaries built by AtualizarNfseBaseRetencaoViewListInfo and exposed only through
		/// read-only properties.
		/// </summary>
		private string _nfseBaseRetencaoPorNfse = string.Empty;
		private string _nfseBaseRetencaoPorRps = string.Empty;
		/// <summary>
		/// Set only through SetarNumeroPedidosVinculados and not among the insert or update
		/// parameters.
		/// </summary>
		private string _nfseNumeroPedidosVinculados = string.Empty;

		/// <summary>
		/// Stays null until FetchChildren or a recalculation loads it, so the retention properties
		/// below check for null.
		/// </summary>
		private FiscalLibrary.NotaFiscal.Retencoes.NfseBaseRetencaoViewListInfo _nfseBaseRetencaoViewListInfo;
		private bool _rpsImpresso;
		private string _codigoCnaeDescricao = string.Empty;
		private string _codigoTributacaoMunicipioDescricao = string.Empty;
		private string _codigoItemListaServicoDescricao = string.Empty;
		private string _naturezaOperacaoDescricao = string.Empty;
		private string _regimeEspecialTributacaoDescricao = string.Empty;
		/// <summary>
		/// Copied from the selected CNAE service. Together with the taker's RetemPCC and RetemIR
		/// flags, these decide whether PCC and IRRF are computed.
		/// </summary>
		private bool _servicoCnaeRetemPCC;
		private bool _servicoCnaeRetemIR;
		private byte[] _registroVersao;
		private string _rpsCodigoVerificacao = string.Empty;
		private SmartDate _nfseImportadaDataHora = new SmartDate(true);

		/// <summary>
		/// DataObjectField(true, false) marks this as the key and not an identity. There is no
		/// setter, so only construction and fetch assign it.
		/// </summary>
		[System.ComponentModel.DataObjectField(true, false)]
		[NotNotifyPropertyChange]
		public System.Guid Id
		{
			get { return _id; }
		}

		[NotNotifyPropertyChange]
		public System.Guid RpsLoteId
		{
			get { return _rpsLoteId; }
			set
			{
				if(!_rpsLoteId.Equals(value))
				{
					_rpsLoteId = value;
					PropertyHasChanged("RpsLoteId");
				}
			}
		}
		
		/// <summary>
		/// A new unit re-derives the ISS rate, service item and retention flags through
		/// AtualizarDadosCodigoTributacaoMunicipio. That refresh does nothing until the CNAE and
		/// the municipal code are also set.
		/// </summary>
		[NotNotifyPropertyChange]
		public System.Guid UnidadeOrganizacionalId
		{
			get { return _unidadeOrganizacionalId; }
			set
			{
				if(!_unidadeOrganizacionalId.Equals(value))
				{
					_unidadeOrganizacionalId = value;
					PropertyHasChanged("UnidadeOrganizacionalId");
				    AtualizarDadosCodigoTributacaoMunicipio();
				}
			}
		}
		
		[NotNotifyPropertyChange]
		public System.Guid ContatoId
		{
			get { return _contatoId; }
			set
			{
				if(!_contatoId.Equals(value))
				{
					_contatoId = value;
					PropertyHasChanged("ContatoId");
				}
			}
		}
		
		/// <summary>
		/// Shows the string setter pattern used across this class. Null becomes empty, the text is
		/// trimmed, and PropertyHasChanged runs only when the value really differs. Re-assigning
		/// the same text therefore neither marks the object dirty nor re-runs its rules. A new
		/// number also recomputes NfseNumeroAbreviado through ObterNfseNumeroAbreviado.
		/// </summary>
		[DisplayName("NFSe Número")]
		public string NfseNumero
		{
			get { return _nfseNumero; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_nfseNumero.Equals(value))
				{
					_nfseNumero = value;
					PropertyHasChanged("NfseNumero");
					NfseNumeroAbreviado = ObterNfseNumeroAbreviado(_nfseNumero);
				}
			}
		}
		
		/// <summary>
		/// Normally written by the NfseNumero setter. A direct assignment keeps its own value until
		/// the number changes again.
		/// </summary>
		[DisplayName("NFSe Número Abreviado")]
		public string NfseNumeroAbreviado
		{
			get { return _nfseNumeroAbreviado; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_nfseNumeroAbreviado.Equals(value))
				{
					_nfseNumeroAbreviado = value;
					PropertyHasChanged("NfseNumeroAbreviado");
				}
			}
		}
		
		[DisplayName("NFSe Código Verificação")]
		public string NfseCodigoVerificacao
		{
			get { return _nfseCodigoVerificacao; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_nfseCodigoVerificacao.Equals(value))
				{
					_nfseCodigoVerificacao = value;
					PropertyHasChanged("NfseCodigoVerificacao");
				}
			}
		}
		
		/// <summary>
		/// The DateTime view and the string view below share _nfseDataEmissao. The
		/// dependant-property rule rechecks the string view whenever this one changes.
		/// </summary>
		[DisplayName("NFSe Data Emissão")]
		public System.DateTime NfseDataEmissao
		{
			get { return _nfseDataEmissao.Date; }
			set
			{
				if (!_nfseDataEmissao.Date.Equals(value))
				{
					_nfseDataEmissao = new SmartDate(value);
					PropertyHasChanged("NfseDataEmissao");
				}
			}
		}
		
		/// <summary>
		/// Edits the SmartDate through its Text, so accepted formats and empty handling follow
		/// SmartDate's parsing.
		/// </summary>
		[NotNotifyPropertyChange]
		public string NfseDataEmissaoString
		{
			get { return _nfseDataEmissao.Text; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if (!_nfseDataEmissao.Equals(value))
				{
					_nfseDataEmissao.Text = value;
					PropertyHasChanged("NfseDataEmissaoString");
				}
			}
		}
		
		[DisplayName("NFSe Substituída")]
		public string NfseSubstituida
		{
			get { return _nfseSubstituida; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_nfseSubstituida.Equals(value))
				{
					_nfseSubstituida = value;
					PropertyHasChanged("NfseSubstituida");
				}
			}
		}
		
		[DisplayName("Órgão Gerador Código Município")]
		public int OrgaoGeradorCodigoMunicipio
		{
			get { return _orgaoGeradorCodigoMunicipio; }
			set
			{
				if(!_orgaoGeradorCodigoMunicipio.Equals(value))
				{
					_orgaoGeradorCodigoMunicipio = value;
					PropertyHasChanged("OrgaoGeradorCodigoMunicipio");
				}
			}
		}
		
		[DisplayName("Órgão Gerador UF")]
		public string OrgaoGeradorUf
		{
			get { return _orgaoGeradorUf; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_orgaoGeradorUf.Equals(value))
				{
					_orgaoGeradorUf = value;
					PropertyHasChanged("OrgaoGeradorUf");
				}
			}
		}
		
		/// <summary>
		/// Changing the competence date re-runs AtualizarCalculoImpostos. CompetenciaDataRule reads
		/// it through Competencia_Edit.
		/// </summary>
		[DisplayName("Competência")]
		public System.DateTime Competencia
		{
			get { return _competencia.Date; }
			set
			{
				if (!_competencia.Date.Equals(value))
				{
					_competencia = new SmartDate(value);
					PropertyHasChanged("Competencia");
                    AtualizarCalculoImpostos();
                }
			}
		}
		
		/// <summary>
		/// Writing through the text form doesn't trigger recalculation, unlike Competencia.
		/// </summary>
		[NotNotifyPropertyChange]
		public string CompetenciaString
		{
			get { return _competencia.Text; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if (!_competencia.Equals(value))
				{
					_competencia.Text = value;
					PropertyHasChanged("CompetenciaString");
				}
			}
		}

		/// <summary>
		/// Nullable view for editors: DateTime.MinValue, the empty date, appears as null. Null
		/// written back becomes MinValue through Competencia, so recalculation runs as well. The
		/// date-range rules and CompetenciaDataRule are attached to this property.
		/// </summary>
		public DateTime? Competencia_Edit
		{
			get
			{
				if (_competencia.Date == DateTime.MinValue) { return null; }
				else { return _competencia.Date; }
			}
			set
			{
				if (value == null) { this.Competencia = DateTime.MinValue; }
				else { this.Competencia = (DateTime)value; }
			}
		}
		
		[DisplayName("Outras Informações")]
		public string OutrasInformacoes
		{
			get { return _outrasInformacoes; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_outrasInformacoes.Equals(value))
				{
					_outrasInformacoes = value;
					PropertyHasChanged("OutrasInformacoes");
				}
			}
		}
		
		/// <summary>
		/// Writing this rate triggers AtualizarCalculoImpostos. The PIS, COFINS, CSLL and IR rate
		/// setters below don't, so their new rates take effect at the next recalculation started by
		/// another setter.
		/// </summary>
		[DisplayName("Alíquota ISS")]
		public decimal AliquotaIss
		{
			get { return _aliquotaIss; }
			set
			{
				if(!_aliquotaIss.Equals(value))
				{
					_aliquotaIss = value;
					PropertyHasChanged("AliquotaIss");
				    AtualizarCalculoImpostos();
				}
			}
		}
		
		/// <summary>
		/// Percentage view of the same field: reading 0.025 gives 2.5, and writing 2.5 stores
		/// 0.025. Only positive input is divided, so 0 stays 0 and a negative value is stored
		/// unscaled. The change is announced as AliquotaIss and triggers recalculation.
		/// </summary>
		[DisplayName("Alíquota ISS")]
		public decimal AliquotaIssFormatada
		{
			get { return (_aliquotaIss * 100); }
			set
			{ 
				if(value > 0m) 
				{
					value = value / 100;
				}

				if(!_aliquotaIss.Equals(value))
				{
					_aliquotaIss = value;
					PropertyHasChanged("AliquotaIss");
				    AtualizarCalculoImpostos();
				}
			}
		}
		
		[DisplayName("Alíquota PIS")]
		public decimal AliquotaPis
		{
			get { return _aliquotaPis; }
			set
			{
				if(!_aliquotaPis.Equals(value))
				{
					_aliquotaPis = value;
					PropertyHasChanged("AliquotaPis");
				}
			}
		}
		
		/// <summary>
		/// Same percentage conversion as AliquotaIssFormatada, without recalculation; the change is
		/// announced under AliquotaPis.
		/// </summary>
		[DisplayName("Alíquota PIS")]
		public decimal AliquotaPisFormatada
		{
			get { return (_aliquotaPis * 100); }
			set
			{ 
				if(value > 0m) 
				{
					value = value / 100;
				}

				if(!_aliquotaPis.Equals(value))
				{
					_aliquotaPis = value;
					PropertyHasChanged("AliquotaPis");
				}
			}
		}
		
		[DisplayName("Alíquota COFINS")]
		public decimal AliquotaCofins
		{
			get { return _aliquotaCofins; }
			set
			{
				if(!_aliquotaCofins.Equals(value))
				{
					_aliquotaCofins = value;
					PropertyHasChanged("AliquotaCofins");
				}
			}
		}
		
		[DisplayName("Alíquota COFINS")]
		public decimal AliquotaCofinsFormatada
		{
			get { return (_aliquotaCofins * 100); }
			set
			{ 
				if(value > 0m) 
				{
					value = value / 100;
				}

				if(!_aliquotaCofins.Equals(value))
				{
					_aliquotaCofins = value;
					PropertyHasChanged("AliquotaCofins");
				}
			}
		}
		
		[DisplayName("Alíquota CSLL")]
		public decimal AliquotaCsll
		{
			get { return _aliquotaCsll; }
			set
			{
				if(!_aliquotaCsll.Equals(value))
				{
					_aliquotaCsll = value;
					PropertyHasChanged("AliquotaCsll");
				}
			}
		}
		
		[DisplayName("Alíquota CSLL")]
		public decimal AliquotaCsllFormatada
		{
			get { return (_aliquotaCsll * 100); }
			set
			{ 
				if(value > 0m) 
				{
					value = value / 100;
				}

				if(!_aliquotaCsll.Equals(value))
				{
					_aliquotaCsll = value;
					PropertyHasChanged("AliquotaCsll");
				}
			}
		}
		
		[DisplayName("Alíquota IR")]
		public decimal AliquotaIr
		{
			get { return _aliquotaIr; }
			set
			{
				if(!_aliquotaIr.Equals(value))
				{
					_aliquotaIr = value;
					PropertyHasChanged("AliquotaIr");
				}
			}
		}
		
		[DisplayName("Alíquota IR")]
		public decimal AliquotaIrFormatada
		{
			get { return (_aliquotaIr * 100); }
			set
			{ 
				if(value > 0m) 
				{
					value = value / 100;
				}

				if(!_aliquotaIr.Equals(value))
				{
					_aliquotaIr = value;
					PropertyHasChanged("AliquotaIr");
				}
			}
		}
		
		[DisplayName("RPS Tag")]
		public string RpsIdTag
		{
			get { return _rpsIdTag; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_rpsIdTag.Equals(value))
				{
					_rpsIdTag = value;
					PropertyHasChanged("RpsIdTag");
				}
			}
		}
		
		/// <summary>
		/// On a note that is no longer new, changing the series renumbers it to the next free
		/// number in that series before the change is announced. New notes get their number from
		/// the insert procedure's output.
		/// </summary>
		[DisplayName("RPS Série")]
		public string RpsSerie
		{
			get { return _rpsSerie; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_rpsSerie.Equals(value))
				{
					_rpsSerie = value;
                    if (!IsNew) AtualizarNumeroRpsConformeSerie(_rpsSerie);
					PropertyHasChanged("RpsSerie");
				}
			}
		}
		
		[DisplayName("RPS Número")]
		public int RpsNumero
		{
			get { return _rpsNumero; }
			set
			{
				if(!_rpsNumero.Equals(value))
				{
					_rpsNumero = value;
					PropertyHasChanged("RpsNumero");
				}
			}
		}		
		
		[DisplayName("RPS Tipo")]
		public RpsTipoEnum RpsTipo
		{
			get { return _rpsTipo; }
			set
			{
				if (!_rpsTipo.Equals(value))
				{
					_rpsTipo = value;
					PropertyHasChanged("RpsTipo");
				}
			}
		}
		
		[DisplayName("RPS Status")]
		public RpsStatusEnum RpsStatus
		{
			get { return _rpsStatus; }
			set
			{
				if (!_rpsStatus.Equals(value))
				{
					_rpsStatus = value;
					PropertyHasChanged("RpsStatus");
				}
			}
		}
		
		[DisplayName("RPS Gerado DataHora")]
		public System.DateTime RpsGeradoDataHora
		{
			get { return _rpsGeradoDataHora.Date; }
			set
			{
				if (!_rpsGeradoDataHora.Date.Equals(value))
				{
					_rpsGeradoDataHora = new SmartDate(value);
					PropertyHasChanged("RpsGeradoDataHora");
				}
			}
		}
		
		[NotNotifyPropertyChange]
		public string RpsGeradoDataHoraString
		{
			get { return _rpsGeradoDataHora.Text; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if (!_rpsGeradoDataHora.Equals(value))
				{
					_rpsGeradoDataHora.Text = value;
					PropertyHasChanged("RpsGeradoDataHoraString");
				}
			}
		}
		
		[DisplayName("RPS Data Emissão")]
		public System.DateTime RpsDataEmissao
		{
			get { return _rpsDataEmissao.Date; }
			set
			{
				if (!_rpsDataEmissao.Date.Equals(value))
				{
					_rpsDataEmissao = new SmartDate(value);
					PropertyHasChanged("RpsDataEmissao");
				}
			}
		}
		
		[NotNotifyPropertyChange]
		public string RpsDataEmissaoString
		{
			get { return _rpsDataEmissao.Text; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if (!_rpsDataEmissao.Equals(value))
				{
					_rpsDataEmissao.Text = value;
					PropertyHasChanged("RpsDataEmissaoString");
				}
			}
		}
		
		/// <summary>
		/// CalcularDiaUtil moves weekend dates to the following Monday before storing, and the
		/// change then re-runs AtualizarCalculoImpostos.
		/// </summary>
		[DisplayName("Data Vencimento")]
		public System.DateTime DataVencimento
		{
			get { return _dataVencimento.Date; }
			set
			{
				if (!_dataVencimento.Date.Equals(value))
				{
				    value = CalcularDiaUtil(value.Date);
                    _dataVencimento = new SmartDate(value);
					PropertyHasChanged("DataVencimento");
                    AtualizarCalculoImpostos();
				}
			}
		}
		
		/// <summary>
		/// Parses with DateTime.TryParse under the current culture, and unparsable text is dropped
		/// without error. Valid text goes through DataVencimento, so the weekend shift and
		/// recalculation still apply.
		/// </summary>
		[NotNotifyPropertyChange]
		public string DataVencimentoString
		{
			get { return _dataVencimento.Text; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
			    DateTime data; 
                if (DateTime.TryParse(value, out data))
                {
                    if (!_dataVencimento.Date.Equals(data))
                    {
                        DataVencimento = data;
                        PropertyHasChanged("DataVencimentoString");
                    }
                }
			}
		}

		/// <summary>
		/// Nullable editor view that works like Competencia_Edit. The date-range rules and
		/// DataVencimentoDataRule are attached here.
		/// </summary>
		public DateTime? DataVencimento_Edit
		{
			get
			{
				if (_dataVencimento.Date == DateTime.MinValue) { return null; }
				else { return _dataVencimento.Date; }
			}
			set
			{
				if (value == null) { this.DataVencimento = DateTime.MinValue; }
				else { this.DataVencimento = (DateTime)value; }
			}
		}
		
		/// <summary>
		/// Looks up the description for the new code, and a failed lookup keeps the previous
		/// description. The setter then recalculates, because CalcularRetencaoImpostos uses the
		/// nature code to decide ISS.
		/// </summary>
		[DisplayName("Código Natureza Operação")]
		public int CodigoNaturezaOperacao
		{
			get { return _codigoNaturezaOperacao; }
			set
			{
				if(!_codigoNaturezaOperacao.Equals(value))
				{
					_codigoNaturezaOperacao = value;
				    NaturezaOperacao.NaturezaOperacaoInfo naturezaOperacaoInfo;
				    if(NaturezaOperacao.NaturezaOperacaoInfo.TryGet(_codigoNaturezaOperacao, out naturezaOperacaoInfo).Sucesso)
					{   
                        NaturezaOperacaoDescricao = naturezaOperacaoInfo.Descricao;
					}

					PropertyHasChanged("CodigoNaturezaOperacao");
                    AtualizarCalculoImpostos();
				}
			}
		}		
		
		/// <summary>
		/// Loads the whole regime list and copies the description only when the code is a key in
		/// it. Otherwise the old description stays, and an empty one reads as the placeholder.
		/// </summary>
		[DisplayName("Código Regime Especial Tributação")]
		public byte CodigoRegimeEspecialTributacao
		{
			get { return _codigoRegimeEspecialTributacao; }
			set
			{
				if(!_codigoRegimeEspecialTributacao.Equals(value))
				{
					_codigoRegimeEspecialTributacao = value;
				    RegimeEspecialTributacao.RegimeEspecialTributacaoListValue regimeEspecialTributacaoListValue;
				    if(RegimeEspecialTributacao.RegimeEspecialTributacaoListValue.TryGet(out regimeEspecialTributacaoListValue).Sucesso)
				    {
				        if (regimeEspecialTributacaoListValue.ContainsKey(_codigoRegimeEspecialTributacao))
				        {   
                            RegimeEspecialTributacaoDescricao = regimeEspecialTributacaoListValue.Value(_codigoRegimeEspecialTributacao);                        
				        }
				    }

					PropertyHasChanged("CodigoRegimeEspecialTributacao");
				}
			}
		}
		
		[DisplayName("Optante Simples Nacional")]
		public bool OptanteSimplesNacional
		{
			get { return _optanteSimplesNacional; }
			set
			{
				if(!_optanteSimplesNacional.Equals(value))
				{
					_optanteSimplesNacional = value;
					PropertyHasChanged("OptanteSimplesNacional");
				}
			}
		}
		
		[DisplayName("Incentivador Cultural")]
		public bool IncentivadorCultural
		{
			get { return _incentivadorCultural; }
			set
			{
				if(!_incentivadorCultural.Equals(value))
				{
					_incentivadorCultural = value;
					PropertyHasChanged("IncentivadorCultural");
				}
			}
		}
		
		[DisplayName("RPS Substituído Série")]
		public string RpsSubstituidoSerie
		{
			get { return _rpsSubstituidoSerie; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_rpsSubstituidoSerie.Equals(value))
				{
					_rpsSubstituidoSerie = value;
					PropertyHasChanged("RpsSubstituidoSerie");
				}
			}
		}
		
		[DisplayName("RPS Substituído Número")]
		public int RpsSubstituidoNumero
		{
			get { return _rpsSubstituidoNumero; }
			set
			{					
				if(!_rpsSubstituidoNumero.Equals(value))
				{
					_rpsSubstituidoNumero = value;
					PropertyHasChanged("RpsSubstituidoNumero");
				}
			}
		}
		
		/// <summary>
		/// Text view for editors: 0 shows as empty, and empty stores 0. Other text goes through
		/// int.Parse, so non-numeric input throws FormatException. Changes are announced as
		/// RpsSubstituidoNumero.
		/// </summary>
		public string RpsSubstituidoNumeroString
		{
            get 
            {
                if(_rpsSubstituidoNumero != 0)
                    return _rpsSubstituidoNumero.ToString();
                else
                    return string.Empty;
            }
			set
			{
                if (value == null) value = string.Empty;
                value = value.Trim();

                if(value == string.Empty && !_rpsSubstituidoNumero.Equals(0))
                {
                    _rpsSubstituidoNumero = 0;
                    PropertyHasChanged("RpsSubstituidoNumero");
                }
                else if(value != string.Empty && !_rpsSubstituidoNumero.Equals(int.Parse(value)))
                {
                    _rpsSubstituidoNumero = int.Parse(value);
                    PropertyHasChanged("RpsSubstituidoNumero");
                }
			}
		}
		
		[DisplayName("RPS Substituído Tipo")]
		public byte RpsSubstituidoTipo
		{
			get { return _rpsSubstituidoTipo; }
			set
			{
				if(!_rpsSubstituidoTipo.Equals(value))
				{
					_rpsSubstituidoTipo = value;
					PropertyHasChanged("RpsSubstituidoTipo");
				}
			}
		}
		
		/// <summary>
		/// Changing the gross value recalculates. That recalculation can query and write other
		/// records: retention links and, for accumulative IRRF, other notes.
		/// </summary>
		[DisplayName("Valor Serviços")]
		public decimal ValorServicos
		{
			get { return _valorServicos; }
			set
			{
				if(!_valorServicos.Equals(value))
				{
					_valorServicos = value;
					PropertyHasChanged("ValorServicos");
                    AtualizarCalculoImpostos();
				}
			}
		}
		
		/// <summary>
		/// Deductions enter the base in CalcularBaseCalculo, but changing them alone doesn't
		/// trigger a recalculation.
		/// </summary>
		[DisplayName("Valor Deduções")]
		public decimal ValorDeducoes
		{
			get { return _valorDeducoes; }
			set
			{
				if(!_valorDeducoes.Equals(value))
				{
					_valorDeducoes = value;
					PropertyHasChanged("ValorDeducoes");
				}
			}
		}
		
		/// <summary>
		/// These tax value setters only store and announce values. CalcularRetencaoImpostos zeroes
		/// the fields directly and then assigns computed values through these setters.
		/// </summary>
		[DisplayName("Valor PIS")]
		public decimal ValorPis
		{
			get { return _valorPis; }
			set
			{
				if(!_valorPis.Equals(value))
				{
					_valorPis = value;
					PropertyHasChanged("ValorPis");
				}
			}
		}
		
		[DisplayName("Valor COFINS")]
		public decimal ValorCofins
		{
			get { return _valorCofins; }
			set
			{
				if(!_valorCofins.Equals(value))
				{
					_valorCofins = value;
					PropertyHasChanged("ValorCofins");
				}
			}
		}
		
		[DisplayName("Valor INSS")]
		public decimal ValorInss
		{
			get { return _valorInss; }
			set
			{
				if(!_valorInss.Equals(value))
				{
					_valorInss = value;
					PropertyHasChanged("ValorInss");
				}
			}
		}
		
		[DisplayName("Valor IR")]
		public decimal ValorIr
		{
			get { return _valorIr; }
			set
			{
				if(!_valorIr.Equals(value))
				{
					_valorIr = value;
					PropertyHasChanged("ValorIr");
				}
			}
		}
		
		[DisplayName("Valor CSLL")]
		public decimal ValorCsll
		{
			get { return _valorCsll; }
			set
			{
				if(!_valorCsll.Equals(value))
				{
					_valorCsll = value;
					PropertyHasChanged("ValorCsll");
				}
			}
		}
		
		/// <summary>
		/// CalcularRetencaoImpostos overwrites this from TomadorRetemISS on each run that passes
		/// the guards in AtualizarCalculoImpostos.
		/// </summary>
		[DisplayName("Valor ISS Retido")]
		public bool IssRetido
		{
			get { return _issRetido; }
			set
			{
				if(!_issRetido.Equals(value))
				{
					_issRetido = value;
					PropertyHasChanged("IssRetido");
				}
			}
		}
		
		[DisplayName("Valor ISS")]
		public decimal ValorIss
		{
			get { return _valorIss; }
			set
			{
				if(!_valorIss.Equals(value))
				{
					_valorIss = value;
					PropertyHasChanged("ValorIss");
				}
			}
		}
		
		[DisplayName("Outras Retenções")]
		public decimal OutrasRetencoes
		{
			get { return _outrasRetencoes; }
			set
			{
				if(!_outrasRetencoes.Equals(value))
				{
					_outrasRetencoes = value;
					PropertyHasChanged("OutrasRetencoes");
				}
			}
		}
		
		[DisplayName("Base Cálculo")]
		public decimal BaseCalculo
		{
			get { return _baseCalculo; }
			set
			{
				if(!_baseCalculo.Equals(value))
				{
					_baseCalculo = value;
					PropertyHasChanged("BaseCalculo");
				}
			}
		}
		
		[DisplayName("Valor Líquido NFSe")]
		public decimal ValorLiquidoNfse
		{
			get { return _valorLiquidoNfse; }
			set
			{
				if(!_valorLiquidoNfse.Equals(value))
				{
					_valorLiquidoNfse = value;
					PropertyHasChanged("ValorLiquidoNfse");
				}
			}
		}
		
		[DisplayName("Valor ISS Retido")]
		public decimal ValorIssRetido
		{
			get { return _valorIssRetido; }
			set
			{
				if(!_valorIssRetido.Equals(value))
				{
					_valorIssRetido = value;
					PropertyHasChanged("ValorIssRetido");
				}
			}
		}
		
		/// <summary>
		/// The conditional discount lowers only the net value, while the unconditional one lowers
		/// both base and net. Both trigger recalculation.
		/// </summary>
		[DisplayName("Desconto Condicionado")]
		public decimal DescontoCondicionado
		{
			get { return _descontoCondicionado; }
			set
			{
				if(!_descontoCondicionado.Equals(value))
				{
					_descontoCondicionado = value;
					PropertyHasChanged("DescontoCondicionado");
                    AtualizarCalculoImpostos();
				}
			}
		}
		
		[DisplayName("Desconto Incondicionado")]
		public decimal DescontoIncondicionado
		{
			get { return _descontoIncondicionado; }
			set
			{
				if(!_descontoIncondicionado.Equals(value))
				{
					_descontoIncondicionado = value;
					PropertyHasChanged("DescontoIncondicionado");
                    AtualizarCalculoImpostos();
				}
			}
		}
		
		/// <summary>
		/// Looks up the CNAE among the unit's registered activities using the current unit, and the
		/// first matching row supplies the description. If UnidadeOrganizacionalId is still empty,
		/// no description is found. The municipal taxation data is refreshed afterwards.
		/// </summary>
		[DisplayName("Código CNAE")]
		public int CodigoCnae
		{
			get { return _codigoCnae; }
			set
			{
				if(!_codigoCnae.Equals(value))
				{
					_codigoCnae = value;

				    PrincipalLibrary.UnidadesOrganizacionais.EmpresaCnae.EmpresaCnaeViewListInfo empresaCnaeViewList = 
                        PrincipalLibrary.UnidadesOrganizacionais.EmpresaCnae.EmpresaCnaeViewListInfo.GetByCodigoCnae(_codigoCnae, _unidadeOrganizacionalId);
                    // Only the first row is used; with no rows the previous description stays.
                    if (empresaCnaeViewList.Count > 0)
                    {
                        CodigoCnaeDescricao = empresaCnaeViewList[0].CodigoCnaeDescricao;
                    }
                

					PropertyHasChanged("CodigoCnae");
                    AtualizarDadosCodigoTributacaoMunicipio();
				}
			}
		}
		
		/// <summary>
		/// Unlike most strings here, the value isn't trimmed. The refresh may replace it with the
		/// matching service's code text and then recalculates, and this setter recalculates once
		/// more afterwards.
		/// </summary>
		[DisplayName("Código Tributação Município")]
		public string CodigoTributacaoMunicipio
		{
			get { return _codigoTributacaoMunicipio; }
			set
			{
				if(!_codigoTributacaoMunicipio.Equals(value))
				{
					_codigoTributacaoMunicipio = value;
					PropertyHasChanged("CodigoTributacaoMunicipio");
                    AtualizarDadosCodigoTributacaoMunicipio();
                    AtualizarCalculoImpostos();
				}
			}
		}
		
		/// <summary>
		/// Read-only; DefinirDadosCodigoTributacaoMunicipio writes it from the chosen CNAE service.
		/// </summary>
		[DisplayName("Código Item Lista Serviço")]
		public string CodigoItemListaServico
		{
			get { return _codigoItemListaServico; }
		}
		
		/// <summary>
		/// Discriminacao, Descricao, DescricaoAdicional and MensagemRetorno keep surrounding
		/// whitespace, because their setters don't trim.
		/// </summary>
		[DisplayName("Discriminação")]
		public string Discriminacao
		{
			get { return _discriminacao; }
			set
			{
				if (value == null) value = string.Empty;
				if(!_discriminacao.Equals(value))
				{
					_discriminacao = value;
					PropertyHasChanged("Discriminacao");
				}
			}
		}
		
		/// <summary>
		/// Required and limited to 2000 characters. DescricaoDataRule also caps its length plus
		/// DescricaoAdicional at 2000.
		/// </summary>
		[DisplayName("Descrição")]
		public string Descricao
		{
			get { return _descricao; }
			set
			{
				if (value == null) value = string.Empty;
				if(!_descricao.Equals(value))
				{
					_descricao = value;
					PropertyHasChanged("Descricao");
				}
			}
		}
		
		[DisplayName("Descrição Adicional")]
		public string DescricaoAdicional
		{
			get { return _descricaoAdicional; }
			set
			{
				if (value == null) value = string.Empty;
				if(!_descricaoAdicional.Equals(value))
				{
					_descricaoAdicional = value;
					PropertyHasChanged("DescricaoAdicional");
				}
			}
		}
		
		[DisplayName("Serviço Código Município")]
		public int ServicoCodigoMunicipio
		{
			get { return _servicoCodigoMunicipio; }
			set
			{
				if(!_servicoCodigoMunicipio.Equals(value))
				{
					_servicoCodigoMunicipio = value;
					PropertyHasChanged("ServicoCodigoMunicipio");
				}
			}
		}
		
		/// <summary>
		/// Once both the municipality name and the UF are filled, AtualizarCodigoMunicipio looks up
		/// the IBGE code. It runs before the change is announced, so ServicoCodigoMunicipio is
		/// already current when the rules recheck.
		/// </summary>
		[DisplayName("Serviço Município")]
		public string ServicoMunicipio
		{
			get { return _servicoMunicipio; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_servicoMunicipio.Equals(value))
				{
					_servicoMunicipio = value;
                    AtualizarCodigoMunicipio();
					PropertyHasChanged("ServicoMunicipio");
				}
			}
		}
		
		[DisplayName("Serviço UF")]
		public string ServicoUf
		{
			get { return _servicoUf; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_servicoUf.Equals(value))
				{
					_servicoUf = value;
                    AtualizarCodigoMunicipio();
					PropertyHasChanged("ServicoUf");
				}
			}
		}
		
		/// <summary>
		/// The value is compared after formatting, so an input whose formatted form equals the
		/// stored value counts as no change.
		/// </summary>
		[DisplayName("Prestador CNPJ")]
		public string PrestadorCnpj
		{
			get { return _prestadorCnpj; }
			set
			{
				if (value == null) value = string.Empty;
				value = FormatHelpers.FormatarCpfCnpj(value);

				if(!_prestadorCnpj.Equals(value))
				{
					_prestadorCnpj = value;
					PropertyHasChanged("PrestadorCnpj");
				}
			}
		}
		
		[DisplayName("Prestador Inscrição Municipal")]
		public string PrestadorInscricaoMunicipal
		{
			get { return _prestadorInscricaoMunicipal; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_prestadorInscricaoMunicipal.Equals(value))
				{
					_prestadorInscricaoMunicipal = value;
					PropertyHasChanged("PrestadorInscricaoMunicipal");
				}
			}
		}
		
		[DisplayName("Prestador Nome Fantasia")]
		public string PrestadorNomeFantasia
		{
			get { return _prestadorNomeFantasia; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_prestadorNomeFantasia.Equals(value))
				{
					_prestadorNomeFantasia = value;
					PropertyHasChanged("PrestadorNomeFantasia");
				}
			}
		}
		
		[DisplayName("Prestador Razão Social")]
		public string PrestadorRazaoSocial
		{
			get { return _prestadorRazaoSocial; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_prestadorRazaoSocial.Equals(value))
				{
					_prestadorRazaoSocial = value;
					PropertyHasChanged("PrestadorRazaoSocial");
				}
			}
		}
		
		[DisplayName("Prestador Endereço")]
		public string PrestadorEndereco
		{
			get { return _prestadorEndereco; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_prestadorEndereco.Equals(value))
				{
					_prestadorEndereco = value;
					PropertyHasChanged("PrestadorEndereco");
				}
			}
		}
		
		[DisplayName("Prestador Número")]
		public string PrestadorNumero
		{
			get { return _prestadorNumero; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_prestadorNumero.Equals(value))
				{
					_prestadorNumero = value;
					PropertyHasChanged("PrestadorNumero");
				}
			}
		}
		
		[DisplayName("Prestador Complemento")]
		public string PrestadorComplemento
		{
			get { return _prestadorComplemento; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_prestadorComplemento.Equals(value))
				{
					_prestadorComplemento = value;
					PropertyHasChanged("PrestadorComplemento");
				}
			}
		}
		
		[DisplayName("Prestador Bairro")]
		public string PrestadorBairro
		{
			get { return _prestadorBairro; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_prestadorBairro.Equals(value))
				{
					_prestadorBairro = value;
					PropertyHasChanged("PrestadorBairro");
				}
			}
		}
		
		[DisplayName("Prestador Município")]
		public string PrestadorMunicipio
		{
			get { return _prestadorMunicipio; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_prestadorMunicipio.Equals(value))
				{
					_prestadorMunicipio = value;
					PropertyHasChanged("PrestadorMunicipio");
				}
			}
		}
		
		[DisplayName("Prestador Código Município")]
		public int PrestadorCodigoMunicipio
		{
			get { return _prestadorCodigoMunicipio; }
			set
			{
				if(!_prestadorCodigoMunicipio.Equals(value))
				{
					_prestadorCodigoMunicipio = value;
					PropertyHasChanged("PrestadorCodigoMunicipio");
				}
			}
		}
		
		[DisplayName("Prestador CEP")]
		public string PrestadorCep
		{
			get { return _prestadorCep; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_prestadorCep.Equals(value))
				{
					_prestadorCep = value;
					PropertyHasChanged("PrestadorCep");
				}
			}
		}
		
		[DisplayName("Prestador UF")]
		public string PrestadorUf
		{
			get { return _prestadorUf; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_prestadorUf.Equals(value))
				{
					_prestadorUf = value;
					PropertyHasChanged("PrestadorUf");
				}
			}
		}
		
		[DisplayName("Prestador Email")]
		public string PrestadorEmail
		{
			get { return _prestadorEmail; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_prestadorEmail.Equals(value))
				{
					_prestadorEmail = value;
					PropertyHasChanged("PrestadorEmail");
				}
			}
		}
		
		[DisplayName("Prestador Telefone")]
		public string PrestadorTelefone
		{
			get { return _prestadorTelefone; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_prestadorTelefone.Equals(value))
				{
					_prestadorTelefone = value;
					PropertyHasChanged("PrestadorTelefone");
				}
			}
		}

		/// <summary>
		/// Formatted like PrestadorCnpj. A change triggers recalculation, which only computes once
		/// this value is non-empty.
		/// </summary>
		[NotNotifyPropertyChange]
		public string TomadorCpfCnpj
		{
			get { return _tomadorCpfCnpj; }
			set
			{
				if (value == null) value = string.Empty;
				value = FormatHelpers.FormatarCpfCnpj(value);

				if(!_tomadorCpfCnpj.Equals(value))
				{
					_tomadorCpfCnpj = value;
					PropertyHasChanged("TomadorCpfCnpj");
				    AtualizarCalculoImpostos();
				}
			}
		}

        /// <summary>
        /// Formats again on each read, which also covers values FetchObject loaded straight from
        /// the column.
        /// </summary>
        [DisplayName("Tomador CPF/CNPJ")]
        public string TomadorCpfCnpjFormatado
        {
            get { return FormatHelpers.FormatarCpfCnpj(_tomadorCpfCnpj); }
        }

        /// <summary>
        /// Counts digits after removing the mask: 11 gives CPF, 14 gives CNPJ, and anything else,
        /// including empty, gives NA. Only CNPJ takers go through IRRF and PCC retention.
        /// </summary>
        [DisplayName("Tomador Tipo Cadastro")]
        public TipoCadastroEnum TomadorTipoCadastro
        {
            get
            {
                switch (MaskedString.RemoveMask(_tomadorCpfCnpj).Length)
                {
                    case 11:
                        return TipoCadastroEnum.CPF;
                    case 14:
                        return TipoCadastroEnum.CNPJ;
                    default:
                        return TipoCadastroEnum.NA;
                }
            }
        }

		[DisplayName("Tomador Inscrição Municipal")]
		public string TomadorInscricaoMunicipal
		{
			get { return _tomadorInscricaoMunicipal; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_tomadorInscricaoMunicipal.Equals(value))
				{
					_tomadorInscricaoMunicipal = value;
					PropertyHasChanged("TomadorInscricaoMunicipal");
				}
			}
		}
		
		[DisplayName("Tomador Razão Social")]
		public string TomadorRazaoSocial
		{
			get { return _tomadorRazaoSocial; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_tomadorRazaoSocial.Equals(value))
				{
					_tomadorRazaoSocial = value;
					PropertyHasChanged("TomadorRazaoSocial");
				}
			}
		}
		
		[DisplayName("Tomador Endereço")]
		public string TomadorEndereco
		{
			get { return _tomadorEndereco; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_tomadorEndereco.Equals(value))
				{
					_tomadorEndereco = value;
					PropertyHasChanged("TomadorEndereco");
				}
			}
		}
		
		[DisplayName("Tomador Número")]
		public string TomadorNumero
		{
			get { return _tomadorNumero; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_tomadorNumero.Equals(value))
				{
					_tomadorNumero = value;
					PropertyHasChanged("TomadorNumero");
				}
			}
		}
		
		[DisplayName("Tomador Complemento")]
		public string TomadorComplemento
		{
			get { return _tomadorComplemento; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_tomadorComplemento.Equals(value))
				{
					_tomadorComplemento = value;
					PropertyHasChanged("TomadorComplemento");
				}
			}
		}
		
		[DisplayName("Tomador Bairro")]
		public string TomadorBairro
		{
			get { return _tomadorBairro; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_tomadorBairro.Equals(value))
				{
					_tomadorBairro = value;
					PropertyHasChanged("TomadorBairro");
				}
			}
		}
		
		[DisplayName("Tomador Município")]
		public string TomadorMunicipio
		{
			get { return _tomadorMunicipio; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_tomadorMunicipio.Equals(value))
				{
					_tomadorMunicipio = value;
					PropertyHasChanged("TomadorMunicipio");
				}
			}
		}
		
		[DisplayName("Tomador UF")]
		public string TomadorUf
		{
			get { return _tomadorUf; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_tomadorUf.Equals(value))
				{
					_tomadorUf = value;
					PropertyHasChanged("TomadorUf");
				}
			}
		}
		
		[DisplayName("Tomador Código Município")]
		public int TomadorCodigoMunicipio
		{
			get { return _tomadorCodigoMunicipio; }
			set
			{
				if(!_tomadorCodigoMunicipio.Equals(value))
				{
					_tomadorCodigoMunicipio = value;
					PropertyHasChanged("TomadorCodigoMunicipio");
				}
			}
		}
		
		[DisplayName("Tomador CEP")]
		public int TomadorCep
		{
			get { return _tomadorCep; }
			set
			{
				if(!_tomadorCep.Equals(value))
				{
					_tomadorCep = value;
					PropertyHasChanged("TomadorCep");
				}
			}
		}
		
		[DisplayName("Tomador Email")]
		public string TomadorEmail
		{
			get { return _tomadorEmail; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_tomadorEmail.Equals(value))
				{
					_tomadorEmail = value;
					PropertyHasChanged("TomadorEmail");
				}
			}
		}
		
		[NotNotifyPropertyChange]
		public string TomadorTelefone
		{
			get { return _tomadorTelefone; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_tomadorTelefone.Equals(value))
				{
					_tomadorTelefone = value;
					PropertyHasChanged("TomadorTelefone");
				}
			}
		}

		/// <summary>
		/// Strips formatting and passes the digits to MaskedString.RenderMask with four masks, for
		/// 10, 11, 8 and 9 digits.
		/// </summary>
		[DisplayName("Tomador Telefone")]
		public string TomadorTelefoneFormatado
		{
			get
			{
				return MaskedString.RenderMask(MaskedString.RemoveMask(_tomadorTelefone),
				                               "(##)####-####",
				                               "(##)#####-####",
				                               "####-####",
				                               "#####-####");
			}
		}
		
		/// <summary>
		/// ValidarDadosContatoParaEmissaoNfse copies these flags from the contact's fiscal data.
		/// CalcularRetencaoImpostos reads them on its next run.
		/// </summary>
		[DisplayName("Tomador Retém ISS")]
		public bool TomadorRetemISS
		{
			get { return _tomadorRetemISS; }
			set
			{
				if(!_tomadorRetemISS.Equals(value))
				{
					_tomadorRetemISS = value;
					PropertyHasChanged("TomadorRetemISS");
				    // Não chamar atualização de cálculo ao alterar o status do TomadorRetemIR / RetemISS / RetemPCC
				}
			}
		}		
		
		[DisplayName("Tomador Retém IR")]
		public bool TomadorRetemIR
		{
			get { return _tomadorRetemIR; }
			set
			{
				if(!_tomadorRetemIR.Equals(value))
				{
					_tomadorRetemIR = value;
					PropertyHasChanged("TomadorRetemIR");
				    // Não chamar atualização de cálculo ao alterar o status do TomadorRetemIR / RetemISS / RetemPCC
				}
			}
		}		
		
		[DisplayName("Tomador Retém PCC")]
		public bool TomadorRetemPCC
		{
			get { return _tomadorRetemPCC; }
			set
			{
				if(!_tomadorRetemPCC.Equals(value))
				{
					_tomadorRetemPCC = value;
					PropertyHasChanged("TomadorRetemPCC");
				    // Não chamar atualização de cálculo ao alterar o status do TomadorRetemIR / RetemISS / RetemPCC
				}
			}
		}

		[DisplayName("Intermediário Razão Social")]
		public string IntermediarioRazaoSocial
		{
			get { return _intermediarioRazaoSocial; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_intermediarioRazaoSocial.Equals(value))
				{
					_intermediarioRazaoSocial = value;
					PropertyHasChanged("IntermediarioRazaoSocial");
				}
			}
		}
		
		[DisplayName("Intermediário CPF/CNPJ")]
		public string IntermediarioCpfCnpj
		{
			get { return _intermediarioCpfCnpj; }
			set
			{
				if (value == null) value = string.Empty;
				value = FormatHelpers.FormatarCpfCnpj(value);

				if(!_intermediarioCpfCnpj.Equals(value))
				{
					_intermediarioCpfCnpj = value;
					PropertyHasChanged("IntermediarioCpfCnpj");
				}
			}
		}
		
		[DisplayName("Intermediário Inscrição Municipal")]
		public string IntermediarioInscricaoMunicipal
		{
			get { return _intermediarioInscricaoMunicipal; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_intermediarioInscricaoMunicipal.Equals(value))
				{
					_intermediarioInscricaoMunicipal = value;
					PropertyHasChanged("IntermediarioInscricaoMunicipal");
				}
			}
		}
		
		[DisplayName("Construção Civil Código Obra")]
		public string ConstrucaoCivilCodigoObra
		{
			get { return _construcaoCivilCodigoObra; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_construcaoCivilCodigoObra.Equals(value))
				{
					_construcaoCivilCodigoObra = value;
					PropertyHasChanged("ConstrucaoCivilCodigoObra");
				}
			}
		}
		
		[DisplayName("Construção Civil Art")]
		public string ConstrucaoCivilArt
		{
			get { return _construcaoCivilArt; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_construcaoCivilArt.Equals(value))
				{
					_construcaoCivilArt = value;
					PropertyHasChanged("ConstrucaoCivilArt");
				}
			}
		}
		
		[DisplayName("Mensagem Retorno")]
		public string MensagemRetorno
		{
			get { return _mensagemRetorno; }
			set
			{
				if (value == null) value = string.Empty;
				if(!_mensagemRetorno.Equals(value))
				{
					_mensagemRetorno = value;
					PropertyHasChanged("MensagemRetorno");
				}
			}
		}
		
		[NotNotifyPropertyChange]
		public string XmlEspelho
		{
			get { return _xmlEspelho; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_xmlEspelho.Equals(value))
				{
					_xmlEspelho = value;
					PropertyHasChanged("XmlEspelho");
				}
			}
		}
		
		/// <summary>
		/// Once the status is Aceito, the only allowed change is to Cancelado, and any other target
		/// throws before the field changes. Assigning the same status passes, because the equality
		/// check comes first. Other statuses can change freely.
		/// </summary>
		[NotNotifyPropertyChange]
		public NfseStatusRegistro StatusRegistro
		{
			get { return _statusRegistro; }
			set
			{
				if(!_statusRegistro.Equals(value))
				{
                   if(_statusRegistro == NfseStatusRegistro.Aceito &&
                      value != NfseStatusRegistro.Cancelado) 
                        throw new Exception(string.Format("Uma nota Aceita não pode ser alterada para o status {0}", value.ToString()));

					_statusRegistro = value;
					PropertyHasChanged("StatusRegistro");
				}
			}
		}

        /// <summary>
        /// Display name for the status key, taken from NfseStatusRegistroListValue.
        /// </summary>
        [DisplayName("Status Registro")]
        public string StatusRegistroString
        {
            get { return NfseStatusRegistroListValue.GetName(_statusRegistro); }
        }

        [DisplayName("NFSe Importada")]
        public bool NfseImportada
        {
            get { return _nfseImportada; }
            set
            {
                if (!_nfseImportada.Equals(value))
                {
                    _nfseImportada = value;
                    PropertyHasChanged("NfseImportada");
                }
            }
        }

        [DisplayName("Lote Nº")]
		public int RpsLoteNr
		{
			get { return _rpsLoteNr; }
			set
			{
				if(!_rpsLoteNr.Equals(value))
				{
					_rpsLoteNr = value;
					PropertyHasChanged("RpsLoteNr");
				}
			}
		}
		
		[DisplayName("RPS Impresso")]
		public bool RpsImpresso
		{
			get { return _rpsImpresso; }
			set
			{
				if(!_rpsImpresso.Equals(value))
				{
					_rpsImpresso = value;
					PropertyHasChanged("RpsImpresso");
				}
			}
		}

		/// <summary>
		/// Falls back to the numeric code as text when no description is stored. The setter trims
		/// and cuts the text to 300 characters.
		/// </summary>
		[NotNotifyPropertyChange]
		public string CodigoCnaeDescricao
		{
			get
			{
				if (String.IsNullOrEmpty(_codigoCnaeDescricao))
					return _codigoCnae.ToString();

				return _codigoCnaeDescricao;
			}
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();

			    if(value.Length > 300)
					value = value.Substring(0,300);

				if (!_codigoCnaeDescricao.Equals(value))
				{
					_codigoCnaeDescricao = value;
					PropertyHasChanged("CodigoCnaeDescricao");
				}
			}
		}
		
		[NotNotifyPropertyChange]
		public string CodigoTributacaoMunicipioDescricao
		{
			get { return _codigoTributacaoMunicipioDescricao; }
		}
		
		[NotNotifyPropertyChange]
		public string CodigoItemListaServicoDescricao
		{
			get { return _codigoItemListaServicoDescricao; }
		}
		
		[NotNotifyPropertyChange]
		public string NaturezaOperacaoDescricao
		{
			get { return _naturezaOperacaoDescricao; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();

			    if(value.Length > 300)
					value = value.Substring(0,300);

				if (!_naturezaOperacaoDescricao.Equals(value))
				{
					_naturezaOperacaoDescricao = value;
					PropertyHasChanged("NaturezaOperacaoDescricao");
				}
			}
		}
		
		/// <summary>
		/// The getter shows "(NÃO APLICÁVEL)" when empty, but the field stays empty, and the empty
		/// value is what gets saved.
		/// </summary>
		[NotNotifyPropertyChange]
		public string RegimeEspecialTributacaoDescricao
		{
			get 
            {
                if (String.IsNullOrEmpty(_regimeEspecialTributacaoDescricao))
                    return "(NÃO APLICÁVEL)"; 

                return _regimeEspecialTributacaoDescricao; 
            }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();

			    if(value.Length > 300)
					value = value.Substring(0,300);

				if (!_regimeEspecialTributacaoDescricao.Equals(value))
				{
					_regimeEspecialTributacaoDescricao = value;
					PropertyHasChanged("RegimeEspecialTributacaoDescricao");
				}
			}
		}

		/// <summary>
		/// Read-only; set by fetch or by DefinirDadosCodigoTributacaoMunicipio.
		/// </summary>
		[DisplayName("Serviço CNAE Retém PCC")]
        public bool ServicoCnaeRetemPCC
        {
            get { return _servicoCnaeRetemPCC; }
        }

		[DisplayName("Serviço CNAE Retém IR")]
        public bool ServicoCnaeRetemIR
        {
            get { return _servicoCnaeRetemIR; }
        }

		[NotNotifyPropertyChange] 
        public FiscalLibrary.NotaFiscal.Retencoes.NfseBaseRetencaoViewListInfo NfseBaseRetencaoViewListInfo
        {
            get { return _nfseBaseRetencaoViewListInfo; }
        }

        public string NfseBaseRetencaoPorNfse
        {
            get { return _nfseBaseRetencaoPorNfse; }
        }

        public string NfseBaseRetencaoPorRps
        {
            get { return _nfseBaseRetencaoPorRps; }
        }		

        public string NfseNumeroPedidosVinculados
        {
            get { return _nfseNumeroPedidosVinculados;  }
        }

        /// <summary>
        /// False while the list is not loaded or has no rows.
        /// </summary>
        public bool ExisteNfseBaseRetencao
        {
            get { return (_nfseBaseRetencaoViewListInfo != null && _nfseBaseRetencaoViewListInfo.Count > 0); }
        }

        /// <summary>
        /// True when any linked retention row has a provider CNPJ string different from this
        /// note's; a null or empty list gives false. The comparison is exact string equality, so
        /// formatting differences also count. AtualizarNfseBaseRetencaoViewListInfo uses it to
        /// choose the summary layout.
        /// </summary>
        public bool BaseRetencaoTemUnidadesDiferentes
        {
            get 
            { 
                if(_nfseBaseRetencaoViewListInfo == null)
                    return false;
              
                foreach(FiscalLibrary.NotaFiscal.Retencoes.NfseBaseRetencaoViewChildInfo itemInfo in _nfseBaseRetencaoViewListInfo)
                {
                    if(_prestadorCnpj != itemInfo.PrestadorCnpj)
                    {
                        return true;
                    }                
                }

                return false;
            }
        }

		/// <summary>
		/// Read-only; only fetch, insert and update assign it.
		/// </summary>
		[NotNotifyPropertyChange]
		public byte[] RegistroVersao
		{
			get { return _registroVersao; }
		}

		public string RpsCodigoVerificacao
		{
			get { return _rpsCodigoVerificacao; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
				if(!_rpsCodigoVerificacao.Equals(value))
				{
					_rpsCodigoVerificacao = value;
					PropertyHasChanged("RpsCodigoVerificacao");
				}
			}
		}
		
		[DisplayName("Data de importação")]
		public System.DateTime NfseImportadaDataHora
		{
			get { return _nfseImportadaDataHora.Date; }
			set
			{
				if (!_nfseImportadaDataHora.Date.Equals(value))
				{
					_nfseImportadaDataHora = new SmartDate(value);
					PropertyHasChanged("NfseImportadaDataHora");
				}
			}
		}

		/// <summary>
		/// Unparsable text is dropped, and valid text goes through NfseImportadaDataHora.
		/// </summary>
		[NotNotifyPropertyChange]
		public string NfseImportadaDataHoraString
		{
			get { return _nfseImportadaDataHora.Text; }
			set
			{
				if (value == null) value = string.Empty;
				value = value.Trim();
                DateTime data;
                if (DateTime.TryParse(value, out data))
				{
                    if (!_nfseImportadaDataHora.Date.Equals(data))
                    {
                        NfseImportadaDataHora = data;
                        PropertyHasChanged("NfseImportadaDataHora");
                    }
				}
			}
		}


				
        #region [ .get chamadas na criação da NF ]
        /// <summary>
        /// Works out to the withheld amounts plus the conditional discount minus deductions. For
        /// example, a base of 850.00 and a net of 700.00 give 150.00.
        /// </summary>
        public decimal ValorRetencoes
        {
            get { return _baseCalculo - _valorLiquidoNfse; }
        }

        #endregion

        /// <summary>
        /// CSLA uses this value as the object's identity for equality.
        /// </summary>
        protected override object GetIdValue()
		{
			return _id;
		}
		
		/// <summary>
		/// Raised at the end of CalcularRetencaoImpostos for CNPJ takers, after IRRF and PCC are
		/// computed. NonSerialized on the backing field keeps subscribers out of serialization.
		/// </summary>
		public delegate void NfseRecalculadaDelegate();
		[field:NonSerialized]
		public event NfseRecalculadaDelegate NfseRecalculada;

		private void AddCustomRules()
		{
		}

		/// <summary>
		/// Registers type-wide rules. Each AddDependantProperty pair, with true meaning both
		/// directions, makes a change on one property recheck the other. That keeps the DateTime,
		/// string and nullable views of each date validated together.
		/// </summary>
		private void AddCommonRules()
		{
			ValidationRules.AddRule(Csla.Validation.CommonRules.GuidRequired, "UnidadeOrganizacionalId");
			ValidationRules.AddRule(Csla.Validation.CommonRules.GuidRequired, "ContatoId");
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("NfseNumero", 15));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("NfseNumeroAbreviado", 15));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("NfseCodigoVerificacao", 255));
			ValidationRules.AddDependantProperty("NfseDataEmissao", "NfseDataEmissaoString", true);
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("NfseSubstituida", 15));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("OrgaoGeradorUf", 2));
			ValidationRules.AddDependantProperty("Competencia", "CompetenciaString", true);
			ValidationRules.AddDependantProperty("Competencia_Edit", "Competencia", true);
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("OutrasInformacoes", 255));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("RpsIdTag", 255));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("RpsSerie", 5));
			// The generated timestamp's text must not be empty.
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired,
				            "RpsGeradoDataHoraString");
			ValidationRules.AddDependantProperty("RpsGeradoDataHora", "RpsGeradoDataHoraString", true);
			ValidationRules.AddDependantProperty("RpsDataEmissao", "RpsDataEmissaoString", true);
			ValidationRules.AddDependantProperty("DataVencimento", "DataVencimentoString", true);
			ValidationRules.AddDependantProperty("DataVencimento_Edit", "DataVencimento", true);
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("RpsSubstituidoSerie", 5));
			// CodigoItemListaServico has no setter, so this rule passes only after
			// DefinirDadosCodigoTributacaoMunicipio or a fetch has filled it.
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired,
				            "CodigoItemListaServico");
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("CodigoItemListaServico", 5));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired,
				            "CodigoTributacaoMunicipio");
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("CodigoTributacaoMunicipio", 30));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired,
				            "Descricao");
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("Descricao", 2000));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired,
				            "ServicoMunicipio", "O Município da prestação do serviço deve ser informado");
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("ServicoMunicipio", 72));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired,
				            "ServicoUf", "A UF da prestação do serviço deve ser informada");
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("ServicoUf", 2));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired,
				            "PrestadorCnpj");
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("PrestadorCnpj", 18));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired,
				            "PrestadorInscricaoMunicipal");
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("PrestadorInscricaoMunicipal", 15));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired,
				            "PrestadorRazaoSocial");
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("PrestadorRazaoSocial", 100));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("PrestadorEndereco", 72));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("PrestadorNumero", 50));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("PrestadorComplemento", 72));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("PrestadorBairro", 72));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("PrestadorMunicipio", 72));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("PrestadorCep", 9));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("PrestadorUf", 2));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("PrestadorEmail", 255));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("PrestadorTelefone", 14));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired,
				            "TomadorCpfCnpj");
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("TomadorCpfCnpj", 18));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("TomadorInscricaoMunicipal", 15));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired,
				            "TomadorRazaoSocial");
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("TomadorRazaoSocial", 115));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired,
				            "TomadorEndereco");
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("TomadorEndereco", 125));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("TomadorNumero", 10));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("TomadorComplemento", 60));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired,
				            "TomadorBairro");
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("TomadorBairro", 60));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired,
				            "TomadorMunicipio");
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("TomadorMunicipio", 72));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringRequired,
				            "TomadorUf");
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("TomadorUf", 2));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("TomadorEmail", 80));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("TomadorTelefone", 11));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("IntermediarioRazaoSocial", 115));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("IntermediarioCpfCnpj", 18));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("IntermediarioInscricaoMunicipal", 15));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("ConstrucaoCivilCodigoObra", 15));
			ValidationRules.AddRule(Csla.Validation.CommonRules.StringMaxLength,
				new CommonRules.MaxLengthRuleArgs("ConstrucaoCivilArt", 15));
			// A minimum of 0.01 rejects zero and negative service values.
			ValidationRules.AddRule(Csla.Validation.CommonRules.DecimalMinValue,
				new CommonRules.DecimalMinValueRuleArgs("ValorServicos", 0.01m, "O valor de serviços deve ser maior que zero."));
			// Must be at least 1, which AtualizarCodigoMunicipio normally supplies from
			// ServicoMunicipio and ServicoUf.
			ValidationRules.AddRule(Csla.Validation.CommonRules.IntegerMinValue,
				new CommonRules.IntegerMinValueRuleArgs("ServicoCodigoMunicipio", 1, "O Código do Município da prestação do serviço deve ser informado"));
			// The 1753 to 9999 bounds match the range of SQL Server's datetime type.
			ValidationRules.AddRule(Csla.Validation.CommonRules.MinValue<DateTime>,
				            new CommonRules.MinValueRuleArgs<DateTime>("DataVencimento_Edit", new DateTime(1753, 01, 01), "A data de vencimento deve ser maior que 01/01/1753"));
			ValidationRules.AddRule(Csla.Validation.CommonRules.MaxValue<DateTime>,
				            new CommonRules.MaxValueRuleArgs<DateTime>("DataVencimento_Edit", new DateTime(9999, 12, 31), "A data de vencimento deve ser menor que 31/12/9999"));
			ValidationRules.AddRule(Csla.Validation.CommonRules.MinValue<DateTime>,
				            new CommonRules.MinValueRuleArgs<DateTime>("Competencia_Edit", new DateTime(1753, 01, 01), "A data de competência deve ser maior que 01/01/1753"));
			ValidationRules.AddRule(Csla.Validation.CommonRules.MaxValue<DateTime>,
				            new CommonRules.MaxValueRuleArgs<DateTime>("Competencia_Edit", new DateTime(9999, 12, 31), "A data de competência deve ser menor que 31/12/9999"));
		}

		/// <summary>
		/// Shared rules go first, then AddCustomRules, which adds none.
		/// </summary>
		protected override void AddBusinessRules()
		{
			AddCommonRules();
			AddCustomRules();
		}

		/// <summary>
		/// These rules use private methods that read this object's fields, so they are attached per
		/// instance.
		/// </summary>
		protected override void AddInstanceBusinessRules()
		{
			ValidationRules.AddInstanceRule(CompetenciaDataRule, "Competencia_Edit");
			ValidationRules.AddInstanceRule(DescricaoDataRule, "Descricao");
			ValidationRules.AddInstanceRule(DataVencimentoDataRule, "DataVencimento_Edit");
		}

		/// <summary>
		/// Sums both lengths: 1500 plus 600 is 2100, which fails with a message quoting 2100.
		/// Descricao's own 2000 limit is a separate rule.
		/// </summary>
		private bool DescricaoDataRule(object target, Csla.Validation.RuleArgs e)
		{
		    int total = (Descricao.Length + DescricaoAdicional.Length);
			if (total > 2000)
			{
				e.Description = string.Format("O número de caracteres da Descrição somado " +
											  "com a Descrição Adicional não pode ultrapassar 2000 caracteres. Atualmente é de: {0}",
											  total);
				return false;
			}

			return true;
		}

        /// <summary>
        /// An empty SmartDate renders as an empty string, so this fails only for an empty due date.
        /// </summary>
        private bool DataVencimentoDataRule(object target, Csla.Validation.RuleArgs e)
        {

            if (_dataVencimento.ToString() == string.Empty)
            {
                e.Description = "A data de vencimento deve ser informada";
                return false;
            }

            return true;
        }


        /// <summary>
        /// Atualiza os dados de Retenção IRRF, PCC, e Códigos IBGE do Tomador e Prestador
        /// </summary>
        public TalberiaCoreSF.Mensagem ValidarDadosContatoParaEmissaoNfse()
        {
            // Only notes still in Gerado status are touched. A missing contact or missing fiscal
            // data returns the initial Mensagem without changes. Otherwise the method copies the
            // contact into the taker fields, then checks combinations of ISS retention and
            // municipal registration, returning the first alert it finds.
            TalberiaCoreSF.Mensagem mensagemRetorno = new TalberiaCoreSF.Mensagem();
            if (_statusRegistro != NfseStatusRegistro.Gerado)
            {
                return mensagemRetorno;
            }

            PrincipalLibrary.Contatos.Contato contato;
            if (!PrincipalLibrary.Contatos.Contato.ObterPorCpfCnpj(TomadorCpfCnpj, out contato))
            {
                return mensagemRetorno;
            }


			FiscalLibrary.ContatosDadosFiscais.ContatoDadoFiscal contatoDadoFiscal;
            if (FiscalLibrary.ContatosDadosFiscais.ContatoDadoFiscal.TryGet(contato.Id, out contatoDadoFiscal).Sucesso == false)
            {
                return mensagemRetorno;
            }
            
            // These setters don't recalculate. IssRetido is also overwritten from TomadorRetemISS
            // by the next recalculation.
            TomadorRetemIR = contatoDadoFiscal.RetemIR;
            TomadorRetemISS = contatoDadoFiscal.RetemISS;
            TomadorRetemPCC = contatoDadoFiscal.RetemPCC;
            IssRetido = contatoDadoFiscal.RetemISS;            

            // Goes through the setter, so the unmasked value is reformatted. If it differs,
            // AtualizarCalculoImpostos runs with the retention flags just copied.
            TomadorCpfCnpj = MaskedString.RemoveMask(contato.CpfCnpj);
            TomadorRazaoSocial = contato.NomeRazaoSocial;
            TomadorInscricaoMunicipal = contato.InscricaoMunicipal;
			if (string.IsNullOrEmpty(contato.Cep))
			{
				TomadorCep = 0;
			}
			else
			{
				// Parses straight into the field and bypasses the setter, so no change is
				// announced. Int32.TryParse leaves 0 for text that doesn't parse, and the next
				// check reports that.
				Int32.TryParse(MaskedString.RemoveMask(contato.Cep),
							   out _tomadorCep);
			}
			// Returns before any address field is copied; the flags, document, name and
			// registration above have already changed.
			if(TomadorCep == 0)
            {
                mensagemRetorno = new TalberiaCoreSF.Mensagem(Mensagens.MensagemAlerta.NfseTomadorSemCep);
                return mensagemRetorno;
            }
            
			TomadorNumero = contato.Numero;
			TomadorEndereco = contato.Logradouro;
			TomadorComplemento = contato.Complemento;
			TomadorBairro = contato.Bairro;
			TomadorMunicipio = contato.Municipio;
			TomadorUf = contato.UF;
            TomadorTelefone = MaskedString.RemoveMask(contato.TelefoneCompleto1);
            TomadorEmail = contato.EmailParaNfse;

		    FiscalLibrary.UnidadesOrganizacionaisDadosFiscais.UnidadeOrganizacionalDadoFiscalViewListInfo
		    unidadeOrganizacionalDadosFiscaisInfo;
            // Prefers the IBGE code from the contact's fiscal data. Otherwise it resolves the code
            // from the contact's UF and municipality name, and alerts when that lookup fails.
            if(contatoDadoFiscal.MunicipioCodigoIBGE > 0)
            {
                TomadorCodigoMunicipio = contatoDadoFiscal.MunicipioCodigoIBGE;
            }
			else
            {
				FiscalLibrary.NotaFiscal.MunicipiosIBGE.MunicipioIBGE municipioIBGE;
				mensagemRetorno = FiscalLibrary.NotaFiscal.MunicipiosIBGE.MunicipioIBGE.TryGet(contato.UF,
                                                                         contato.Municipio,
				                                                         out municipioIBGE);
                if (!mensagemRetorno.Sucesso)
                {
                    mensagemRetorno = new TalberiaCoreSF.Mensagem(Mensagens.MensagemAlerta.NfseTomadorComCidadeUfInvalido);
                    return mensagemRetorno;
                }

				TomadorCodigoMunicipio = municipioIBGE.Codigo;
			}

            // Commits the edits made so far before the provider checks, so an alert returned below
            // leaves those changes applied.
            ApplyEdit();

            // Looks up the provider's fiscal data by CNPJ; anything other than exactly one match
            // ends with an error.
            FiscalLibrary.UnidadesOrganizacionaisDadosFiscais.UnidadeOrganizacionalDadoFiscalViewListInfo.TryGetByCpfCnpj(
                PrestadorCnpj, out unidadeOrganizacionalDadosFiscaisInfo);

            if (unidadeOrganizacionalDadosFiscaisInfo.Count != 1)
            {
                mensagemRetorno = new TalberiaCoreSF.Mensagem(Mensagens.MensagemErro.NaoCarregouPrestadorDoRPS);
                return mensagemRetorno;                
            }
            

            // A taker in another municipality who retains ISS, where the provider's settings
            // require it, must have a municipal registration.
            if(unidadeOrganizacionalDadosFiscaisInfo[0].TomadorOutroMunicipioRetemISS && TomadorRetemISS &&
               TomadorCodigoMunicipio != unidadeOrganizacionalDadosFiscaisInfo[0].MunicipioCodigoIBGE)
            {
                if (string.IsNullOrEmpty(TomadorInscricaoMunicipal))
                {
                    mensagemRetorno = new TalberiaCoreSF.Mensagem(Mensagens.MensagemAlerta.NfseTomadorOutroMunicipioSemIM);
                    return mensagemRetorno;
                }
            }

            // For a legal-entity taker in the provider's own municipality, retaining ISS needs a
            // municipal registration. Not retaining is an alert when the provider's settings say
            // such takers must retain.
            if(contato.PessoaJuridica && 
               TomadorCodigoMunicipio == unidadeOrganizacionalDadosFiscaisInfo[0].MunicipioCodigoIBGE)
            {
                if(TomadorRetemISS && string.IsNullOrEmpty(TomadorInscricaoMunicipal))
                {
                    mensagemRetorno = new TalberiaCoreSF.Mensagem(Mensagens.MensagemAlerta.NfseInscricaoMunicipalTomadorNaoInformada);
                    return mensagemRetorno; 
                }

                if(unidadeOrganizacionalDadosFiscaisInfo[0].TomadorDoMunicipioRetemISS && !TomadorRetemISS)
                {
                    mensagemRetorno = new TalberiaCoreSF.Mensagem(Mensagens.MensagemAlerta.NfseTomadorDeveReterISS);
                    return mensagemRetorno;
                }
            }

            // An individual taker may retain ISS only when the provider permits it, and then a
            // municipal registration is also required.
            if(!contato.PessoaJuridica && TomadorRetemISS)
            {
                if (!unidadeOrganizacionalDadosFiscaisInfo[0].PessoaFisicaRetemISS)
                {
                    mensagemRetorno = new TalberiaCoreSF.Mensagem(Mensagens.MensagemAlerta.NfsePessoaFisicaNaoRetemIss);
                    return mensagemRetorno;
                }

                if (string.IsNullOrEmpty(TomadorInscricaoMunicipal))
                {
                    mensagemRetorno = new TalberiaCoreSF.Mensagem(Mensagens.MensagemAlerta.NfsePessoaFisicaSemIM);
                    return mensagemRetorno;
                }
            }

            return mensagemRetorno;
        }

        /// <summary>
        /// An empty competence date fails in every status, while the deadline and future-date
        /// checks run only while the note is Gerado. The deadline is the fifth business day counted
        /// from the first of the following month. If that month starts on a Wednesday, counting
        /// Wednesday, Thursday, Friday, Monday and Tuesday gives a Tuesday six days later. From the
        /// next day on, the competence is rejected.
        /// </summary>
        private bool CompetenciaDataRule(object target, Csla.Validation.RuleArgs e)
        {
			if(_competencia.ToString() == string.Empty)
			{
                e.Description = "A data da competência deve ser informada";
                return false;
			}

            if (_statusRegistro != NfseStatusRegistro.Gerado)
            {
               return true;
            }

		    DateTime dataLimite = new DateTime(Competencia.Year, Competencia.Month, 1);
            dataLimite = dataLimite.AddMonths(1);
            dataLimite = AdicionarDiasUteis(dataLimite, 5);
		    if(dataLimite < DateTime.Today)
		    {
		        e.Description = "A data da competência informada não é válida pois o recolhimento dos impostos para este mês de competência já foi feito.";
				return false;
		    }

		    if(Competencia.Date > DateTime.Today)
		    {
			    e.Description = "A data da competência não pode ser superior a data do dia da emissão.";
			    return false;
		    }

            return true;
        }

        /// <summary>
        /// Counts the start day if it's a weekday, then steps forward one day at a time, counting
        /// only weekdays, until the target is reached; holidays aren't considered. With 5, a
        /// Saturday start gives the following Friday and a Monday start gives the same week's
        /// Friday. With 0 or 1 on a weekday it returns the start day.
        /// </summary>
        private DateTime AdicionarDiasUteis(DateTime dataInicial, int numeroDiasUteis)
        {
            int contador = 0;
            DateTime dtRetorno = dataInicial;

	        if(dtRetorno.DayOfWeek != DayOfWeek.Sunday &&
	        	dtRetorno.DayOfWeek != DayOfWeek.Saturday)
	        {
	            contador++;
	        }

            while(contador < numeroDiasUteis)
            {
                dtRetorno = dtRetorno.AddDays(1);
                if(dtRetorno.DayOfWeek != DayOfWeek.Sunday &&
                    dtRetorno.DayOfWeek != DayOfWeek.Saturday)
                {
                    contador++;
                }
            }

            return dtRetorno;
        }
		#region .Verificações de Autorizações .
		#region CanGetObject

		/// <summary>
		/// Each authorization check asks whether the current CSLA principal holds one role name
		/// tied to the operation.
		/// </summary>
		public static bool CanGetObject()
		{
            return Csla.ApplicationContext.User.IsInRole("Financeiro_RpsGet");
		}

		#endregion

		#region CanUpdateObject

		public static bool CanUpdateObject()
		{
            return Csla.ApplicationContext.User.IsInRole("Financeiro_RpsUpdate");
		}

		#endregion

		#region CanDeleteObject

		public static bool CanDeleteObject()
		{
            return Csla.ApplicationContext.User.IsInRole("Financeiro_RpsDelete");
		}

		#endregion

		public static bool CanGerarRemessa()
		{
			return Csla.ApplicationContext.User.IsInRole("Financeiro_RpsGerarRemessa");
		}

		public static bool CanProcessarRetorno()
		{
			return Csla.ApplicationContext.User.IsInRole("Financeiro_RpsProcessarRetorno");
		}

        public static bool CanImportarNota()
        {
            return Csla.ApplicationContext.User.IsInRole("Financeiro_RpsImportarNota");
        }
        public static bool CanExportarNota()
        {
            return Csla.ApplicationContext.User.IsInRole("Financeiro_RpsExportarNota");
        }

        #region + Rps +

        public static bool CanRegistrarNota()
        {
            return Csla.ApplicationContext.User.IsInRole("Financeiro_RegistrarNota");
        }

        public static bool CanEmitirNota()
        {
            return Csla.ApplicationContext.User.IsInRole("Financeiro_EmitirNota");
        }
        public static bool CanCancelarNota()
        {
            return Csla.ApplicationContext.User.IsInRole("Financeiro_CancelarNota");
        }

        #endregion
		
		#endregion

		#endregion
		
		#region Factory Methods
	
		protected Nfse()
		{
			/* force use of factory methods */
		}

		/// <summary>
		/// DataPortal.Create runs DataPortal_Create locally, giving an object with default fields
		/// and rules already checked.
		/// </summary>
		public static Nfse New()
		{
			return DataPortal.Create<Nfse>();
		}


		public static Nfse Get(System.Guid id)
		{

			return DataPortal.Fetch<Nfse>(new Criteria(id));
		}		
		
		/// <summary>
		/// Fetches first and does nothing when no row was read. Otherwise it marks the object
		/// deleted and saves it, which routes to DataPortal_DeleteSelf.
		/// </summary>
		public static void Delete(System.Guid id)
		{
			var dataObject = Get(id);
			if (dataObject.HasData) 
			{
				dataObject.Delete();
				dataObject.ApplyEdit();
				dataObject.Save();
			}
		}
		
		#endregion

		#region Criteria

		/// <summary>
		/// Carries only the Id. DataPortal chooses the fetch and delete methods that take this
		/// type.
		/// </summary>
		[Serializable]
		protected class Criteria
		{
			public System.Guid Id;

			public Criteria(System.Guid id)
			{
				Id = id;
			}
		}

		#endregion
		
		#region DataAccess

		#region Create
		
		/// <summary>
		/// RunLocal keeps creation off the server. Only validation runs, so a new object's broken
		/// rules are known from the start.
		/// </summary>
		[RunLocal()]
		protected override void DataPortal_Create()
		{
			ValidationRules.CheckRules();
		}
		
		#endregion
		
		#region Fetch

		/// <summary>
		/// Failures to open are wrapped in DatabaseConnectionException, and the using block
		/// disposes the connection in either case.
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
		
		/// <summary>
		/// Fields are loaded first, then rules are checked against them, then the retention list
		/// and batch number are loaded, so the rules don't see those two. The connection string is
		/// kept for DataPortal_Update.
		/// </summary>
		private void ExecuteFetch(OtmSqlConnection cn, Criteria criteria)
		{

			using (var cm = cn.CreateCommand())
			{
				cm.CommandType = CommandType.StoredProcedure;
				cm.CommandText = "Fiscal_Nfse_Get";
				cm.Parameters.AddWithValue("@Id", criteria.Id);
				using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
				{
                    _databaseConnection = cn.ConnectionString;
					FetchObject(dr);
					ValidationRules.CheckRules();
					FetchChildren(dr);

				}
			}
		}
		
		/// <summary>
		/// Assigns fields directly rather than through setters, so loading runs no lookups or
		/// recalculation. When ReadData returns false nothing changes. Any read error is wrapped in
		/// DataReaderException.
		/// </summary>
		private void FetchObject(SafeDataReader dr)
		{
			if (!ReadData(dr))
				return;
				
			try
			{
				_id = dr.GetGuid("Id");
				_rpsLoteId = dr.GetGuid("RpsLoteId");
				_unidadeOrganizacionalId = dr.GetGuid("UnidadeOrganizacionalId");
				_contatoId = dr.GetGuid("ContatoId");
				_nfseNumero = dr.GetString("NfseNumero");
				_nfseNumeroAbreviado = dr.GetString("NfseNumeroAbreviado");
				_nfseCodigoVerificacao = dr.GetString("NfseCodigoVerificacao");
				_nfseDataEmissao = dr.GetSmartDate("NfseDataEmissao", this._nfseDataEmissao.EmptyIsMin, DateTimeKind.Local);
				_nfseSubstituida = dr.GetString("NfseSubstituida");
				_orgaoGeradorCodigoMunicipio = dr.GetInt32("OrgaoGeradorCodigoMunicipio");
				_orgaoGeradorUf = dr.GetString("OrgaoGeradorUf");
				_competencia = dr.GetSmartDate("Competencia", this._competencia.EmptyIsMin, DateTimeKind.Local);
				_outrasInformacoes = dr.GetString("OutrasInformacoes");
				_aliquotaIss = dr.GetDecimal("AliquotaIss");
				_aliquotaPis = dr.GetDecimal("AliquotaPis");
				_aliquotaCofins = dr.GetDecimal("AliquotaCofins");
				_aliquotaCsll = dr.GetDecimal("AliquotaCsll");
				_aliquotaIr = dr.GetDecimal("AliquotaIr");
				_rpsIdTag = dr.GetString("RpsIdTag");
				_rpsSerie = dr.GetString("RpsSerie");
				_rpsNumero = dr.GetInt32("RpsNumero");
				_rpsTipo = (RpsTipoEnum)dr.GetByte("RpsTipo");
				_rpsStatus = (RpsStatusEnum)dr.GetByte("RpsStatus");
				_rpsGeradoDataHora = dr.GetSmartDate("RpsGeradoDataHora", this._rpsGeradoDataHora.EmptyIsMin, DateTimeKind.Local);
				_rpsDataEmissao = dr.GetSmartDate("RpsDataEmissao", this._rpsDataEmissao.EmptyIsMin, DateTimeKind.Local);
				_dataVencimento = dr.GetSmartDate("DataVencimento", this._dataVencimento.EmptyIsMin, DateTimeKind.Local);
				_codigoNaturezaOperacao = dr.GetInt32("CodigoNaturezaOperacao");
				_codigoRegimeEspecialTributacao = dr.GetByte("CodigoRegimeEspecialTributacao");
				_optanteSimplesNacional = dr.GetBoolean("OptanteSimplesNacional");
				_incentivadorCultural = dr.GetBoolean("IncentivadorCultural");
				_rpsSubstituidoSerie = dr.GetString("RpsSubstituidoSerie");
				_rpsSubstituidoNumero = dr.GetInt32("RpsSubstituidoNumero");
				_rpsSubstituidoTipo = dr.GetByte("RpsSubstituidoTipo");
				_valorServicos = dr.GetDecimal("ValorServicos");
				_valorDeducoes = dr.GetDecimal("ValorDeducoes");
				_valorPis = dr.GetDecimal("ValorPis");
				_valorCofins = dr.GetDecimal("ValorCofins");
				_valorInss = dr.GetDecimal("ValorInss");
				_valorIr = dr.GetDecimal("ValorIr");
				_valorCsll = dr.GetDecimal("ValorCsll");
				_issRetido = dr.GetBoolean("IssRetido");
				_valorIss = dr.GetDecimal("ValorIss");
				_outrasRetencoes = dr.GetDecimal("OutrasRetencoes");
				_baseCalculo = dr.GetDecimal("BaseCalculo");
				_valorLiquidoNfse = dr.GetDecimal("ValorLiquidoNfse");
				_valorIssRetido = dr.GetDecimal("ValorIssRetido");
				_descontoCondicionado = dr.GetDecimal("DescontoCondicionado");
				_descontoIncondicionado = dr.GetDecimal("DescontoIncondicionado");
				_codigoCnae = dr.GetInt32("CodigoCnae");
				_codigoTributacaoMunicipio = dr.GetString("CodigoTributacaoMunicipio");
				_codigoItemListaServico = dr.GetString("CodigoItemListaServico");
				_discriminacao = dr.GetString("Discriminacao");
				_descricao = dr.GetString("Descricao");
				_descricaoAdicional = dr.GetString("DescricaoAdicional");
				_servicoCodigoMunicipio = dr.GetInt32("ServicoCodigoMunicipio");
				_servicoMunicipio = dr.GetString("ServicoMunicipio");
				_servicoUf = dr.GetString("ServicoUf");
				_prestadorCnpj = dr.GetString("PrestadorCnpj");
				_prestadorInscricaoMunicipal = dr.GetString("PrestadorInscricaoMunicipal");
				_prestadorNomeFantasia = dr.GetString("PrestadorNomeFantasia");
				_prestadorRazaoSocial = dr.GetString("PrestadorRazaoSocial");
				_prestadorEndereco = dr.GetString("PrestadorEndereco");
				_prestadorNumero = dr.GetString("PrestadorNumero");
				_prestadorComplemento = dr.GetString("PrestadorComplemento");
				_prestadorBairro = dr.GetString("PrestadorBairro");
				_prestadorMunicipio = dr.GetString("PrestadorMunicipio");
				_prestadorCodigoMunicipio = dr.GetInt32("PrestadorCodigoMunicipio");
				_prestadorCep = dr.GetString("PrestadorCep");
				_prestadorUf = dr.GetString("PrestadorUf");
				_prestadorEmail = dr.GetString("PrestadorEmail");
				_prestadorTelefone = dr.GetString("PrestadorTelefone");
				_tomadorCpfCnpj = dr.GetString("TomadorCpfCnpj");
				_tomadorInscricaoMunicipal = dr.GetString("TomadorInscricaoMunicipal");
				_tomadorRazaoSocial = dr.GetString("TomadorRazaoSocial");
				_tomadorEndereco = dr.GetString("TomadorEndereco");
				_tomadorNumero = dr.GetString("TomadorNumero");
				_tomadorComplemento = dr.GetString("TomadorComplemento");
				_tomadorBairro = dr.GetString("TomadorBairro");
				_tomadorMunicipio = dr.GetString("TomadorMunicipio");
				_tomadorUf = dr.GetString("TomadorUf");
				_tomadorCodigoMunicipio = dr.GetInt32("TomadorCodigoMunicipio");
				_tomadorCep = dr.GetInt32("TomadorCep");
				_tomadorEmail = dr.GetString("TomadorEmail");
				_tomadorTelefone = dr.GetString("TomadorTelefone");
				_tomadorRetemISS = dr.GetBoolean("TomadorRetemISS");
				_tomadorRetemIR = dr.GetBoolean("TomadorRetemIR");
				_tomadorRetemPCC = dr.GetBoolean("TomadorRetemPCC");
				_intermediarioRazaoSocial = dr.GetString("IntermediarioRazaoSocial");
				_intermediarioCpfCnpj = dr.GetString("IntermediarioCpfCnpj");
				_intermediarioInscricaoMunicipal = dr.GetString("IntermediarioInscricaoMunicipal");
				_construcaoCivilCodigoObra = dr.GetString("ConstrucaoCivilCodigoObra");
				_construcaoCivilArt = dr.GetString("ConstrucaoCivilArt");
				_mensagemRetorno = dr.GetString("MensagemRetorno");
				_xmlEspelho = dr.GetString("XmlEspelho");
				// Stored as a string key and converted by GetTipo; the insert and update write it
				// back with GetKey.
				_statusRegistro = NfseStatusRegistroListValue.GetTipo(dr.GetString("StatusRegistro"));
                _nfseImportada = dr.GetBoolean("NfseImportada");
				_rpsImpresso = dr.GetBoolean("RpsImpresso");
				_codigoCnaeDescricao = dr.GetString("CodigoCnaeDescricao");
				_codigoTributacaoMunicipioDescricao = dr.GetString("CodigoTributacaoMunicipioDescricao");
				_codigoItemListaServicoDescricao = dr.GetString("CodigoItemListaServicoDescricao");
				_naturezaOperacaoDescricao = dr.GetString("NaturezaOperacaoDescricao");
				_regimeEspecialTributacaoDescricao = dr.GetString("RegimeEspecialTributacaoDescricao");
				_servicoCnaeRetemPCC = dr.GetBoolean("ServicoCnaeRetemPCC");
                _servicoCnaeRetemIR = dr.GetBoolean("ServicoCnaeRetemIR");
				// Raw row-version bytes that ExecuteUpdate later sends as @RegistroVersao.
				_registroVersao = (byte[])dr["RegistroVersao"];
				_rpsCodigoVerificacao = dr.GetString("RpsCodigoVerificacao");
                _nfseImportadaDataHora = dr.GetSmartDate("NfseImportadaDataHora", this._nfseImportadaDataHora.EmptyIsMin, DateTimeKind.Local);
			}
			catch (Exception ex)
			{
				throw new DataReaderException(ex);
			}
		}
		
		/// <summary>
		/// Rebuilds the base-retention list and its summaries from the database, and resolves the
		/// batch number from RpsLoteId.
		/// </summary>
		private void FetchChildren(SafeDataReader dr)
		{
            AtualizarNfseBaseRetencaoViewListInfo();
			_rpsLoteNr = FiscalLibrary.NotaFiscal.Lotes.RpsLote.ObterNumeroLote(_rpsLoteId);
		}

		#endregion

		#region Insert

		/// <summary>
		/// Insert a new Fiscal_Nfse object in the database.
		/// </summary>
		protected override void DataPortal_Insert()
		{
			// Uses the principal connection list, and ExecuteInsert records that connection string
			// for later updates.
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
			using (var cm = cn.CreateCommand())
			{
				cm.CommandType = CommandType.StoredProcedure;
				cm.CommandText = "Fiscal_Nfse_Add";
				AddInsertParameters(cm);

			    // On SqlException, CheckDataBaseRules throws in both of its branches, so the
			    // output parameters below are read only after success.
			    try
			    {
			        cm.ExecuteNonQuery();
                    _databaseConnection = cn.ConnectionString;
			    }
			    catch (SqlException ex)
				{
					CheckDataBaseRules(ex);
				}

				// @RpsNumero and @RpsIdTag aren't among the insert inputs; the procedure's outputs
				// set them here, along with the new row version.
				_rpsNumero = (int) cm.Parameters["@NewRpsNumero"].Value;
				_rpsIdTag = (string) cm.Parameters["@NewRpsIdTag"].Value;
				_registroVersao = (byte[]) cm.Parameters["@NewRegistroVersao"].Value;
			}
		}

		/// <summary>
		/// RpsLoteId goes as DBNull when empty, and SmartDate.DBValue sends DBNull for empty dates.
		/// </summary>
		private void AddInsertParameters(OtmSqlCommand cm)
		{
			cm.Parameters.AddWithValue("@Id", _id);
			if (_rpsLoteId != System.Guid.Empty)
				cm.Parameters.AddWithValue("@RpsLoteId", _rpsLoteId);
			else
				cm.Parameters.Add("@RpsLoteId", SqlDbType.UniqueIdentifier, -1).Value = DBNull.Value;
			cm.Parameters.AddWithValue("@UnidadeOrganizacionalId", _unidadeOrganizacionalId);
			cm.Parameters.AddWithValue("@ContatoId", _contatoId);
			cm.Parameters.AddWithValue("@NfseNumero", _nfseNumero);
			cm.Parameters.AddWithValue("@NfseNumeroAbreviado", _nfseNumeroAbreviado);
			cm.Parameters.AddWithValue("@NfseCodigoVerificacao", _nfseCodigoVerificacao);
			cm.Parameters.AddWithValue("@NfseDataEmissao", _nfseDataEmissao.DBValue);
			cm.Parameters.AddWithValue("@NfseSubstituida", _nfseSubstituida);
			cm.Parameters.AddWithValue("@OrgaoGeradorCodigoMunicipio", _orgaoGeradorCodigoMunicipio);
			cm.Parameters.AddWithValue("@OrgaoGeradorUf", _orgaoGeradorUf);
			cm.Parameters.AddWithValue("@Competencia", _competencia.DBValue);
			cm.Parameters.AddWithValue("@OutrasInformacoes", _outrasInformacoes);
			cm.Parameters.AddWithValue("@AliquotaIss", _aliquotaIss);
			cm.Parameters.AddWithValue("@AliquotaPis", _aliquotaPis);
			cm.Parameters.AddWithValue("@AliquotaCofins", _aliquotaCofins);
			cm.Parameters.AddWithValue("@AliquotaCsll", _aliquotaCsll);
			cm.Parameters.AddWithValue("@AliquotaIr", _aliquotaIr);
			cm.Parameters.AddWithValue("@RpsSerie", _rpsSerie);
			cm.Parameters.AddWithValue("@RpsTipo", (byte)_rpsTipo);
			cm.Parameters.AddWithValue("@RpsStatus", (byte)_rpsStatus);
			cm.Parameters.AddWithValue("@RpsGeradoDataHora", _rpsGeradoDataHora.DBValue);
			cm.Parameters.AddWithValue("@RpsDataEmissao", _rpsDataEmissao.DBValue);
			cm.Parameters.AddWithValue("@DataVencimento", _dataVencimento.DBValue);
			cm.Parameters.AddWithValue("@CodigoNaturezaOperacao", _codigoNaturezaOperacao);
			cm.Parameters.AddWithValue("@CodigoRegimeEspecialTributacao", _codigoRegimeEspecialTributacao);
			cm.Parameters.AddWithValue("@OptanteSimplesNacional", _optanteSimplesNacional);
			cm.Parameters.AddWithValue("@IncentivadorCultural", _incentivadorCultural);
			cm.Parameters.AddWithValue("@RpsSubstituidoSerie", _rpsSubstituidoSerie);
			cm.Parameters.AddWithValue("@RpsSubstituidoNumero", _rpsSubstituidoNumero);
			cm.Parameters.AddWithValue("@RpsSubstituidoTipo", _rpsSubstituidoTipo);
			cm.Parameters.AddWithValue("@ValorServicos", _valorServicos);
			cm.Parameters.AddWithValue("@ValorDeducoes", _valorDeducoes);
			cm.Parameters.AddWithValue("@ValorPis", _valorPis);
			cm.Parameters.AddWithValue("@ValorCofins", _valorCofins);
			cm.Parameters.AddWithValue("@ValorInss", _valorInss);
			cm.Parameters.AddWithValue("@ValorIr", _valorIr);
			cm.Parameters.AddWithValue("@ValorCsll", _valorCsll);
			cm.Parameters.AddWithValue("@IssRetido", _issRetido);
			cm.Parameters.AddWithValue("@ValorIss", _valorIss);
			cm.Parameters.AddWithValue("@OutrasRetencoes", _outrasRetencoes);
			cm.Parameters.AddWithValue("@BaseCalculo", _baseCalculo);
			cm.Parameters.AddWithValue("@ValorLiquidoNfse", _valorLiquidoNfse);
			cm.Parameters.AddWithValue("@ValorIssRetido", _valorIssRetido);
			cm.Parameters.AddWithValue("@DescontoCondicionado", _descontoCondicionado);
			cm.Parameters.AddWithValue("@DescontoIncondicionado", _descontoIncondicionado);
			cm.Parameters.AddWithValue("@CodigoCnae", _codigoCnae);
			cm.Parameters.AddWithValue("@CodigoTributacaoMunicipio", _codigoTributacaoMunicipio);
			cm.Parameters.AddWithValue("@CodigoItemListaServico", _codigoItemListaServico);
			// Composed here rather than taken from _discriminacao; for example, "Service" with an
			// empty addition becomes "Service\r\n".
			cm.Parameters.AddWithValue("@Discriminacao", string.Format("{0}{1}{2}", _descricao, SEPARADOR_DISCRIMINACAO_ADICIONAL, _descricaoAdicional));
			cm.Parameters.AddWithValue("@Descricao", _descricao);
			cm.Parameters.AddWithValue("@DescricaoAdicional", _descricaoAdicional);
			cm.Parameters.AddWithValue("@ServicoCodigoMunicipio", _servicoCodigoMunicipio);
			cm.Parameters.AddWithValue("@ServicoMunicipio", _servicoMunicipio);
			cm.Parameters.AddWithValue("@ServicoUf", _servicoUf);
			cm.Parameters.AddWithValue("@PrestadorCnpj", _prestadorCnpj);
			cm.Parameters.AddWithValue("@PrestadorInscricaoMunicipal", _prestadorInscricaoMunicipal);
			cm.Parameters.AddWithValue("@PrestadorNomeFantasia", _prestadorNomeFantasia);
			cm.Parameters.AddWithValue("@PrestadorRazaoSocial", _prestadorRazaoSocial);
			cm.Parameters.AddWithValue("@PrestadorEndereco", _prestadorEndereco);
			cm.Parameters.AddWithValue("@PrestadorNumero", _prestadorNumero);
			cm.Parameters.AddWithValue("@PrestadorComplemento", _prestadorComplemento);
			cm.Parameters.AddWithValue("@PrestadorBairro", _prestadorBairro);
			cm.Parameters.AddWithValue("@PrestadorMunicipio", _prestadorMunicipio);
			cm.Parameters.AddWithValue("@PrestadorCodigoMunicipio", _prestadorCodigoMunicipio);
			cm.Parameters.AddWithValue("@PrestadorCep", _prestadorCep);
			cm.Parameters.AddWithValue("@PrestadorUf", _prestadorUf);
			cm.Parameters.AddWithValue("@PrestadorEmail", _prestadorEmail);
			cm.Parameters.AddWithValue("@PrestadorTelefone", _prestadorTelefone);
			cm.Parameters.AddWithValue("@TomadorCpfCnpj", _tomadorCpfCnpj);
			cm.Parameters.AddWithValue("@TomadorInscricaoMunicipal", _tomadorInscricaoMunicipal);
			cm.Parameters.AddWithValue("@TomadorRazaoSocial", _tomadorRazaoSocial);
			cm.Parameters.AddWithValue("@TomadorEndereco", _tomadorEndereco);
			cm.Parameters.AddWithValue("@TomadorNumero", _tomadorNumero);
			cm.Parameters.AddWithValue("@TomadorComplemento", _tomadorComplemento);
			cm.Parameters.AddWithValue("@TomadorBairro", _tomadorBairro);
			cm.Parameters.AddWithValue("@TomadorMunicipio", _tomadorMunicipio);
			cm.Parameters.AddWithValue("@TomadorUf", _tomadorUf);
			cm.Parameters.AddWithValue("@TomadorCodigoMunicipio", _tomadorCodigoMunicipio);
			cm.Parameters.AddWithValue("@TomadorCep", _tomadorCep);
			cm.Parameters.AddWithValue("@TomadorEmail", _tomadorEmail);
			cm.Parameters.AddWithValue("@TomadorTelefone", _tomadorTelefone);
			cm.Parameters.AddWithValue("@TomadorRetemISS", _tomadorRetemISS);
			cm.Parameters.AddWithValue("@TomadorRetemIR", _tomadorRetemIR);
			cm.Parameters.AddWithValue("@TomadorRetemPCC", _tomadorRetemPCC);
			cm.Parameters.AddWithValue("@IntermediarioRazaoSocial", _intermediarioRazaoSocial);
			cm.Parameters.AddWithValue("@IntermediarioCpfCnpj", _intermediarioCpfCnpj);
			cm.Parameters.AddWithValue("@IntermediarioInscricaoMunicipal", _intermediarioInscricaoMunicipal);
			cm.Parameters.AddWithValue("@ConstrucaoCivilCodigoObra", _construcaoCivilCodigoObra);
			cm.Parameters.AddWithValue("@ConstrucaoCivilArt", _construcaoCivilArt);
			cm.Parameters.AddWithValue("@MensagemRetorno", _mensagemRetorno);
			cm.Parameters.AddWithValue("@XmlEspelho", _xmlEspelho);
			cm.Parameters.AddWithValue("@StatusRegistro", NfseStatusRegistroListValue.GetKey(_statusRegistro));
            cm.Parameters.AddWithValue("@NfseImportada", _nfseImportada);
			cm.Parameters.AddWithValue("@RpsImpresso", _rpsImpresso);
			cm.Parameters.AddWithValue("@CodigoCnaeDescricao", _codigoCnaeDescricao);
			cm.Parameters.AddWithValue("@CodigoTributacaoMunicipioDescricao", _codigoTributacaoMunicipioDescricao);
			cm.Parameters.AddWithValue("@CodigoItemListaServicoDescricao", _codigoItemListaServicoDescricao);
			cm.Parameters.AddWithValue("@NaturezaOperacaoDescricao", _naturezaOperacaoDescricao);
			cm.Parameters.AddWithValue("@RegimeEspecialTributacaoDescricao", _regimeEspecialTributacaoDescricao);
			cm.Parameters.AddWithValue("@ServicoCnaeRetemPCC", _servicoCnaeRetemPCC);
            cm.Parameters.AddWithValue("@ServicoCnaeRetemIR", _servicoCnaeRetemIR);
			cm.Parameters.AddWithValue("@RpsCodigoVerificacao", _rpsCodigoVerificacao);
			cm.Parameters.AddWithValue("@NfseImportadaDataHora", _nfseImportadaDataHora.DBValue);
			// Three outputs come back: the RPS number, the RPS tag of up to 255 characters, and
			// the new timestamp.
			cm.Parameters.Add("@NewRpsNumero", SqlDbType.Int);
			cm.Parameters["@NewRpsNumero"].Direction = ParameterDirection.Output;
			cm.Parameters.Add("@NewRpsIdTag", SqlDbType.VarChar, 255);
			cm.Parameters["@NewRpsIdTag"].Direction = ParameterDirection.Output;
			cm.Parameters.Add("@NewRegistroVersao", SqlDbType.Timestamp);
			cm.Parameters["@NewRegistroVersao"].Direction = ParameterDirection.Output;
		}
		
		#endregion
		
		#region Update

		/// <summary>
		/// Reopens with the stored connection string. When nothing is dirty, the update procedure
		/// is skipped and only UpdateChildren runs.
		/// </summary>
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
				
				if (this.IsDirty)
				{
				    ExecuteUpdate(cn);
		        }

			    UpdateChildren(cn);
			}
		}
		
		private void ExecuteUpdate(OtmSqlConnection cn)
		{
			using (var cm = cn.CreateCommand())
			{
				cm.CommandType = CommandType.StoredProcedure;
				cm.CommandText = "Fiscal_Nfse_Update";
				AddUpdateParameters(cm);

			    try
			    {
			        cm.ExecuteNonQuery();
			    }
			    catch (SqlException ex)
				{
					CheckDataBaseRules(ex);
				}

				// Keeps the new row version so the next update sends the current one.
				_registroVersao = (byte[]) cm.Parameters["@NewRegistroVersao"].Value;
			}
		}		
  
		private void AddUpdateParameters(OtmSqlCommand cm)
		{
			cm.Parameters.AddWithValue("@Id", _id);
			if (_rpsLoteId != System.Guid.Empty)
				cm.Parameters.AddWithValue("@RpsLoteId", _rpsLoteId);
			else
				cm.Parameters.Add("@RpsLoteId", SqlDbType.UniqueIdentifier, -1).Value = DBNull.Value;
			cm.Parameters.AddWithValue("@UnidadeOrganizacionalId", _unidadeOrganizacionalId);
			cm.Parameters.AddWithValue("@ContatoId", _contatoId);
			cm.Parameters.AddWithValue("@NfseNumero", _nfseNumero);
			cm.Parameters.AddWithValue("@NfseNumeroAbreviado", _nfseNumeroAbreviado);
			cm.Parameters.AddWithValue("@NfseCodigoVerificacao", _nfseCodigoVerificacao);
			cm.Parameters.AddWithValue("@NfseDataEmissao", _nfseDataEmissao.DBValue);
			cm.Parameters.AddWithValue("@NfseSubstituida", _nfseSubstituida);
			cm.Parameters.AddWithValue("@OrgaoGeradorCodigoMunicipio", _orgaoGeradorCodigoMunicipio);
			cm.Parameters.AddWithValue("@OrgaoGeradorUf", _orgaoGeradorUf);
			cm.Parameters.AddWithValue("@Competencia", _competencia.DBValue);
			cm.Parameters.AddWithValue("@OutrasInformacoes", _outrasInformacoes);
			cm.Parameters.AddWithValue("@AliquotaIss", _aliquotaIss);
			cm.Parameters.AddWithValue("@AliquotaPis", _aliquotaPis);
			cm.Parameters.AddWithValue("@AliquotaCofins", _aliquotaCofins);
			cm.Parameters.AddWithValue("@AliquotaCsll", _aliquotaCsll);
			cm.Parameters.AddWithValue("@AliquotaIr", _aliquotaIr);
			cm.Parameters.AddWithValue("@RpsIdTag", _rpsIdTag);
			cm.Parameters.AddWithValue("@RpsSerie", _rpsSerie);
			cm.Parameters.AddWithValue("@RpsNumero", _rpsNumero);
			cm.Parameters.AddWithValue("@RpsTipo", (byte)_rpsTipo);
			cm.Parameters.AddWithValue("@RpsStatus", (byte)_rpsStatus);
			cm.Parameters.AddWithValue("@RpsGeradoDataHora", _rpsGeradoDataHora.DBValue);
			cm.Parameters.AddWithValue("@RpsDataEmissao", _rpsDataEmissao.DBValue);
			cm.Parameters.AddWithValue("@DataVencimento", _dataVencimento.DBValue);
			cm.Parameters.AddWithValue("@CodigoNaturezaOperacao", _codigoNaturezaOperacao);
			cm.Parameters.AddWithValue("@CodigoRegimeEspecialTributacao", _codigoRegimeEspecialTributacao);
			cm.Parameters.AddWithValue("@OptanteSimplesNacional", _optanteSimplesNacional);
			cm.Parameters.AddWithValue("@IncentivadorCultural", _incentivadorCultural);
			cm.Parameters.AddWithValue("@RpsSubstituidoSerie", _rpsSubstituidoSerie);
			cm.Parameters.AddWithValue("@RpsSubstituidoNumero", _rpsSubstituidoNumero);
			cm.Parameters.AddWithValue("@RpsSubstituidoTipo", _rpsSubstituidoTipo);
			cm.Parameters.AddWithValue("@ValorServicos", _valorServicos);
			cm.Parameters.AddWithValue("@ValorDeducoes", _valorDeducoes);
			cm.Parameters.AddWithValue("@ValorPis", _valorPis);
			cm.Parameters.AddWithValue("@ValorCofins", _valorCofins);
			cm.Parameters.AddWithValue("@ValorInss", _valorInss);
			cm.Parameters.AddWithValue("@ValorIr", _valorIr);
			cm.Parameters.AddWithValue("@ValorCsll", _valorCsll);
			cm.Parameters.AddWithValue("@IssRetido", _issRetido);
			cm.Parameters.AddWithValue("@ValorIss", _valorIss);
			cm.Parameters.AddWithValue("@OutrasRetencoes", _outrasRetencoes);
			cm.Parameters.AddWithValue("@BaseCalculo", _baseCalculo);
			cm.Parameters.AddWithValue("@ValorLiquidoNfse", _valorLiquidoNfse);
			cm.Parameters.AddWithValue("@ValorIssRetido", _valorIssRetido);
			cm.Parameters.AddWithValue("@DescontoCondicionado", _descontoCondicionado);
			cm.Parameters.AddWithValue("@DescontoIncondicionado", _descontoIncondicionado);
			cm.Parameters.AddWithValue("@CodigoCnae", _codigoCnae);
			cm.Parameters.AddWithValue("@CodigoTributacaoMunicipio", _codigoTributacaoMunicipio);
			cm.Parameters.AddWithValue("@CodigoItemListaServico", _codigoItemListaServico);
			cm.Parameters.AddWithValue("@Discriminacao", string.Format("{0}{1}{2}", _descricao, SEPARADOR_DISCRIMINACAO_ADICIONAL, _descricaoAdicional));
			cm.Parameters.AddWithValue("@Descricao", _descricao);
			cm.Parameters.AddWithValue("@DescricaoAdicional", _descricaoAdicional);
			cm.Parameters.AddWithValue("@ServicoCodigoMunicipio", _servicoCodigoMunicipio);
			cm.Parameters.AddWithValue("@ServicoMunicipio", _servicoMunicipio);
			cm.Parameters.AddWithValue("@ServicoUf", _servicoUf);
			cm.Parameters.AddWithValue("@PrestadorCnpj", _prestadorCnpj);
			cm.Parameters.AddWithValue("@PrestadorInscricaoMunicipal", _prestadorInscricaoMunicipal);
			cm.Parameters.AddWithValue("@PrestadorNomeFantasia", _prestadorNomeFantasia);
			cm.Parameters.AddWithValue("@PrestadorRazaoSocial", _prestadorRazaoSocial);
			cm.Parameters.AddWithValue("@PrestadorEndereco", _prestadorEndereco);
			cm.Parameters.AddWithValue("@PrestadorNumero", _prestadorNumero);
			cm.Parameters.AddWithValue("@PrestadorComplemento", _prestadorComplemento);
			cm.Parameters.AddWithValue("@PrestadorBairro", _prestadorBairro);
			cm.Parameters.AddWithValue("@PrestadorMunicipio", _prestadorMunicipio);
			cm.Parameters.AddWithValue("@PrestadorCodigoMunicipio", _prestadorCodigoMunicipio);
			cm.Parameters.AddWithValue("@PrestadorCep", _prestadorCep);
			cm.Parameters.AddWithValue("@PrestadorUf", _prestadorUf);
			cm.Parameters.AddWithValue("@PrestadorEmail", _prestadorEmail);
			cm.Parameters.AddWithValue("@PrestadorTelefone", _prestadorTelefone);
			cm.Parameters.AddWithValue("@TomadorCpfCnpj", _tomadorCpfCnpj);
			cm.Parameters.AddWithValue("@TomadorInscricaoMunicipal", _tomadorInscricaoMunicipal);
			cm.Parameters.AddWithValue("@TomadorRazaoSocial", _tomadorRazaoSocial);
			cm.Parameters.AddWithValue("@TomadorEndereco", _tomadorEndereco);
			cm.Parameters.AddWithValue("@TomadorNumero", _tomadorNumero);
			cm.Parameters.AddWithValue("@TomadorComplemento", _tomadorComplemento);
			cm.Parameters.AddWithValue("@TomadorBairro", _tomadorBairro);
			cm.Parameters.AddWithValue("@TomadorMunicipio", _tomadorMunicipio);
			cm.Parameters.AddWithValue("@TomadorUf", _tomadorUf);
			cm.Parameters.AddWithValue("@TomadorCodigoMunicipio", _tomadorCodigoMunicipio);
			cm.Parameters.AddWithValue("@TomadorCep", _tomadorCep);
			cm.Parameters.AddWithValue("@TomadorEmail", _tomadorEmail);
			cm.Parameters.AddWithValue("@TomadorTelefone", _tomadorTelefone);
			cm.Parameters.AddWithValue("@TomadorRetemISS", _tomadorRetemISS);
			cm.Parameters.AddWithValue("@TomadorRetemIR", _tomadorRetemIR);
			cm.Parameters.AddWithValue("@TomadorRetemPCC", _tomadorRetemPCC);
			cm.Parameters.AddWithValue("@IntermediarioRazaoSocial", _intermediarioRazaoSocial);
			cm.Parameters.AddWithValue("@IntermediarioCpfCnpj", _intermediarioCpfCnpj);
			cm.Parameters.AddWithValue("@IntermediarioInscricaoMunicipal", _intermediarioInscricaoMunicipal);
			cm.Parameters.AddWithValue("@ConstrucaoCivilCodigoObra", _construcaoCivilCodigoObra);
			cm.Parameters.AddWithValue("@ConstrucaoCivilArt", _construcaoCivilArt);
			cm.Parameters.AddWithValue("@MensagemRetorno", _mensagemRetorno);
			cm.Parameters.AddWithValue("@XmlEspelho", _xmlEspelho);
			cm.Parameters.AddWithValue("@StatusRegistro", NfseStatusRegistroListValue.GetKey(_statusRegistro));
            cm.Parameters.AddWithValue("@NfseImportada", _nfseImportada);
			cm.Parameters.AddWithValue("@RpsImpresso", _rpsImpresso);
			cm.Parameters.AddWithValue("@CodigoCnaeDescricao", _codigoCnaeDescricao);
			cm.Parameters.AddWithValue("@CodigoTributacaoMunicipioDescricao", _codigoTributacaoMunicipioDescricao);
			cm.Parameters.AddWithValue("@CodigoItemListaServicoDescricao", _codigoItemListaServicoDescricao);
			cm.Parameters.AddWithValue("@NaturezaOperacaoDescricao", _naturezaOperacaoDescricao);
			cm.Parameters.AddWithValue("@RegimeEspecialTributacaoDescricao", _regimeEspecialTributacaoDescricao);
			cm.Parameters.AddWithValue("@ServicoCnaeRetemPCC", _servicoCnaeRetemPCC);
            cm.Parameters.AddWithValue("@ServicoCnaeRetemIR", _servicoCnaeRetemIR);
			cm.Parameters.AddWithValue("@RpsCodigoVerificacao", _rpsCodigoVerificacao);
			cm.Parameters.AddWithValue("@NfseImportadaDataHora", _nfseImportadaDataHora.DBValue);
			cm.Parameters.AddWithValue("@RegistroVersao", _registroVersao);
			cm.Parameters.Add("@NewRegistroVersao", SqlDbType.Timestamp);
			cm.Parameters["@NewRegistroVersao"].Direction = ParameterDirection.Output;
		}
		
		private void UpdateChildren(OtmSqlConnection cn)
		{
		}
		
		#endregion
		
		#region DeleteSelf

		/// <summary>
		/// Deleting a loaded object reuses the criteria path with its own Id.
		/// </summary>
		protected override void DataPortal_DeleteSelf()
		{
			DataPortal_Delete(new Criteria(_id));
		}
		
		#endregion
		
		#region Delete

		/// <summary>
		/// Uses the principal connection list in every case, not the stored connection string.
		/// </summary>
		private void DataPortal_Delete(Criteria criteria) 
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

		private void ExecuteDelete(OtmSqlConnection cn, Criteria criteria)
		{
			using (var cm = cn.CreateCommand())
			{
				cm.CommandType = CommandType.StoredProcedure;
				cm.CommandText = "Fiscal_Nfse_Delete";
				cm.Parameters.AddWithValue("@Id", criteria.Id);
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
		
		#region Verificações BaseDeDados
		
		/// <summary>
		/// SQL Server gives errors raised by message text the number 50000. Those become
		/// DatabaseValidationException carrying the procedure's message, and any other SqlException
		/// is thrown again.
		/// </summary>
		private void CheckDataBaseRules(SqlException ex)
		{
			// SQLException Error Number 50000 = Regra de Negócio
			if(ex.Number == 50000)
			{
				throw new DatabaseValidationException(ex.Message);
			}
			else
			{
				throw ex;
			}
		}

		#endregion
		
		#endregion
		
		#region Métodos Utilitários - Externo - Static.
		
		#region TryGet
		
		/// <summary>
		/// Busca o objeto retornando uma mensagem personalizada. Dessa forma, não é necessário o tratamento de exceções.
		/// Caso o objeto não seja encontrado, definir um resultado de mensagem personalizada.
		/// </summary>
		/// <param name="id">Id da instância.</param>
		/// <param name="businessObject">Objeto passado como parâmetro de saída para que possa receber o objeto buscado.</param>
		/// <param name="verificarHasData">Informe true para verificar a propriedade 'HasData' e false para não verificar.</param>
		/// <returns>Uma mensagem personalizada caso ocorra algum erro ou null caso não haja nada a ser relatado.</returns>
		public static TalberiaCoreSF.Mensagem TryGet(System.Guid id, out Nfse businessObject, bool verificarHasData)
		{
			// CatchGetBlock turns any exception from Get into the returned message and leaves
			// businessObject null. With verificarHasData, an empty result gives a not-found
			// message naming the type, but businessObject still holds the empty object.
			TalberiaCoreSF.Mensagem mensagemRetorno = new TalberiaCoreSF.Mensagem();
			businessObject = null;

            
			try
			{
				businessObject = Nfse.Get(id);
			}
			catch (Exception ex)
			{
				TalberiaCoreSF.ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagemRetorno);
				return mensagemRetorno;
			}

			if(verificarHasData && businessObject.HasData == false)
			{
				mensagemRetorno = new TalberiaCoreSF.Mensagem(string.Format(TalberiaCoreSF.MensagemErroSF.RegistroNaoEncontrado, businessObject.GetType().Name));
				return mensagemRetorno;
			}

			return mensagemRetorno;
		}
		
		/// <summary>
		/// Busca o objeto retornando uma mensagem personalizada. Dessa forma, não é necessário o tratamento de exceções.
		/// Caso o objeto não seja encontrado, definir um resultado de mensagem personalizada.
		/// </summary>
		/// <param name="id">Id da instância.</param>
		/// <param name="businessObject">Objeto passado como parâmetro de saída para que possa receber o objeto buscado.</param>
		/// <returns>Uma mensagem personalizada caso ocorra algum erro ou null caso não haja nada a ser relatado.</returns>
		public static TalberiaCoreSF.Mensagem TryGet(System.Guid id, out Nfse businessObject)
		{
			// This overload always checks HasData.
			return TryGet(id, out businessObject, true);
		}
		
		#endregion
		
		#region TryNew
		/// <summary>
		/// Retorna uma nova instância do objeto.
		/// </summary>
		/// <param name="businessObject">Objeto passado como parâmetro de saída para que possa receber o objeto buscado.</param>
		/// <param name="unidadeOrganizacionalId">Id da unidade organizacional</param>
		/// <returns>Uma mensagem personalizada caso ocorra algum erro ou null caso não haja nada a ser relatado.</returns>
		public static TalberiaCoreSF.Mensagem TryNew(out Nfse businessObject, System.Guid unidadeOrganizacionalId)
		{
			// The object is created before the lookups, so when the unit or fiscal-data lookup
			// fails, the out parameter holds a fresh, unfilled object next to the failure message.
			// Provider data comes from the unit and the IBGE code from its fiscal data. The phone
			// is built as "(DDD)number", for example "(11)12345678". PrestadorCnpj isn't set here.
			TalberiaCoreSF.Mensagem mensagemRetorno = new TalberiaCoreSF.Mensagem();
			businessObject = null;

			try
			{
				businessObject = Nfse.New();

                PrincipalLibrary.UnidadesOrganizacionais.UnidadeOrganizacional unidadeOrganizacional;
                mensagemRetorno = PrincipalLibrary.UnidadesOrganizacionais.UnidadeOrganizacional.TryGet(unidadeOrganizacionalId, out unidadeOrganizacional);
                if(!mensagemRetorno.Sucesso)
                {
                    return mensagemRetorno;
                }

		        FiscalLibrary.UnidadesOrganizacionaisDadosFiscais.UnidadeOrganizacionalDadoFiscal unidadeOrganizacionalDadoFiscal;
		        mensagemRetorno = FiscalLibrary.UnidadesOrganizacionaisDadosFiscais.UnidadeOrganizacionalDadoFiscal.TryGet(unidadeOrganizacionalId, out unidadeOrganizacionalDadoFiscal);
                if(!mensagemRetorno.Sucesso)
                {
                    return mensagemRetorno;
                }

                businessObject.PrestadorNomeFantasia = unidadeOrganizacional.NomeFantasia;
                businessObject.PrestadorRazaoSocial = unidadeOrganizacional.NomeRazaoSocial;
                businessObject.PrestadorEndereco = unidadeOrganizacional.Logradouro;
                businessObject.PrestadorNumero = unidadeOrganizacional.Numero;
                businessObject.PrestadorComplemento = unidadeOrganizacional.Complemento;
                businessObject.PrestadorBairro = unidadeOrganizacional.Bairro;
                businessObject.PrestadorCodigoMunicipio = unidadeOrganizacionalDadoFiscal.MunicipioCodigoIBGE;
                businessObject.PrestadorMunicipio = unidadeOrganizacional.Municipio;
                businessObject.PrestadorUf = unidadeOrganizacional.Uf;
                businessObject.PrestadorCep = unidadeOrganizacional.Cep;
                businessObject.PrestadorEmail = unidadeOrganizacional.Email;
                businessObject.PrestadorTelefone = string.Format("({0}){1}", unidadeOrganizacional.Telefone1DDD, unidadeOrganizacional.Telefone1);
                // Setting the unit last calls AtualizarDadosCodigoTributacaoMunicipio, which
                // returns at once because no CNAE is set yet. ApplyEdit then commits the edits.
                businessObject.UnidadeOrganizacionalId = unidadeOrganizacionalId;
			    businessObject.ApplyEdit();
			}
			catch (Exception ex)
			{
				TalberiaCoreSF.ExceptionHandlerBlock.CatchNewBlock(ex, ref mensagemRetorno);
			}

			return mensagemRetorno;
		}
		#endregion
		
		#region TryDelete
		
		/// <summary>
		/// Exclui uma instância retornando uma mensagem personalizada. Dessa forma, não é necessário o tratamento de exceções.
		/// </summary>
		/// <param name="id">Id da instância.</param>
		/// <returns>Uma mensagem personalizada caso ocorra algum erro ou null caso não haja nada a ser relatado.</returns>
		public static TalberiaCoreSF.Mensagem TryDelete(System.Guid id)
		{
			// On failure, the CatchDeleteBlock message is replaced by FalhaAoExcluir, formatted
			// with the caught exception's message. A missing record still returns the initial
			// message, because Delete does nothing then.
			TalberiaCoreSF.Mensagem mensagemRetorno = new TalberiaCoreSF.Mensagem();

			try
			{
				Nfse.Delete(id);
			}
			catch (Exception ex)
			{
				TalberiaCoreSF.ExceptionHandlerBlock.CatchDeleteBlock(ex, ref mensagemRetorno);
				mensagemRetorno = new TalberiaCoreSF.Mensagem(string.Format(Mensagens.MensagemErro.FalhaAoExcluir,mensagemRetorno.Exception.Message));
			}
			
			return mensagemRetorno;
		}
		
		#endregion

		#region TrySave

		/// <summary>
		/// Salva o objeto retornando uma mensagem personalizada. Dessa forma, não é necessário o tratamento de exceções.
		/// Caso o objeto não seja salvo, definir um resultado de mensagem personalizada.
		/// </summary>
		/// <param name="businessObject">Objeto passado como referência que será salvo.</param>
		/// <returns>Uma mensagem personalizada caso ocorra algum erro ou null caso não haja nada a ser relatado.</returns>
		public static TalberiaCoreSF.Mensagem TrySave(ref Nfse businessObject)
		{
			// A null argument is reported as a message containing the stack trace. An invalid
			// object returns the broken-rules text without saving. Otherwise the object is
			// committed and saved, and the ref parameter is replaced by the instance Save returns,
			// which callers must use afterwards.
			TalberiaCoreSF.Mensagem mensagemRetorno = new TalberiaCoreSF.Mensagem();

			try
			{
				if (businessObject == null)
				{
					throw new ArgumentNullException("businessObject");
				}
			}
			catch (Exception ex)
			{
				mensagemRetorno = new TalberiaCoreSF.Mensagem(string.Format(TalberiaCoreSF.MensagemDefeitoSF.ArgumentoNulo, ex.StackTrace));
				return mensagemRetorno;
			}
			
			try
			{
				if (!businessObject.IsValid)
				{
						mensagemRetorno = new TalberiaCoreSF.Mensagem(string.Format(TalberiaCoreSF.MensagemErroSF.ObjetoNaoValido, 
						                                                           businessObject.BrokenRulesCollection.ToString()));
						return mensagemRetorno;
				}

				businessObject.ApplyEdit();
				businessObject = businessObject.Save();
			}
			catch (Exception ex)
			{
				TalberiaCoreSF.ExceptionHandlerBlock.CatchSaveBlock(ex, ref mensagemRetorno);
				mensagemRetorno = new TalberiaCoreSF.Mensagem(string.Format(Mensagens.MensagemErro.FalhaAoSalvar,mensagemRetorno.Exception.Message));
			}

			return mensagemRetorno;
		}

		#endregion

		public override Nfse Save()
		{
			return base.Save();
		}
		
	    /// <summary>
	    /// Entry point for recalculation, called from many setters. It does nothing until a taker
	    /// document, a due date, an RPS emission date and a non-zero service value exist. It then
	    /// recomputes base, taxes, net value and retention summaries in that order, because each
	    /// step reads the previous step's results.
	    /// </summary>
	    public void AtualizarCalculoImpostos()
	    {
            // Não recalcular os dados se os dados minimos não forem preenchidos
	        if(this._tomadorCpfCnpj == string.Empty)
	            return;

            // Foi feito assim pois não é possível adiar a validação da propriedade dataVencimento
	        if (_dataVencimento.IsEmpty)
                return;
	        if (_rpsDataEmissao.IsEmpty)
	            return;

            // Sem valor de serviços não é possível calcular as retenções.
            if (_valorServicos == 0m)
                return;

			CalcularBaseCalculo();
			CalcularRetencaoImpostos();
			AtualizarValorLiquido();
            AtualizarNfseBaseRetencaoViewListInfo();
        }

		/// <summary>
		/// Skips the minimum-value checks: recomputes the base, applies PCC to it and refreshes the
		/// net value. AtualizarCalculoPCC still requires both PCC flags.
		/// </summary>
		protected void ForcarRetencaoPCC()
		{
			CalcularBaseCalculo();
			AtualizarCalculoPCC(_baseCalculo);
			AtualizarValorLiquido();
		}

		/// <summary>
		/// Used on related notes during IRRF redistribution. It charges the full IR rate on the
		/// note's own base with nothing deducted, regardless of the 10.00 minimum.
		/// </summary>
		protected void ForcarRetencaoIrrf()
		{
			CalcularBaseCalculo();
			AtualizarCalculoIrrf(_baseCalculo, 0m);
			AtualizarValorLiquido();
		}

		/// <summary>
		/// For example, 1000.00 in services, 100.00 in deductions and a 50.00 unconditional
		/// discount give 850.00. The assignment goes through the setter, so the change is
		/// announced.
		/// </summary>
		private void CalcularBaseCalculo()
		{
			this.BaseCalculo = this._valorServicos - this._valorDeducoes - this._descontoIncondicionado;
		}

		/// <summary>
		/// Resets the computed taxes straight on the fields, so values from an earlier run don't
		/// survive when a branch below doesn't apply.
		/// </summary>
		private void CalcularRetencaoImpostos()
		{
			_valorIr = 0m;
			_valorPis = 0m;
			_valorCofins = 0m;
			_valorCsll = 0m;
			_valorIss = 0m;

			_valorIssRetido = 0m;
			_issRetido = false;

			// ISS withheld uses the same rate and base as ISS, rounded half away from zero to
			// cents: 850.00 at 0.05 is 42.50.
			if (this._tomadorRetemISS)
			{
				_valorIssRetido = Math.Round(_aliquotaIss * this.BaseCalculo, 2, MidpointRounding.AwayFromZero);
				_issRetido = true;
			}

			// For Simples Nacional providers, ISS is computed only for the municipality codes
			// tested below. The method returns before IRRF and PCC, so those stay zero for such
			// providers.
			if (this._optanteSimplesNacional)
			{
				if (this._prestadorCodigoMunicipio == 5103403 &&
                    this._codigoNaturezaOperacao != (int) DefinicoesNFSe.Operacao.TributadaForaDoMunicipio &&
				    this._codigoNaturezaOperacao != (int) DefinicoesNFSe.Operacao.TributadaPeloPrestadorESuspensaPorDecisao)
				{
					_valorIss = Math.Round(_aliquotaIss*this.BaseCalculo,
					                       2, MidpointRounding.AwayFromZero);
				}
				if (this._prestadorCodigoMunicipio == 3507506 ||
				    this._prestadorCodigoMunicipio == 3507803 ||
				    this._prestadorCodigoMunicipio == 3549102 ||
                    this._prestadorCodigoMunicipio == 3515186 ||
				    this._prestadorCodigoMunicipio == 3556404 ||
                    this._prestadorCodigoMunicipio == 3506003 ||
				    this._prestadorCodigoMunicipio == 3205002 ||
				    this._prestadorCodigoMunicipio == 3530706 ||
				    this._prestadorCodigoMunicipio == 3523503 ||
				    this._prestadorCodigoMunicipio == 3534401 ||
                    this._prestadorCodigoMunicipio == 4307708 ||
				    this._prestadorCodigoMunicipio == 2602902)
				{
					_valorIss = Math.Round(_aliquotaIss*this.BaseCalculo,
					                       2, MidpointRounding.AwayFromZero);
				}

				return;
			}
			else
			{
				// For other providers, every municipality computes ISS, except that code 5103403
				// leaves it zero for the two excluded operation natures.
				if (this._prestadorCodigoMunicipio == 5103403)
				{
					if (this._codigoNaturezaOperacao !=
					    (int) DefinicoesNFSe.Operacao.TributadaForaDoMunicipio &&
					    this._codigoNaturezaOperacao !=
					    (int) DefinicoesNFSe.Operacao.TributadaPeloPrestadorESuspensaPorDecisao)
					{
						_valorIss = Math.Round(_aliquotaIss*this.BaseCalculo,
						                       2, MidpointRounding.AwayFromZero);
					}
				}
				else
				{
					_valorIss = Math.Round(_aliquotaIss*this.BaseCalculo,
					                       2, MidpointRounding.AwayFromZero);
				}
			}

			// Retenção de Imposto por CNPJ + Item Lista Serviço
			// Todas as retenções de IRRF / PCC devem passar para travar as retenções de Itens que não sofrem retenção de imposto.
			if (this.TomadorTipoCadastro == TipoCadastroEnum.CNPJ)
			{
				// Comparar somente os primeiros 10 (prestador CNPJ + contratante CNPJ. Visto que as franquias geram seus serviços no CNPJ Raiz.
				string tomadorCpfCnpj = _tomadorCpfCnpj.Substring(0, 10);
				// Both documents need at least 10 characters, or Substring throws.
				string prestadorCpfCnpj = _prestadorCnpj.Substring(0, 10);

                // Deleta registros antigos da retenção
				if((_tomadorRetemIR && _servicoCnaeRetemIR) || (_tomadorRetemPCC && _servicoCnaeRetemPCC))
				{
					// Removes this note's existing base-retention links before they are rebuilt
					// below.
					FiscalLibrary.NotaFiscal.Retencoes.NfseBaseRetencao.DeleteAll(this.Id);
				}


				if(_tomadorRetemIR && _servicoCnaeRetemIR)
				{
				    FiscalLibrary.UnidadesOrganizacionaisDadosFiscais.UnidadeOrganizacionalDadoFiscal dadoFiscal;
				    // If the unit's fiscal data can't be loaded, the method returns here, so PCC
				    // and the NfseRecalculada event are skipped.
				    if(FiscalLibrary.UnidadesOrganizacionaisDadosFiscais.UnidadeOrganizacionalDadoFiscal.TryGet(this.UnidadeOrganizacionalId, out dadoFiscal).Sucesso == false)
                    {
                        return;
                    }

				    // Accumulative IRRF loads the list returned for this note, its RPS emission
				    // date and the two 10-character roots, and links each listed note to this one.
				    // It taxes the sum of their services plus this base: at 1.5%, 400.00 plus
				    // 300.00 is 700.00, giving 10.50, which is above the 10.00 minimum. This
				    // note's IR is then 10.50 less the IR already retained on the listed notes.
				    if(dadoFiscal.RetemIRAcumulativo)
					{
						FiscalLibrary.NotaFiscal.RetencoesIRRF.RetencoesIrrfListInfo retencoesIrrfList =
							FiscalLibrary.NotaFiscal.RetencoesIRRF.RetencoesIrrfListInfo.Get(this._id,
							                                                                 this._rpsDataEmissao.Date.Date,
							                                                                 prestadorCpfCnpj,
							                                                                 tomadorCpfCnpj);
						
                        // Vincular todos os retencoesIrrfList na Nfse
                        this.VincularNotasBaseRetencoes(retencoesIrrfList);

						decimal totalServicos = retencoesIrrfList.ValorServicosTotal + this._baseCalculo;

						if (Math.Round(totalServicos*_aliquotaIr, 2, MidpointRounding.AwayFromZero)
							> 10.00m)
						{
							// When the list allows it, each listed note is reloaded, charged its
							// full IR by ForcarRetencaoIrrf and saved. The list is then read again
							// so ValorIrTotal reflects those saves before this note's share is
							// computed.
							if (retencoesIrrfList.PermiteRedistribuicaoImpostos)
							{
								// Redistribui as retenções dos itens conforme a receita líquida
								// Necessário para garantir que a soma do imposto retido de cada item seja igual ao imposto retido no total
								foreach (var item in retencoesIrrfList)
								{
									FiscalLibrary.NotaFiscal.Nfse itemNfse = FiscalLibrary.NotaFiscal.Nfse.Get(item.Id);
									itemNfse.ForcarRetencaoIrrf();
									itemNfse.ApplyEdit();
									itemNfse.Save();
								}

								retencoesIrrfList = FiscalLibrary.NotaFiscal.RetencoesIRRF.RetencoesIrrfListInfo.Get(this._id,
																		this._rpsDataEmissao.Date.Date,
																		prestadorCpfCnpj,
																		tomadorCpfCnpj);
							}
							
							AtualizarCalculoIrrf(totalServicos, retencoesIrrfList.ValorIrTotal);
						}
					}
					else
				    {
				        // Non-accumulative IR applies the rate to the gross service value, not the
				        // base, and is set only above 10.00. For example, 600.00 at 1.5% is 9.00,
				        // so IR stays 0.
				        decimal valorIr = Math.Round(this._valorServicos*_aliquotaIr,
				                                            2, MidpointRounding.AwayFromZero);
				        if (valorIr > 10.00m)
				        {
				            this.ValorIr = valorIr;
				        }
				    }
				}
				// PCC applies the sum of the PIS, COFINS and CSLL rates to this note's base only.
				// For example, 200.00 at 4.65% is 9.30, under the minimum, so all three stay 0.
				if (_tomadorRetemPCC && _servicoCnaeRetemPCC)
				{
					decimal totalServicos = _baseCalculo;

					decimal totalPercentual = this._aliquotaPis + _aliquotaCofins + _aliquotaCsll;
					
					if (Math.Round(totalServicos*totalPercentual, 2, MidpointRounding.AwayFromZero)
						> 10.00m)
					{
						AtualizarCalculoPCC(totalServicos);
					}
				}

				// Only this CNPJ path raises the event; other completed recalculations don't
				// notify subscribers.
				if (NfseRecalculada != null)
					NfseRecalculada();
			}
		}

		/// <summary>
		/// For example, a total of 1000.00 at 1.5% rounds to 15.00, and with 5.00 already retained
		/// ValorIr becomes 10.00.
		/// </summary>
		private void AtualizarCalculoIrrf(decimal totalServicos, decimal totalIrrfRetido)
		{
			decimal totalIr = Math.Round(totalServicos*_aliquotaIr, 2, MidpointRounding.AwayFromZero);
			this.ValorIr = totalIr - totalIrrfRetido;
		}

		/// <summary>
		/// Queries this note's base-retention rows on each call and looks for the given source
		/// note's id.
		/// </summary>
		private bool VerificarSeExisteBaseRetencao(Guid itemId)
		{
			FiscalLibrary.NotaFiscal.Retencoes.NfseBaseRetencaoViewListInfo infoList;
			FiscalLibrary.NotaFiscal.Retencoes.NfseBaseRetencaoViewListInfo.TryGetByNfseId(this.Id, out infoList);

			foreach(var info in infoList)
			{
				if(info.NfseBaseId == itemId)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Creates a link only for notes that aren't linked yet, so repeated calls add no duplicate
		/// rows.
		/// </summary>
		private void VincularNotasBaseRetencoes(FiscalLibrary.NotaFiscal.RetencoesIRRF.RetencoesIrrfListInfo retencoesIrrfList)
		{
			foreach(var item in retencoesIrrfList)
			{
				if(!VerificarSeExisteBaseRetencao(item.Id))
				{
					CriarNovaBaseRetencao(item.Id);
				}
			}
		}

		/// <summary>
		/// Each link is saved immediately, independently of whether this note is saved.
		/// </summary>
		private void CriarNovaBaseRetencao(Guid nfseBaseId)
		{
			var novaBaseRetencao = FiscalLibrary.NotaFiscal.Retencoes.NfseBaseRetencao.New();
			novaBaseRetencao.NfseId = this.Id;
			novaBaseRetencao.NfseBaseId = nfseBaseId;
			novaBaseRetencao.ApplyEdit();
			novaBaseRetencao.Save();
		}

		/// <summary>
		/// Rounds the total once and gives COFINS the remainder, so the three parts add up to it.
		/// At 1000.00 with PIS 0.65%, COFINS 3% and CSLL 1%, the total is 46.50, PIS 6.50, CSLL
		/// 10.00 and COFINS 30.00. A negative total is clamped to 0. baseCalculoImposto equals
		/// totalServicos unless that clamp applied.
		/// </summary>
		private void AtualizarCalculoPCC(decimal totalServicos)
		{
			decimal totalPercentual = this._aliquotaPis + this._aliquotaCofins + this._aliquotaCsll;

			decimal totalRetencao = totalServicos * totalPercentual;
			if (totalRetencao < 0m)
				totalRetencao = 0m;

			if ((_tomadorRetemPCC && _servicoCnaeRetemPCC))
			{
				decimal baseCalculoImposto = totalRetencao/totalPercentual;
				decimal valorTotalPCCsemDecimal =
					Math.Round(totalRetencao, 2, MidpointRounding.AwayFromZero);
				this.ValorPis =
					Math.Round(baseCalculoImposto*_aliquotaPis,
					           2, MidpointRounding.AwayFromZero);
				this.ValorCsll =
					Math.Round(baseCalculoImposto*_aliquotaCsll,
					           2, MidpointRounding.AwayFromZero);
				this.ValorCofins = valorTotalPCCsemDecimal - this.ValorPis - this.ValorCsll;
			}
		}

		/// <summary>
		/// For example, 1000.00 minus PIS 6.50, COFINS 30.00, IR 15.00, CSLL 10.00 and ISS withheld
		/// 42.50 gives 896.00 when INSS, other retentions and discounts are 0. ISS that isn't
		/// withheld (_valorIss) is not subtracted.
		/// </summary>
		private void AtualizarValorLiquido()
		{
			ValorLiquidoNfse = this._valorServicos - this._valorPis - this._valorCofins - this._valorIr - this._valorCsll -
							   this._valorInss - this._outrasRetencoes - this._valorIssRetido - this._descontoIncondicionado -
							   this._descontoCondicionado;
		}

		/// <summary>
		/// Builds a row filter from series, number and unit, doubling single quotes in the series.
		/// Unlike the number-only overload, there's no empty-id check, and the load skips the
		/// HasData check.
		/// </summary>
		public static TalberiaCoreSF.Mensagem ObterPorSerieNumeroUnidade(string serie, int numero, System.Guid unidadeOrganizacionalId, out Nfse nfse)
		{
			TalberiaCoreSF.Mensagem mensagemRetorno = new Mensagem();
			nfse = null;

			Guid nfseId = Guid.Empty;
			mensagemRetorno = NfseViewListInfo.TryGetId(string.Format("RpsSerie='{0}' AND RpsNumero={1} AND UnidadeOrganizacionalId='{2}'",
		    	                           (serie ?? string.Empty).Replace("'", "''"),
		        	                       numero,
		            	                   unidadeOrganizacionalId),
		                	               out nfseId);
			if (!mensagemRetorno.Sucesso)
			{
				return mensagemRetorno;
			}
			
			mensagemRetorno = Nfse.TryGet(nfseId, out nfse, false);
			return mensagemRetorno;
		}

		/// <summary>
        /// Obtém o RPS pelo número e pela unidade organizacional.
        /// </summary>
        public static TalberiaCoreSF.Mensagem ObterPorSerieNumeroUnidade(int numero, System.Guid unidadeOrganizacionalId, out Nfse nfse)
        {
            // Ignores the series. An empty id becomes a not-found message carrying the number, and
            // the load checks HasData.
            TalberiaCoreSF.Mensagem mensagemRetorno = new Mensagem();
            nfse = null;

            // Busca este RPS
            Guid nfseId = Guid.Empty;
            mensagemRetorno = NfseViewListInfo.TryGetId(string.Format("RpsNumero={0} AND UnidadeOrganizacionalId='{1}'",
                                                      numero,
                                                      unidadeOrganizacionalId),
                                                      out nfseId);
            if (!mensagemRetorno.Sucesso)
            {
                return mensagemRetorno;
            }

            if (nfseId == Guid.Empty)
            {
                mensagemRetorno = new Mensagem(string.Format(Mensagens.MensagemErro.NfseBuscaPorRpsNumeroNaoEncontrada, numero));
                return mensagemRetorno;
            }

            mensagemRetorno = Nfse.TryGet(nfseId, out nfse);
            return mensagemRetorno;
        }

        /// <summary>
        /// Empty stays empty, and lengths other than 15 pass through unchanged. A 15-character
        /// number becomes its first four characters, a slash, and the remaining eleven read as an
        /// integer without leading zeros, so "123400000000056" gives "1234/56". Those last eleven
        /// characters must parse as an Int32.
        /// </summary>
        public static string ObterNfseNumeroAbreviado(string nfseNumero)
        {
            if (nfseNumero == string.Empty)
                return string.Empty;

            if (nfseNumero.Length != 15)
                return nfseNumero;

            return string.Format("{0}/{1}",
                                 nfseNumero.Substring(0, 4),
                                 System.Convert.ToInt32(nfseNumero.Substring(4, nfseNumero.Length - 4)));
        }

        /// <summary>
        /// Reloads this note's base-retention rows, sorted by provider CNPJ and base RPS number,
        /// and renders them as two texts. With one provider, each text is a single comma list of
        /// unique numbers. With several providers, each provider gets its own line and numbers
        /// aren't deduplicated.
        /// </summary>
        public void AtualizarNfseBaseRetencaoViewListInfo()
        {
            string filter = FilterParser.Format("NfseId = '{0}'", new object[] { this.Id });
            _nfseBaseRetencaoViewListInfo = FiscalLibrary.NotaFiscal.Retencoes.NfseBaseRetencaoViewListInfo.Get(filter, "PrestadorCnpj, BaseRpsNumero");

            StringBuilder auxBaseNfse = new StringBuilder();
            StringBuilder auxBaseRps = new StringBuilder();

           
            // Reads the list that was just assigned to decide the layout.
            if(!BaseRetencaoTemUnidadesDiferentes)
            {
                foreach(var info in _nfseBaseRetencaoViewListInfo)
                {
                    // The leading ", " makes only whole numbers match. After "12, ", the text ",
                    // 12, " contains ", 12, ", so a repeated 12 is skipped, while 112 is not taken
                    // for 12. Numbers 12, 15, 12 give "12, 15".
                    if (!(", " + auxBaseNfse.ToString()).Contains(string.Format(", {0}, ", info.BaseNfseNumero)))
                        auxBaseNfse.Append(string.Format("{0}, ", info.BaseNfseNumero));

                    if (!(", " + auxBaseRps.ToString()).Contains(string.Format(", {0}, ", info.BaseRpsNumero)))
                        auxBaseRps.Append(string.Format("{0}, ", info.BaseRpsNumero));
                }

                // Trims the trailing ", " left by the last append.
                if(auxBaseNfse.ToString() != string.Empty && auxBaseNfse.ToString().Substring(auxBaseNfse.Length - 2, 2) == ", ")
                    auxBaseNfse = auxBaseNfse.Remove(auxBaseNfse.Length - 2, 2);

                if(auxBaseRps.ToString() != string.Empty && auxBaseRps.ToString().Substring(auxBaseRps.Length - 2, 2) == ", ")
                    auxBaseRps = auxBaseRps.Remove(auxBaseRps.Length - 2, 2);
            }
            else // Separar por prestador.
            {
                // Keyed by provider CNPJ, so each provider collects its own number lists.
                Dictionary<string, string> auxBaseRpsDic = new Dictionary<string, string>();
                Dictionary<string, string> auxBaseNfseDic = new Dictionary<string, string>();
                
                foreach(var info in _nfseBaseRetencaoViewListInfo)
                {
                    if (!auxBaseNfseDic.ContainsKey(info.PrestadorCnpj))
                        auxBaseNfseDic.Add(info.PrestadorCnpj, string.Format("{0}, ", info.BaseNfseNumero));
                    else
                        auxBaseNfseDic[info.PrestadorCnpj] += string.Format("{0}, ", info.BaseNfseNumero);

                    if (!auxBaseRpsDic.ContainsKey(info.PrestadorCnpj))
                        auxBaseRpsDic.Add(info.PrestadorCnpj, string.Format("{0}, ", info.BaseRpsNumero));
                    else
                        auxBaseRpsDic[info.PrestadorCnpj] += string.Format("{0}, ", info.BaseRpsNumero);
                }

                foreach(var item in auxBaseNfseDic)
                {
                    string numerosNfse = item.Value;
                    if (numerosNfse != string.Empty && numerosNfse.Substring(numerosNfse.Length - 2, 2) == ", ")
                        numerosNfse = numerosNfse.Remove(numerosNfse.Length - 2, 2);
                
                    // Each provider becomes a new line reading "Prestador CNPJ: <cnpj> - NFSe: 12,
                    // 15".
                    auxBaseNfse.Append(string.Format("{0}Prestador CNPJ: {1} - NFSe: {2}", System.Environment.NewLine, item.Key, numerosNfse));
                }
                
                foreach(var item in auxBaseRpsDic)
                {
                    string numerosRps = item.Value;
                    if (numerosRps != string.Empty && numerosRps.Substring(numerosRps.Length - 2, 2) == ", ")
                        numerosRps = numerosRps.Remove(numerosRps.Length - 2, 2);
                
                    auxBaseRps.Append(string.Format("{0}Prestador CNPJ: {1} - RPS: {2}", System.Environment.NewLine, item.Key, numerosRps));
                }
            }

            _nfseBaseRetencaoPorNfse = auxBaseNfse.ToString();
            _nfseBaseRetencaoPorRps = auxBaseRps.ToString();
        }

        /// <summary>
        /// For each active additional description, tags in its condition are replaced with this
        /// note's values and the condition is evaluated. A result above 0 includes the description,
        /// whose tags are also replaced and evaluated as a text expression, one line each. Tag or
        /// calculator format errors come back as a message with discriminAdicional left empty;
        /// other exceptions propagate.
        /// </summary>
        public static TalberiaCoreSF.Mensagem ObterDiscriminacaoAdicional(Nfse nfse, out string discriminAdicional)
        {
            TalberiaCoreSF.Mensagem mensagemRetorno = new TalberiaCoreSF.Mensagem();
            discriminAdicional = string.Empty;
            try
            {
                PrincipalLibrary.UnidadesOrganizacionais.DescricoesAdicionais.DescricoesAdicionaisViewListInfo descricoesAdicionaisList;
                mensagemRetorno = PrincipalLibrary.UnidadesOrganizacionais.DescricoesAdicionais.DescricoesAdicionaisViewListInfo.TryGetByDescricoesAdicionaisAtiva(nfse.UnidadeOrganizacionalId,
                                                                                                                                out descricoesAdicionaisList);
                if (!mensagemRetorno.Sucesso)
                {
                    return mensagemRetorno;
                }

                StringBuilder auxDiscriminAdicional = new StringBuilder();
                foreach(var item in descricoesAdicionaisList)
                {
                    // The list comes from the active-only lookup, and Ativo is still checked per
                    // item.
                    if(item.Ativo)
                    {
                        StringBuilder condicao = new StringBuilder(item.Condicao);
                        ClassInfoCollection classInfoCollection = new ClassInfoCollection();
				        classInfoCollection.Add(new ClassInfo("Nfse", nfse));
                        TagManager.Convert(condicao, classInfoCollection);
                        if (Calculator.Evaluate(condicao.ToString()) > 0)
                        {
                            StringBuilder descricao = new StringBuilder(item.Descricao);
                            TagManager.Convert(descricao, classInfoCollection);
                            auxDiscriminAdicional.AppendLine(Calculator.EvaluateTextExpression(descricao.ToString()));
                        }
                    }
                }

                discriminAdicional = auxDiscriminAdicional.ToString();
                return mensagemRetorno;
            }
            catch (TagManagerFormatException ex)
            {
                return new Mensagem(ex.Message);
            }
            catch (TagManagerException ex)
            {
                return new Mensagem(ex.Message);
            }
            catch (CalculatorFormatException ex)
            {
                return new Mensagem(ex.Message);
            }
		}
		
		/// <summary>
		/// Needs the CNAE, the unit and the municipal code all set. It takes the first CNAE row for
		/// the unit, then the first service under it for the municipal code, and applies that
		/// service. When either lookup finds nothing, the note is left unchanged.
		/// </summary>
		private void AtualizarDadosCodigoTributacaoMunicipio()
		{
            if (_codigoCnae == 0 || _unidadeOrganizacionalId == Guid.Empty ||_codigoTributacaoMunicipio == string.Empty)
			    return;

            PrincipalLibrary.UnidadesOrganizacionais.EmpresaCnae.EmpresaCnaeViewListInfo empresaCnaeViewList =
                PrincipalLibrary.UnidadesOrganizacionais.EmpresaCnae.EmpresaCnaeViewListInfo.GetByCodigoCnae(_codigoCnae,
                                                                                                              _unidadeOrganizacionalId);
            if (empresaCnaeViewList.Count > 0)
            {
                PrincipalLibrary.UnidadesOrganizacionais.EmpresaCnaeServicos.EmpresaCnaeServicoViewListInfo
                    empresaCnaeServicoViewList =
                        PrincipalLibrary.UnidadesOrganizacionais.EmpresaCnaeServicos.EmpresaCnaeServicoViewListInfo.
                            GetByCnaeServico(empresaCnaeViewList[0].Id, _codigoTributacaoMunicipio);

                if (empresaCnaeServicoViewList.Count > 0)
                {
                    PrincipalLibrary.UnidadesOrganizacionais.EmpresaCnaeServicos.EmpresaCnaeServicoViewChildInfo
                        cnaeServicoInfo = empresaCnaeServicoViewList[0];
                    DefinirDadosCodigoTributacaoMunicipio(cnaeServicoInfo);
                }
            }
            else
            {
                return;
            }
		}

        /// <summary>
        /// Copies the service's settings straight into fields, announces them through
        /// AttributesHaveChanged, then recalculates. The rate arrives as a percentage and is
        /// divided by 100, so 5 becomes 0.05. The rate is left unchanged for the six non-incidence
        /// and suspended-exigibility natures listed.
        /// </summary>
        public void DefinirDadosCodigoTributacaoMunicipio(PrincipalLibrary.UnidadesOrganizacionais.EmpresaCnaeServicos.EmpresaCnaeServicoViewChildInfo cnaeServicoInfo)
        {
            if (this._codigoNaturezaOperacao != (int)DefinicoesNFSe.Operacao.NaoIncidencia &&
                this._codigoNaturezaOperacao != (int)DefinicoesNFSe.Operacao.ExigibilidadeSuspensaVariasAliquotas &&
                this._codigoNaturezaOperacao != (int)DefinicoesNFSe.Operacao.ExigibilidadeSuspensaVariasAliquotasNaoIncidencia &&
                this._codigoNaturezaOperacao != (int)(DefinicoesNFSe.Operacao.ExigibilidadeSuspensaVariasAliquotasComReducaoBaseCalculoAliquotaNormal) &&
                this._codigoNaturezaOperacao != (int)(DefinicoesNFSe.Operacao.ExigibilidadeSuspensaVariasAliquotasComReducaoBaseCalculoAliquotaNormalNaoIncidencia) &&
                this._codigoNaturezaOperacao != (int)(DefinicoesNFSe.Operacao.ExigibilidadeSuspensaVariasAliquotasComIsencaoAliquotaNormal))
            {
                this._aliquotaIss = cnaeServicoInfo.Aliquota / 100m;
            }

            // The code is rewritten from the service's Codigo, so the stored text takes that form.
            this._codigoTributacaoMunicipio = cnaeServicoInfo.Codigo.ToString();
            this._codigoTributacaoMunicipioDescricao = cnaeServicoInfo.Descricao;
            this._codigoItemListaServico = cnaeServicoInfo.ItemListaServico;
            this._codigoItemListaServicoDescricao = cnaeServicoInfo.DescricaoSubItem;
            this._servicoCnaeRetemPCC = cnaeServicoInfo.RetemPCC;
            this._servicoCnaeRetemIR = cnaeServicoInfo.RetemIR;
            this.AttributesHaveChanged();
            this.AtualizarCalculoImpostos();   
        }
		
		/// <summary>
		/// Runs only when both name and UF are set. The record returned by MunicipioIBGE.Get
		/// supplies ServicoCodigoMunicipio, which goes through its setter.
		/// </summary>
		private void AtualizarCodigoMunicipio()
		{
			if(_servicoMunicipio == string.Empty || _servicoUf == string.Empty)
				return;

            FiscalLibrary.NotaFiscal.MunicipiosIBGE.MunicipioIBGE municipioIBGE =
                FiscalLibrary.NotaFiscal.MunicipiosIBGE.MunicipioIBGE.Get(_servicoUf, _servicoMunicipio);
            ServicoCodigoMunicipio = municipioIBGE.Codigo;
		}

        /// <summary>
        /// Reads one row, ordered by RpsNumero descending, among other notes of the same unit and
        /// series, and uses the next number, so 41 gives 42. With no such note it starts at 1.
        /// Quotes in the series are doubled for the filter.
        /// </summary>
        public void AtualizarNumeroRpsConformeSerie(string serieRps)
        {
            // Busca o maior RPS Numero desta unidadeOrganizacional, desta série
            // onde o Id seja diferente do Id atual
            NfseViewListInfo nfseViewListInfo =
                NfseViewListInfo.Get(
                string.Format("UnidadeOrganizacionalId='{0}' AND RpsSerie = '{1}' AND Id <> '{2}'",
                UnidadeOrganizacionalId,
                (serieRps ?? string.Empty).Replace("'", "''"),
                this.Id),
                "RpsNumero desc",
                1,
                1,
                true);
            if (nfseViewListInfo.Count > 0)
            {
                this.RpsNumero = nfseViewListInfo[0].RpsNumero + 1;
            }
            else
            {
                this.RpsNumero = 1;
            }
        }

        /// <summary>
        /// Only weekends shift, so the result is Monday to Friday; holidays aren't considered.
        /// </summary>
        public static DateTime CalcularDiaUtil(DateTime dt)
        {
            // Caso a data do vencimento seja sábado, incrementar em 2 dias
            // Caso a data do vencimento seja domingo, incrementar 1 dia
            if (dt.DayOfWeek == DayOfWeek.Saturday)
            {
                dt = dt.AddDays(2);
                return dt;
            }

            if (dt.DayOfWeek == DayOfWeek.Sunday)
            {
                dt = dt.AddDays(1);
                return dt;
            }

            return dt;
        }

        /// <summary>
        /// Sets the field without change notification or dirty marking.
        /// </summary>
        public void SetarNumeroPedidosVinculados(string pedidos)
        {
            _nfseNumeroPedidosVinculados = pedidos;
        }
        #endregion
	}
}
