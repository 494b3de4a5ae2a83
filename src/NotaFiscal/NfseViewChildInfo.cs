/*
 * Holds one read-only row of an NFS-e listing (the note, its RPS, the provider, the client and
 * lookup descriptions) and exposes every column only through getters. The internal Get factory
 * calls the private constructor, which runs Fetch. Fetch copies the current SafeDataReader row
 * into the fields in FetchObject and then calls FetchChildren. No member writes a field after
 * that, so every read returns the values of that one row. Dates are kept as Csla SmartDate values
 * and exposed twice: as a plain DateTime, and as a nullable DateTime that is null when the date is
 * empty. A few getters derive display text or totals from the stored fields.
 */
using System;
using System.ComponentModel;
using Csla;
using Csla.Data;
using Talberia;
using UtilLibrary;

namespace FiscalLibrary.NotaFiscal
{
    /// <summary>
    /// Csla copies business objects by serialization when it moves them between layers, so the
    /// class carries this attribute. Any field added here must also be of a serializable type. The
    /// base class is ReadOnlyBase, and the class declares no setters, so callers can only read the
    /// fetched values.
    /// </summary>
    [Serializable]
    public class NfseViewChildInfo : ReadOnlyBase<NfseViewChildInfo>
    {
        #region Atributos

        /// <summary>
        /// Row key returned by both Id and GetIdValue. It stays Guid.Empty only until FetchObject
        /// reads the "Id" column; a null column also reads back as Guid.Empty through
        /// SafeDataReader.
        /// </summary>
        private Guid _id = Guid.Empty;
        private Guid _rpsLoteId = Guid.Empty;
        private Guid _contatoId = Guid.Empty;
        private string _nfseNumero = String.Empty;
        private string _nfseNumeroAbreviado = string.Empty;
        private string _nfseCodigoVerificacao = String.Empty;
        /// <summary>
        /// Each SmartDate field here and below starts as an empty date built with emptyIsMin set to
        /// true. FetchObject passes that field's EmptyIsMin flag back into GetSmartDate, so the
        /// constructor argument chosen here decides how a null date column is read. With true, an
        /// empty date's Date is DateTime.MinValue.
        /// </summary>
        private SmartDate _nfseDataEmissao = new SmartDate(true);
        private string _nfseSubstituida = string.Empty;
        private int _orgaoGeradorCodigoMunicipio;
        private string _orgaoGeradorUf = String.Empty;
        private SmartDate _competencia = new SmartDate(true);
        private string _outrasInformacoes = String.Empty;
        private decimal _aliquotaIss;
        private decimal _aliquotaPis;
        private decimal _aliquotaCofins;
        private decimal _aliquotaCsll;
        private decimal _aliquotaIr;
        private string _rpsIdTag = String.Empty;
        private string _rpsSerie = String.Empty;
        private int _rpsNumero;
        /// <summary>
        /// These enum defaults never reach a caller, because FetchObject always overwrites both
        /// fields from byte columns before the object is returned.
        /// </summary>
        private RpsTipoEnum _rpsTipo = RpsTipoEnum.RPS;
        private RpsStatusEnum _rpsStatus = RpsStatusEnum.Normal;
        private SmartDate _rpsGeradoDataHora = new SmartDate(true);
        private SmartDate _rpsDataEmissao = new SmartDate(true);
        private SmartDate _dataVencimento = new SmartDate(true);
        private int _codigoNaturezaOperacao;
        /// <summary>
        /// Kept as the raw byte code. Its readable text comes separately from the
        /// RegimeEspecialTributacaoDescricao column.
        /// </summary>
        private Byte _codigoRegimeEspecialTributacao;
        private Boolean _optanteSimplesNacional;
        private Boolean _incentivadorCultural;
        private string _rpsSubstituidoSerie = String.Empty;
        private int _rpsSubstituidoNumero;
        private Byte _rpsSubstituidoTipo;
        private decimal _valorServicos;
        private decimal _valorDeducoes;
        private decimal _valorPis;
        private decimal _valorCofins;
        private decimal _valorInss;
        private decimal _valorIr;
        private decimal _valorCsll;
        private Boolean _issRetido;
        private decimal _valorIss;
        private decimal _outrasRetencoes;
        private decimal _baseCalculo;
        private decimal _valorLiquidoNfse;
        private decimal _valorIssRetido;
        private decimal _descontoCondicionado;
        private decimal _descontoIncondicionado;
        private int _codigoCnae;
        private string _codigoTributacaoMunicipio = String.Empty;
        private string _codigoItemListaServico = String.Empty;
        private string _discriminacao = String.Empty;
        private string _descricao = String.Empty;
        private string _descricaoAdicional = string.Empty;
        private int _servicoCodigoMunicipio;
        private string _servicoMunicipio = String.Empty;
        private string _servicoUf = String.Empty;
        private string _prestadorCnpj = String.Empty;
        private string _prestadorInscricaoMunicipal = String.Empty;
        private string _tomadorCpfCnpj = String.Empty;
        private string _tomadorInscricaoMunicipal = String.Empty;
        private string _tomadorRazaoSocial = String.Empty;
        private string _tomadorEndereco = String.Empty;
        private string _tomadorNumero = String.Empty;
        private string _tomadorComplemento = String.Empty;
        private string _tomadorBairro = String.Empty;
        private string _tomadorMunicipio = String.Empty;
        private string _tomadorUf = String.Empty;
        private int _tomadorCodigoMunicipio;
        /// <summary>
        /// Held as a number, so a postal code with leading zeros loses them. The provider's postal
        /// code further down is held as text instead.
        /// </summary>
        private int _tomadorCep;
        private string _tomadorEmail = String.Empty;
        private string _tomadorTelefone = String.Empty;
        private bool _tomadorRetemISS;
        /// <summary>
        /// The true defaults here and on the next field are always replaced in FetchObject. A null
        /// column arrives as false through SafeDataReader, not as true.
        /// </summary>
        private Boolean _tomadorRetemIR = true;
        private Boolean _tomadorRetemPCC = true;
        private string _intermediarioRazaoSocial = String.Empty;
        private string _intermediarioCpfCnpj = String.Empty;
        private string _intermediarioInscricaoMunicipal = String.Empty;
        private string _construcaoCivilCodigoObra = String.Empty;
        private string _construcaoCivilArt = String.Empty;
        private string _mensagemRetorno = String.Empty;
        /// <summary>
        /// Filled from a string column through NfseStatusRegistroListValue.GetTipo, and turned back
        /// into text by the same helper in StatusRegistroString.
        /// </summary>
        private NfseStatusRegistro _statusRegistro;
        private string _nomeIdentificacaoRapida = String.Empty;
        private Guid _unidadeOrganizacionalId = Guid.Empty;
        private int _numeroLote;
        private string _prestadorRazaoSocial = String.Empty;
        private string _prestadorEndereco = String.Empty;
        private string _prestadorNumero = String.Empty;
        private string _prestadorComplemento = String.Empty;
        private string _prestadorBairro = String.Empty;
        private string _prestadorMunicipio = String.Empty;
        private int _prestadorCodigoMunicipio;
        private string _prestadorCep = String.Empty;
        private string _prestadorEmail = String.Empty;
        private string _prestadorTelefone = String.Empty;
        private string _prestadorNomeFantasia = String.Empty;
        private string _prestadorUf = String.Empty;
        private Boolean _rpsImpresso;
        private string _codigoCnaeDescricao = String.Empty;
        private string _codigoTributacaoMunicipioDescricao = String.Empty;
        private string _codigoItemListaServicoDescricao = String.Empty;
        private string _naturezaOperacaoDescricao = String.Empty;
        private string _regimeEspecialTributacaoDescricao = String.Empty;
        private bool _servicoCnaeRetemPCC;
        private bool _servicoCnaeRetemIR;
        /// <summary>
        /// Holds the stored XML as plain text. Nothing in this class parses or checks it.
        /// </summary>
        private string _xmlEspelho = String.Empty;
        private string _rpsCodigoVerificacao = String.Empty;

        #endregion

        #region Propriedades

        #region Referentes a Nota Fiscal de Serviço Eletrônica

        /// <summary>
        /// Marks Id as the primary key, and not as an identity column, for designers and data
        /// sources that read System.ComponentModel metadata.
        /// </summary>
        [DataObjectField(true, false)]
        public Guid Id
        {
            get { return _id; }
        }

        public Guid RpsLoteId
        {
            get { return _rpsLoteId; }
        }

        public Guid ContatoId
        {
            get { return _contatoId; }
        }

        public string NfseNumero
        {
            get { return _nfseNumero; }
        }

        public string NfseNumeroAbreviado
        {
            get { return _nfseNumeroAbreviado; }
        }

        public string NfseCodigoVerificacao
        {
            get { return _nfseCodigoVerificacao; }
        }

        /// <summary>
        /// Returns SmartDate.Date as is. When the column was null, the date is empty and, because
        /// EmptyIsMin is true, this returns DateTime.MinValue rather than failing.
        /// </summary>
        public DateTime NfseDataEmissao
        {
            get { return _nfseDataEmissao.Date; }
        }

        /// <summary>
        /// Despite its name, this returns a nullable DateTime, not text. It checks SmartDate.Text:
        /// an empty date gives empty Text, so the result is null. Any real date gives the same
        /// value as NfseDataEmissao. Bind this one where an empty date must show blank instead of
        /// the minimum date.
        /// </summary>
        public DateTime? NfseDataEmissaoString
        {
            get
            {
                return (String.IsNullOrEmpty(_nfseDataEmissao.Text))
                           ? (DateTime?) null
                           : _nfseDataEmissao.Date;
            }
        }

        public string NfseSubstituida
        {
            get { return _nfseSubstituida; }
        }

        public int OrgaoGeradorCodigoMunicipio
        {
            get { return _orgaoGeradorCodigoMunicipio; }
        }

        public string OrgaoGeradorUf
        {
            get { return _orgaoGeradorUf; }
        }

        public DateTime Competencia
        {
            get { return _competencia.Date; }
        }

        /// <summary>
        /// Same null-for-empty rule as NfseDataEmissaoString, applied to the competence date.
        /// </summary>
        public DateTime? CompetenciaString
        {
            get
            {
                return (String.IsNullOrEmpty(_competencia.Text))
                           ? (DateTime?) null
                           : _competencia.Date;
            }
        }

        public string OutrasInformacoes
        {
            get { return _outrasInformacoes; }
        }

        public decimal AliquotaIss
        {
            get { return _aliquotaIss; }
        }

        public decimal AliquotaPis
        {
            get { return _aliquotaPis; }
        }

        public decimal AliquotaCofins
        {
            get { return _aliquotaCofins; }
        }

        public decimal AliquotaCsll
        {
            get { return _aliquotaCsll; }
        }

        public decimal AliquotaIr
        {
            get { return _aliquotaIr; }
        }

        #endregion

        #region Referentes ao RPS associado

        public string RpsIdTag
        {
            get { return _rpsIdTag; }
        }

        public string RpsSerie
        {
            get { return _rpsSerie; }
        }

        public int RpsNumero
        {
            get { return _rpsNumero; }
        }

        /// <summary>
        /// The value comes from an unchecked byte-to-enum cast in FetchObject. A stored byte with
        /// no matching member still produces a value of this type, so a switch over it needs a
        /// default branch.
        /// </summary>
        public RpsTipoEnum RpsTipo
        {
            get { return _rpsTipo; }
        }

        public RpsStatusEnum RpsStatus
        {
            get { return _rpsStatus; }
        }

        public DateTime RpsGeradoDataHora
        {
            get { return _rpsGeradoDataHora.Date; }
        }

        /// <summary>
        /// Null when the generated date/time is empty, otherwise the same value as
        /// RpsGeradoDataHora.
        /// </summary>
        public DateTime? RpsGeradoDataHoraString
        {
            get
            {
                return (String.IsNullOrEmpty(_rpsGeradoDataHora.Text))
                           ? (DateTime?) null
                           : _rpsGeradoDataHora.Date;
            }
        }

        public DateTime RpsDataEmissao
        {
            get { return _rpsDataEmissao.Date; }
        }

        /// <summary>
        /// Null when the RPS issue date is empty, otherwise the same value as RpsDataEmissao.
        /// </summary>
        public DateTime? RpsDataEmissaoString
        {
            get
            {
                return (String.IsNullOrEmpty(_rpsDataEmissao.Text))
                           ? (DateTime?) null
                           : _rpsDataEmissao.Date;
            }
        }

        public DateTime DataVencimento
        {
            get { return _dataVencimento.Date; }
        }

        /// <summary>
        /// Null when the due date is empty, otherwise the same value as DataVencimento.
        /// </summary>
        public DateTime? DataVencimentoString
        {
            get
            {
                return (String.IsNullOrEmpty(_dataVencimento.Text))
                           ? (DateTime?) null
                           : _dataVencimento.Date;
            }
        }

        public int CodigoNaturezaOperacao
        {
            get { return _codigoNaturezaOperacao; }
        }

        public byte CodigoRegimeEspecialTributacao
        {
            get { return _codigoRegimeEspecialTributacao; }
        }

        public Boolean OptanteSimplesNacional
        {
            get { return _optanteSimplesNacional; }
        }

        public Boolean IncentivadorCultural
        {
            get { return _incentivadorCultural; }
        }

        public string RpsSubstituidoSerie
        {
            get { return _rpsSubstituidoSerie; }
        }

        public int RpsSubstituidoNumero
        {
            get { return _rpsSubstituidoNumero; }
        }

        /// <summary>
        /// Unlike RpsTipo, the replaced RPS type is exposed as the raw byte and is not cast to
        /// RpsTipoEnum.
        /// </summary>
        public byte RpsSubstituidoTipo
        {
            get { return _rpsSubstituidoTipo; }
        }

        public decimal ValorServicos
        {
            get { return _valorServicos; }
        }

        public decimal ValorDeducoes
        {
            get { return _valorDeducoes; }
        }

        public decimal ValorPis
        {
            get { return _valorPis; }
        }

        public decimal ValorCofins
        {
            get { return _valorCofins; }
        }

        public decimal ValorInss
        {
            get { return _valorInss; }
        }

        public decimal ValorIr
        {
            get { return _valorIr; }
        }

        public decimal ValorCsll
        {
            get { return _valorCsll; }
        }

        public Boolean IssRetido
        {
            get { return _issRetido; }
        }

        public decimal ValorIss
        {
            get { return _valorIss; }
        }

        public decimal OutrasRetencoes
        {
            get { return _outrasRetencoes; }
        }

        public decimal BaseCalculo
        {
            get { return _baseCalculo; }
        }

        public decimal ValorLiquidoNfse
        {
            get { return _valorLiquidoNfse; }
        }

        public decimal ValorIssRetido
        {
            get { return _valorIssRetido; }
        }

        public decimal DescontoCondicionado
        {
            get { return _descontoCondicionado; }
        }

        public decimal DescontoIncondicionado
        {
            get { return _descontoIncondicionado; }
        }

        public int CodigoCnae
        {
            get { return _codigoCnae; }
        }

        public string CodigoTributacaoMunicipio
        {
            get { return _codigoTributacaoMunicipio; }
        }

        public string CodigoItemListaServico
        {
            get { return _codigoItemListaServico; }
        }

        public string Discriminacao
        {
            get { return _discriminacao; }
        }

        public string Descricao
        {
            get { return _descricao; }
        }

        public string DescricaoAdicional
        {
            get { return _descricaoAdicional; }
        }

        public int ServicoCodigoMunicipio
        {
            get { return _servicoCodigoMunicipio; }
        }

        public string ServicoMunicipio
        {
            get { return _servicoMunicipio; }
        }

        public string ServicoUf
        {
            get { return _servicoUf; }
        }

        public string PrestadorCnpj
        {
            get { return _prestadorCnpj; }
        }

        public string PrestadorInscricaoMunicipal
        {
            get { return _prestadorInscricaoMunicipal; }
        }

        public string TomadorCpfCnpj
        {
            get { return _tomadorCpfCnpj; }
        }

        /// <summary>
        /// Computed on every read from the stored raw digits by FormatHelpers.FormatarCpfCnpj.
        /// TomadorCpfCnpj keeps the unformatted value for comparisons and lookups.
        /// </summary>
        public string TomadorCpfCnpjFormatado
        {
            get { return FormatHelpers.FormatarCpfCnpj(_tomadorCpfCnpj); }
        }

        public string TomadorInscricaoMunicipal
        {
            get { return _tomadorInscricaoMunicipal; }
        }

        public string TomadorRazaoSocial
        {
            get { return _tomadorRazaoSocial; }
        }

        public string TomadorEndereco
        {
            get { return _tomadorEndereco; }
        }

        public string TomadorNumero
        {
            get { return _tomadorNumero; }
        }

        public string TomadorComplemento
        {
            get { return _tomadorComplemento; }
        }

        public string TomadorBairro
        {
            get { return _tomadorBairro; }
        }

        public string TomadorMunicipio
        {
            get { return _tomadorMunicipio; }
        }

        public string TomadorUf
        {
            get { return _tomadorUf; }
        }

        public int TomadorCodigoMunicipio
        {
            get { return _tomadorCodigoMunicipio; }
        }

        public int TomadorCep
        {
            get { return _tomadorCep; }
        }

        public string TomadorEmail
        {
            get { return _tomadorEmail; }
        }

        public string TomadorTelefone
        {
            get { return _tomadorTelefone; }
        }

        /// <summary>
        /// Picks a mask by length alone and does not check that the characters are digits.
        /// </summary>
        public string TomadorTelefoneFormatado
        {
            get
            {
                // Ten characters gets the mask with a four-digit prefix after the area code. The
                // mask has exactly ten # slots.
                if (_tomadorTelefone.Length == 10)
                    return MaskedString.RenderMask(_tomadorTelefone, "(##) ####-####");
                // Eleven characters gets the five-digit-prefix mask, which has exactly eleven #
                // slots.
                if (_tomadorTelefone.Length == 11)
                    return MaskedString.RenderMask(_tomadorTelefone, "(##) #####-####");
                // Any other length, including empty, is returned unformatted. The field is never
                // null here, because SafeDataReader.GetString turns a null column into an empty
                // string.
                return _tomadorTelefone;
            }
        }

        public bool TomadorRetemISS
        {
            get { return _tomadorRetemISS; }
        }

        public Boolean TomadorRetemIR
        {
            get { return _tomadorRetemIR; }
        }

        /// <summary>
        /// Stored flag from the row. The derived NotaRetevePCC below does not consult it; that
        /// property looks only at the amounts.
        /// </summary>
        public Boolean TomadorRetemPCC
        {
            get { return _tomadorRetemPCC; }
        }

        public string IntermediarioRazaoSocial
        {
            get { return _intermediarioRazaoSocial; }
        }

        public string IntermediarioCpfCnpj
        {
            get { return _intermediarioCpfCnpj; }
        }

        public string IntermediarioInscricaoMunicipal
        {
            get { return _intermediarioInscricaoMunicipal; }
        }

        public string ConstrucaoCivilCodigoObra
        {
            get { return _construcaoCivilCodigoObra; }
        }

        public string ConstrucaoCivilArt
        {
            get { return _construcaoCivilArt; }
        }

        #endregion

        #region Parâmetros de controle

        public string MensagemRetorno
        {
            get { return _mensagemRetorno; }
        }

        /// <summary>
        /// Enum form of the status, converted from the stored text when the row is fetched.
        /// </summary>
        public NfseStatusRegistro StatusRegistro
        {
            get { return _statusRegistro; }
        }

        /// <summary>
        /// Converts the enum back to its listed name on every read through the same helper that
        /// parsed it in FetchObject.
        /// </summary>
        public string StatusRegistroString
        {
            get { return NfseStatusRegistroListValue.GetName(_statusRegistro); }
        }

        public string NomeIdentificacaoRapida
        {
            get { return _nomeIdentificacaoRapida; }
        }

        /// <summary>
        /// Hands the row Guid to the Csla base class as this object's identity value. Two instances
        /// fetched from the same row therefore carry the same identity.
        /// </summary>
        protected override object GetIdValue()
        {
            return _id;
        }

        #endregion

        #region Substituidos por Empresa

        /// <summary>
        /// Placed with the company-level values, but read from its own column just like the other
        /// fields.
        /// </summary>
        public Guid UnidadeOrganizacionalId
        {
            get { return _unidadeOrganizacionalId; }
        }

        public int NumeroLote
        {
            get { return _numeroLote; }
        }

        public string PrestadorRazaoSocial
        {
            get { return _prestadorRazaoSocial; }
        }

        public string PrestadorEndereco
        {
            get { return _prestadorEndereco; }
        }

        public string PrestadorNumero
        {
            get { return _prestadorNumero; }
        }

        public string PrestadorComplemento
        {
            get { return _prestadorComplemento; }
        }

        public string PrestadorBairro
        {
            get { return _prestadorBairro; }
        }

        public string PrestadorMunicipio
        {
            get { return _prestadorMunicipio; }
        }

        public int PrestadorCodigoMunicipio
        {
            get { return _prestadorCodigoMunicipio; }
        }

        /// <summary>
        /// Text, unlike TomadorCep, so any leading zeros stored in the column are kept as they are.
        /// </summary>
        public string PrestadorCep
        {
            get { return _prestadorCep; }
        }

        public string PrestadorEmail
        {
            get { return _prestadorEmail; }
        }

        public string PrestadorTelefone
        {
            get { return _prestadorTelefone; }
        }

        public string PrestadorNomeFantasia
        {
            get { return _prestadorNomeFantasia; }
        }

        public string PrestadorUf
        {
            get { return _prestadorUf; }
        }

        /// <summary>
        /// Flag read from the row. Nothing in this class changes it after the fetch.
        /// </summary>
        public Boolean RpsImpresso
        {
            get { return _rpsImpresso; }
        }

        public string CodigoCnaeDescricao
        {
            get { return _codigoCnaeDescricao; }
        }

        public string CodigoTributacaoMunicipioDescricao
        {
            get { return _codigoTributacaoMunicipioDescricao; }
        }

        public string CodigoItemListaServicoDescricao
        {
            get { return _codigoItemListaServicoDescricao; }
        }

        public string NaturezaOperacaoDescricao
        {
            get { return _naturezaOperacaoDescricao; }
        }

        public string RegimeEspecialTributacaoDescricao
        {
            get { return _regimeEspecialTributacaoDescricao; }
        }

        /// <summary>
        /// The retention flags from the service's CNAE entry are kept apart from the client's
        /// TomadorRetemPCC and TomadorRetemIR flags. Callers must choose which of the two they
        /// need.
        /// </summary>
        public bool ServicoCnaeRetemPCC
        {
            get { return _servicoCnaeRetemPCC; }
        }

        public bool ServicoCnaeRetemIR
        {
            get { return _servicoCnaeRetemIR; }
        }

        /// <summary>
        /// Returned exactly as read. It is empty when the column is null.
        /// </summary>
        public string XmlEspelho
        {
            get { return _xmlEspelho; }
        }

        public string RpsCodigoVerificacao
        {
            get { return _rpsCodigoVerificacao; }
        }

        #endregion

        #region Propriedades Derivadas

        /// <summary>
        /// Sums the three amounts through their properties. For example, PIS 6.50 + COFINS 30.00 +
        /// CSLL 10.00 gives 46.50. ValorIr and ValorInss are not part of this total.
        /// </summary>
        public decimal ValorTotalPCC
        {
            get { return ValorPis + ValorCofins + ValorCsll; }
        }

        /// <summary>
        /// True only when the PIS+COFINS+CSLL total is strictly positive. With all three at zero,
        /// as on a row whose amount columns are null, the result is false. A negative total would
        /// also give false.
        /// </summary>
        public bool NotaRetevePCC
        {
            get
            {
                if (ValorTotalPCC > 0)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion

        #endregion

        #region Construtores

        /// <summary>
        /// The only way to create an instance. Its internal access limits callers to this assembly.
        /// The reader must already be positioned on the wanted row: Get neither advances it nor
        /// checks that a row exists, and it reads only the current row.
        /// </summary>
        internal static NfseViewChildInfo Get(SafeDataReader dr)
        {
            return new NfseViewChildInfo(dr);
        }

        /// <summary>
        /// Private, so no code outside the class can build a half-filled object. All fields are
        /// assigned before Get returns the instance.
        /// </summary>
        private NfseViewChildInfo(SafeDataReader dr)
        {
            Fetch(dr);
        }

        #endregion

        #region Métodos Internos

        /// <summary>
        /// Fills the scalar fields first and then runs FetchChildren, which reads nothing. The
        /// reader is left on the same row for the caller to advance.
        /// </summary>
        private void Fetch(SafeDataReader dr)
        {
            FetchObject(dr);
            FetchChildren(dr);
        }

        /// <summary>
        /// Reads each column by name through SafeDataReader. Null values become empty strings,
        /// zero, false or Guid.Empty. A column name absent from the query makes the lookup throw,
        /// so a new field needs a matching column in every query that feeds this reader.
        /// </summary>
        private void FetchObject(SafeDataReader dr)
        {
            _id = dr.GetGuid("Id");
            _rpsLoteId = dr.GetGuid("RpsLoteId");
            _unidadeOrganizacionalId = dr.GetGuid("UnidadeOrganizacionalId");
            _contatoId = dr.GetGuid("ContatoId");
            _nfseNumero = dr.GetString("NfseNumero");
            _nfseNumeroAbreviado = dr.GetString("NfseNumeroAbreviado");
            _nfseCodigoVerificacao = dr.GetString("NfseCodigoVerificacao");
            // Passes the field's own EmptyIsMin flag and asks for a local DateTimeKind. A null
            // column yields an empty SmartDate whose Date is DateTime.MinValue, which the nullable
            // getters then report as null.
            _nfseDataEmissao = dr.GetSmartDate("NfseDataEmissao", _nfseDataEmissao.EmptyIsMin, DateTimeKind.Local);
            _nfseSubstituida = dr.GetString("NfseSubstituida");
            _orgaoGeradorCodigoMunicipio = dr.GetInt32("OrgaoGeradorCodigoMunicipio");
            _orgaoGeradorUf = dr.GetString("OrgaoGeradorUf");
            _competencia = dr.GetSmartDate("Competencia", _competencia.EmptyIsMin, DateTimeKind.Local);
            _outrasInformacoes = dr.GetString("OutrasInformacoes");
            _aliquotaIss = dr.GetDecimal("AliquotaIss");
            _aliquotaPis = dr.GetDecimal("AliquotaPis");
            _aliquotaCofins = dr.GetDecimal("AliquotaCofins");
            _aliquotaCsll = dr.GetDecimal("AliquotaCsll");
            _aliquotaIr = dr.GetDecimal("AliquotaIr");
            _rpsIdTag = dr.GetString("RpsIdTag");
            _rpsSerie = dr.GetString("RpsSerie");
            _rpsNumero = dr.GetInt32("RpsNumero");
            // Both RPS columns are read as bytes and cast directly to their enums, with no range
            // check.
            _rpsTipo = (RpsTipoEnum) dr.GetByte("RpsTipo");
            _rpsStatus = (RpsStatusEnum) dr.GetByte("RpsStatus");
            _rpsGeradoDataHora = dr.GetSmartDate("RpsGeradoDataHora", _rpsGeradoDataHora.EmptyIsMin, DateTimeKind.Local);
            _rpsDataEmissao = dr.GetSmartDate("RpsDataEmissao", _rpsDataEmissao.EmptyIsMin, DateTimeKind.Local);
            _dataVencimento = dr.GetSmartDate("DataVencimento", _dataVencimento.EmptyIsMin, DateTimeKind.Local);
            _codigoNaturezaOperacao = dr.GetInt32("CodigoNaturezaOperacao");
            // Stays a byte. A larger value stored in this column would not fit the GetByte read.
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
            // Read as a 32-bit integer, matching the numeric field that holds the client's postal
            // code.
            _tomadorCep = dr.GetInt32("TomadorCep");
            _tomadorEmail = dr.GetString("TomadorEmail");
            _tomadorTelefone = dr.GetString("TomadorTelefone");
            _tomadorRetemISS = dr.GetBoolean("TomadorRetemISS");
            // Overwrites the true default from the declaration. A null column becomes false here.
            _tomadorRetemIR = dr.GetBoolean("TomadorRetemIR");
            _tomadorRetemPCC = dr.GetBoolean("TomadorRetemPCC");
            _intermediarioRazaoSocial = dr.GetString("IntermediarioRazaoSocial");
            _intermediarioCpfCnpj = dr.GetString("IntermediarioCpfCnpj");
            _intermediarioInscricaoMunicipal = dr.GetString("IntermediarioInscricaoMunicipal");
            _construcaoCivilCodigoObra = dr.GetString("ConstrucaoCivilCodigoObra");
            _construcaoCivilArt = dr.GetString("ConstrucaoCivilArt");
            _mensagemRetorno = dr.GetString("MensagemRetorno");
            // Reads the status as text and maps it with GetTipo. How text with no match is treated
            // depends on that helper, not on this class.
            _statusRegistro = NfseStatusRegistroListValue.GetTipo(dr.GetString("StatusRegistro"));
            _nomeIdentificacaoRapida = dr.GetString("NomeIdentificacaoRapida");
            _numeroLote = dr.GetInt32("NumeroLote");
            _prestadorRazaoSocial = dr.GetString("PrestadorRazaoSocial");
            _prestadorEndereco = dr.GetString("PrestadorEndereco");
            _prestadorNumero = dr.GetString("PrestadorNumero");
            _prestadorComplemento = dr.GetString("PrestadorComplemento");
            _prestadorBairro = dr.GetString("PrestadorBairro");
            _prestadorMunicipio = dr.GetString("PrestadorMunicipio");
            _prestadorCodigoMunicipio = dr.GetInt32("PrestadorCodigoMunicipio");
            // Read as a string, keeping the provider's postal code in its stored text form.
            _prestadorCep = dr.GetString("PrestadorCep");
            _prestadorEmail = dr.GetString("PrestadorEmail");
            _prestadorTelefone = dr.GetString("PrestadorTelefone");
            _prestadorNomeFantasia = dr.GetString("PrestadorNomeFantasia");
            _prestadorUf = dr.GetString("PrestadorUf");
            _rpsImpresso = dr.GetBoolean("RpsImpresso");
            _codigoCnaeDescricao = dr.GetString("CodigoCnaeDescricao");
            _codigoTributacaoMunicipioDescricao = dr.GetString("CodigoTributacaoMunicipioDescricao");
            _codigoItemListaServicoDescricao = dr.GetString("CodigoItemListaServicoDescricao");
            _naturezaOperacaoDescricao = dr.GetString("NaturezaOperacaoDescricao");
            _regimeEspecialTributacaoDescricao = dr.GetString("RegimeEspecialTributacaoDescricao");
            _servicoCnaeRetemPCC = dr.GetBoolean("ServicoCnaeRetemPCC");
            _servicoCnaeRetemIR = dr.GetBoolean("ServicoCnaeRetemIR");
            _xmlEspelho = dr.GetString("XmlEspelho");
            // Last column read. After this line every field holds the current row's value, and
            // FetchChildren follows without touching the reader.
            _rpsCodigoVerificacao = dr.GetString("RpsCodigoVerificacao");
        }

        // ReSharper disable once UnusedParameter.Local
        private void FetchChildren(SafeDataReader dr)
        {
        }

        #endregion
    }
}
