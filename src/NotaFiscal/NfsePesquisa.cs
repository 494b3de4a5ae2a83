/*
 * Holds a set of search criteria over Nfse and Rps columns as a CSLA business object and turns
 * them into a textual filter expression. Each criterion is a property whose setter folds null to
 * an empty string, sometimes formats or trims the value, stores it only when it differs and then
 * reports the change through PropertyHasChanged. GetFilter reads the backing fields in a fixed
 * order and appends one condition per non-empty criterion, joined by AND. When GenericFilter is
 * set, it also appends a parenthesized OR group, removes the trailing connector and caches the
 * text that Filter returns. The two RpsGeradoDataHora bounds keep each other ordered through
 * AjustarDataAte and AjustarDataDe, and instances are created only through New.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using Csla;
using Talberia;
using TalberiaCsla;
using Validations = Talberia.Validations;
using UtilLibrary;

namespace FiscalLibrary.NotaFiscal
{
    /// <summary>
    /// CSLA business objects are marked serializable so the framework can copy them by
    /// serialization; every field below is plain data, so the whole set of criteria travels with
    /// the object.
    /// </summary>
    [Serializable]
    public class NfsePesquisa : Csla.Core.BusinessBase
    {
        #region ReadOnly Properties

        /// <summary>
        /// Returns the text cached by the most recent GetFilter call. It is empty until GetFilter
        /// runs and is not rebuilt when a criterion changes afterwards, so call GetFilter first
        /// whenever the current criteria matter.
        /// </summary>
        public string Filter
        {
            get { return _filter; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Written only at the end of GetFilter, which keeps Filter and GetFilter's return value
        /// identical right after a call.
        /// </summary>
        private string _filter = string.Empty;

        /// <summary>
        /// Guid.Empty means no criterion: GetFilter adds an Id condition only for a non-empty Guid.
        /// </summary>
        private Guid _id = Guid.Empty;
        /// <summary>
        /// DataObjectField(true, false) tells data-binding designers that Id is the key field and
        /// not an identity column; it does not affect the filter text.
        /// </summary>
        [System.ComponentModel.DataObjectField(true, false)]
        public Guid Id
        {
            get { return _id; }
            set
            {
                // The value is compared before it is assigned, so writing the same value again
                // raises no notification and leaves the object's dirty state as it was; every
                // setter in the class follows this pattern.
                if (!this._id.Equals(value))
                {
                    this._id = value;
                    // PropertyHasChanged is the CSLA base-class hook that marks the object dirty
                    // and raises PropertyChanged for the given name, so the string must match the
                    // property name exactly for bound controls to refresh.
                    this.PropertyHasChanged("Id");
                }
            }
        }

        private Guid _rpsLoteId = Guid.Empty;
        /// <summary>
        /// Uses the same Guid.Empty convention as Id; a set value becomes an equality condition on
        /// RpsLoteId in GetFilter.
        /// </summary>
        public Guid RpsLoteId
        {
            get { return _rpsLoteId; }
            set
            {
                if (!this._rpsLoteId.Equals(value))
                {
                    this._rpsLoteId = value;
                    this.PropertyHasChanged("RpsLoteId");
                }
            }
        }
        
        /// <summary>
        /// Starts empty rather than null, so the Equals call in the setter and the IsNullOrEmpty
        /// test in GetFilter never meet a null field.
        /// </summary>
        private string _nfseNumero = string.Empty;
        /// <summary>
        /// In GetFilter this becomes a contains match, LIKE '%value%', on the FilterParser.Parse
        /// result; the GenericFilter OR group also searches this column the same way.
        /// </summary>
        public string NfseNumero
        {
            get { return _nfseNumero; }
            set
            {
                // Null is folded to empty so the field is never null; a null field would make the
                // _nfseNumero.Equals call below throw on the next assignment. Every text setter in
                // the class starts this way.
                if (value == null)
                    value = string.Empty;

                if (!this._nfseNumero.Equals(value))
                {
                    this._nfseNumero = value;
                    this.PropertyHasChanged("NfseNumero");
                }
            }
        }
        
        private string _nfseNumeroAbreviado = string.Empty;
        /// <summary>
        /// Matched as a contains pattern, both as its own criterion and inside the GenericFilter OR
        /// group.
        /// </summary>
        public string NfseNumeroAbreviado
        {
            get { return _nfseNumeroAbreviado; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._nfseNumeroAbreviado.Equals(value))
                {
                    this._nfseNumeroAbreviado = value;
                    this.PropertyHasChanged("NfseNumeroAbreviado");
                }
            }
        }
        
        private string _nfseCodigoVerificacao = string.Empty;
        /// <summary>
        /// Matched only as its own criterion, as a contains pattern.
        /// </summary>
        public string NfseCodigoVerificacao
        {
            get { return _nfseCodigoVerificacao; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._nfseCodigoVerificacao.Equals(value))
                {
                    this._nfseCodigoVerificacao = value;
                    this.PropertyHasChanged("NfseCodigoVerificacao");
                }
            }
        }

        /// <summary>
        /// Kept as text. GetFilter parses it with DateTime.TryParse under the current culture and
        /// emits NfseDataEmissao &gt;= value in the sortable "s" format. Text that does not parse
        /// adds no condition.
        /// </summary>
        private string _nfseDataEmissaoDe = string.Empty;
        public string NfseDataEmissaoDe
        {
            get { return _nfseDataEmissaoDe; }
            set
            {
                if (value == null) value = string.Empty;

                if (!this._nfseDataEmissaoDe.Equals(value))
                {
                    this._nfseDataEmissaoDe = value;
                    this.PropertyHasChanged("NfseDataEmissaoDe");
                }
            }
        }

        /// <summary>
        /// Upper bound. GetFilter adds one day and compares with a strict less-than, so the whole
        /// end day is included: a date-only value that parses as midnight on the 10th yields
        /// NfseDataEmissao &lt; midnight on the 11th. This pair is not reordered by its setters,
        /// unlike the RpsGeradoDataHora pair.
        /// </summary>
        private string _nfseDataEmissaoAte = string.Empty;
        public string NfseDataEmissaoAte
        {
            get { return _nfseDataEmissaoAte; }
            set
            {
                if (value == null) value = string.Empty;

                if (!this._nfseDataEmissaoAte.Equals(value))
                {
                    this._nfseDataEmissaoAte = value;
                    this.PropertyHasChanged("NfseDataEmissaoAte");
                }
            }
        }

        private string _nfseSubstituida = string.Empty;
        /// <summary>
        /// Matched as a contains pattern.
        /// </summary>
        public string NfseSubstituida
        {
            get { return _nfseSubstituida; }
            set
            {
                if (value == null) value = string.Empty;

                if (!this._nfseSubstituida.Equals(value))
                {
                    this._nfseSubstituida = value;
                    this.PropertyHasChanged("NfseSubstituida");
                }
            }
        }
        
        private string _orgaoGeradorCodigoMunicipio = string.Empty;
        /// <summary>
        /// Matched with LIKE 'value' and no added % wildcards, so only the pattern the parsed value
        /// forms on its own matches; OrgaoGeradorUf below is a contains match instead.
        /// </summary>
        public string OrgaoGeradorCodigoMunicipio
        {
            get { return _orgaoGeradorCodigoMunicipio; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._orgaoGeradorCodigoMunicipio.Equals(value))
                {
                    this._orgaoGeradorCodigoMunicipio = value;
                    this.PropertyHasChanged("OrgaoGeradorCodigoMunicipio");
                }
            }
        }
        
        private string _orgaoGeradorUf = string.Empty;
        /// <summary>
        /// Matched as a contains pattern.
        /// </summary>
        public string OrgaoGeradorUf
        {
            get { return _orgaoGeradorUf; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._orgaoGeradorUf.Equals(value))
                {
                    this._orgaoGeradorUf = value;
                    this.PropertyHasChanged("OrgaoGeradorUf");
                }
            }
        }

        /// <summary>
        /// Lower bound on Competencia, parsed and formatted by the same rules as NfseDataEmissaoDe.
        /// </summary>
        private string _competenciaDe = string.Empty;
        public string CompetenciaDe
        {
            get { return _competenciaDe; }
            set
            {
                if (value == null) value = string.Empty;

                if (!this._competenciaDe.Equals(value))
                {
                    this._competenciaDe = value;
                    this.PropertyHasChanged("CompetenciaDe");
                }
            }
        }

        /// <summary>
        /// Upper bound on Competencia, shifted one day forward and compared with less-than, so the
        /// chosen end day is included.
        /// </summary>
        private string _competenciaAte = string.Empty;
        public string CompetenciaAte
        {
            get { return _competenciaAte; }
            set
            {
                if (value == null) value = string.Empty;

                if (!this._competenciaAte.Equals(value))
                {
                    this._competenciaAte = value;
                    this.PropertyHasChanged("CompetenciaAte");
                }
            }
        }

        private string _outrasInformacoes = string.Empty;
        /// <summary>
        /// Matched as a contains pattern.
        /// </summary>
        public string OutrasInformacoes
        {
            get { return _outrasInformacoes; }
            set
            {
                if (value == null)  
                    value = string.Empty;

                if (!this._outrasInformacoes.Equals(value))
                {
                    this._outrasInformacoes = value;
                    this.PropertyHasChanged("OutrasInformacoes");
                }
            }
        }
        
        /// <summary>
        /// The aliquota criteria, like the valor criteria further down, stay text and are matched
        /// with LIKE 'value' without added wildcards, so GetFilter makes no numeric comparison and
        /// no range for them.
        /// </summary>
        private string _aliquotaIss = string.Empty;
        public string AliquotaIss
        {
            get { return _aliquotaIss; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._aliquotaIss.Equals(value))
                {
                    this._aliquotaIss = value;
                    this.PropertyHasChanged("AliquotaIss");
                }
            }
        }
        
        private string _aliquotaPis = string.Empty;
        public string AliquotaPis
        {
            get { return _aliquotaPis; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._aliquotaPis.Equals(value))
                {
                    this._aliquotaPis = value;
                    this.PropertyHasChanged("AliquotaPis");
                }
            }
        }
        
        private string _aliquotaCofins = string.Empty;
        public string AliquotaCofins
        {
            get { return _aliquotaCofins; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._aliquotaCofins.Equals(value))
                {
                    this._aliquotaCofins = value;
                    this.PropertyHasChanged("AliquotaCofins");
                }
            }
        }
        
        private string _aliquotaCsll = string.Empty;
        public string AliquotaCsll
        {
            get { return _aliquotaCsll; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._aliquotaCsll.Equals(value))
                {
                    this._aliquotaCsll = value;
                    this.PropertyHasChanged("AliquotaCsll");
                }
            }
        }
        
        private string _aliquotaIr = string.Empty;
        public string AliquotaIr
        {
            get { return _aliquotaIr; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._aliquotaIr.Equals(value))
                {
                    this._aliquotaIr = value;
                    this.PropertyHasChanged("AliquotaIr");
                }
            }
        }
        
        private string _rpsIdTag = string.Empty;
        /// <summary>
        /// Matched as a contains pattern.
        /// </summary>
        public string RpsIdTag
        {
            get { return _rpsIdTag; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._rpsIdTag.Equals(value))
                {
                    this._rpsIdTag = value;
                    this.PropertyHasChanged("RpsIdTag");
                }
            }
        }
        
        private string _rpsSerie = string.Empty;
        /// <summary>
        /// Matched with LIKE 'value' without added wildcards.
        /// </summary>
        public string RpsSerie
        {
            get { return _rpsSerie; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._rpsSerie.Equals(value))
                {
                    this._rpsSerie = value;
                    this.PropertyHasChanged("RpsSerie");
                }
            }
        }
        
        private string _rpsNumero = string.Empty;
        /// <summary>
        /// Matched with LIKE 'value' without added wildcards; the GenericFilter OR group tests
        /// RpsNumero in the same wildcard-free form.
        /// </summary>
        public string RpsNumero
        {
            get { return _rpsNumero; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._rpsNumero.Equals(value))
                {
                    this._rpsNumero = value;
                    this.PropertyHasChanged("RpsNumero");
                }
            }
        }
        
        private string _rpsTipo = string.Empty;
        /// <summary>
        /// RpsTipo and RpsStatus below are both matched with LIKE 'value' without added wildcards.
        /// </summary>
        public string RpsTipo
        {
            get { return _rpsTipo; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._rpsTipo.Equals(value))
                {
                    this._rpsTipo = value;
                    this.PropertyHasChanged("RpsTipo");
                }
            }
        }
        
        private string _rpsStatus = string.Empty;
        public string RpsStatus
        {
            get { return _rpsStatus; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._rpsStatus.Equals(value))
                {
                    this._rpsStatus = value;
                    this.PropertyHasChanged("RpsStatus");
                }
            }
        }

        /// <summary>
        /// Lower bound on RpsGeradoDataHora, parsed like the other date criteria. Its setter and
        /// the setter of _rpsGeradoDataHoraAte keep the pair ordered.
        /// </summary>
        private string _rpsGeradoDataHoraDe = string.Empty;
        public string RpsGeradoDataHoraDe
        {
            get { return _rpsGeradoDataHoraDe; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!_rpsGeradoDataHoraDe.Equals(value))
                {
                    this._rpsGeradoDataHoraDe = value;
                    PropertyHasChanged("RpsGeradoDataHoraDe");

                    // Runs after the new start is stored and announced, so AjustarDataAte reads
                    // the new value. If the start is now later than the end, the end is raised to
                    // match it.
                    AjustarDataAte();
                }
            }
        }

        /// <summary>
        /// A typed view of RpsGeradoDataHoraDe for date editors. The getter returns null when the
        /// text does not parse. The setter writes back through the string property, so the
        /// notification goes out under the name RpsGeradoDataHoraDe and the ordering adjustment
        /// still runs.
        /// </summary>
        public DateTime? RpsGeradoDataHoraDe_Edit
        {
            get
            {
                DateTime data;
                // DateTime.TryParse and ToShortDateString in the setter both follow the current
                // culture.
                if (!DateTime.TryParse(this._rpsGeradoDataHoraDe, out data))
                    return null;
                return data;
            }
            set
            {
                // Null clears the criterion. Any other value keeps only its date in short format,
                // so a time of day is dropped: 14:30 on some day is stored as that day and reads
                // back as its midnight.
                if (value == null)
                    this.RpsGeradoDataHoraDe = string.Empty;
                else
                    this.RpsGeradoDataHoraDe = value.Value.ToShortDateString();
            }
        }
        
        /// <summary>
        /// Upper bound on RpsGeradoDataHora. GetFilter shifts it one day forward for a less-than
        /// test, so the chosen day is included.
        /// </summary>
        private string _rpsGeradoDataHoraAte = string.Empty;
        public string RpsGeradoDataHoraAte
        {
            get { return _rpsGeradoDataHoraAte; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!_rpsGeradoDataHoraAte.Equals(value))
                {
                    this._rpsGeradoDataHoraAte = value;
                    PropertyHasChanged("RpsGeradoDataHoraAte");

                    // Runs after the new end is stored, so AjustarDataDe compares against it. If
                    // the end is now earlier than the start, the start is lowered to match it.
                    AjustarDataDe();
                }
            }
        }

        /// <summary>
        /// Mirrors RpsGeradoDataHoraDe_Edit for the end bound: it returns null for unparsable text
        /// and writes back through the string property in short date format, so its adjustment
        /// still runs.
        /// </summary>
        public DateTime? RpsGeradoDataHoraAte_Edit
        {
            get
            {
                DateTime data;
                if (!DateTime.TryParse(this._rpsGeradoDataHoraAte, out data))
                    return null;
                return data;
            }
            set
            {
                if (value == null)
                    this.RpsGeradoDataHoraAte = string.Empty;
                else
                    this.RpsGeradoDataHoraAte = value.Value.ToShortDateString();
            }
        }

        /// <summary>
        /// Lower bound on RpsDataEmissao, parsed like the other date criteria; the setter does not
        /// reorder this pair.
        /// </summary>
        private string _rpsDataEmissaoDe = string.Empty;
        public string RpsDataEmissaoDe
        {
            get { return _rpsDataEmissaoDe; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._rpsDataEmissaoDe.Equals(value))
                {
                    this._rpsDataEmissaoDe = value;
                    this.PropertyHasChanged("RpsDataEmissaoDe");
                }
            }
        }

        /// <summary>
        /// Upper bound on RpsDataEmissao, shifted one day forward for a less-than test.
        /// </summary>
        private string _rpsDataEmissaoAte = string.Empty;
        public string RpsDataEmissaoAte
        {
            get { return _rpsDataEmissaoAte; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._rpsDataEmissaoAte.Equals(value))
                {
                    this._rpsDataEmissaoAte = value;
                    this.PropertyHasChanged("RpsDataEmissaoAte");
                }
            }
        }

        private string _dataVencimentoDe = string.Empty;
        /// <summary>
        /// Lower bound on DataVencimento, parsed like the other date criteria.
        /// </summary>
        public string DataVencimentoDe
        {
            get
            {
                return _dataVencimentoDe;
            }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._dataVencimentoDe.Equals(value))
                {
                    this._dataVencimentoDe = value;
                    this.PropertyHasChanged("DataVencimentoDe");
                }
            }
        }

        private string _dataVencimentoAte = string.Empty;
        /// <summary>
        /// Upper bound on DataVencimento, shifted one day forward so the chosen day is included.
        /// </summary>
        public string DataVencimentoAte
        {
            get { 
                return _dataVencimentoAte; 
            }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._dataVencimentoAte.Equals(value))
                {
                    this._dataVencimentoAte = value;
                    this.PropertyHasChanged("DataVencimentoAte");
                }
            }
        }
        
        private string _codigoNaturezaOperacao = string.Empty;
        /// <summary>
        /// This code and the three criteria that follow it, CodigoRegimeEspecialTributacao,
        /// OptanteSimplesNacional and IncentivadorCultural, are matched with LIKE 'value' without
        /// added wildcards.
        /// </summary>
        public string CodigoNaturezaOperacao
        {
            get { return _codigoNaturezaOperacao; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._codigoNaturezaOperacao.Equals(value))
                {
                    this._codigoNaturezaOperacao = value;
                    this.PropertyHasChanged("CodigoNaturezaOperacao");
                }
            }
        }
        
        private string _codigoRegimeEspecialTributacao = string.Empty;
        public string CodigoRegimeEspecialTributacao
        {
            get { return _codigoRegimeEspecialTributacao; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._codigoRegimeEspecialTributacao.Equals(value))
                {
                    this._codigoRegimeEspecialTributacao = value;
                    this.PropertyHasChanged("CodigoRegimeEspecialTributacao");
                }
            }
        }
        
        private string _optanteSimplesNacional = string.Empty;
        public string OptanteSimplesNacional
        {
            get { return _optanteSimplesNacional; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._optanteSimplesNacional.Equals(value))
                {
                    this._optanteSimplesNacional = value;
                    this.PropertyHasChanged("OptanteSimplesNacional");
                }
            }
        }
        
        private string _incentivadorCultural = string.Empty;
        public string IncentivadorCultural
        {
            get { return _incentivadorCultural; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._incentivadorCultural.Equals(value))
                {
                    this._incentivadorCultural = value;
                    this.PropertyHasChanged("IncentivadorCultural");
                }
            }
        }
        
        private string _rpsSubstituidoSerie = string.Empty;
        /// <summary>
        /// Matched as a contains pattern, while RpsSubstituidoNumero and RpsSubstituidoTipo below
        /// use LIKE 'value' without added wildcards.
        /// </summary>
        public string RpsSubstituidoSerie
        {
            get { return _rpsSubstituidoSerie; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._rpsSubstituidoSerie.Equals(value))
                {
                    this._rpsSubstituidoSerie = value;
                    this.PropertyHasChanged("RpsSubstituidoSerie");
                }
            }
        }
        
        private string _rpsSubstituidoNumero = string.Empty;
        public string RpsSubstituidoNumero
        {
            get { return _rpsSubstituidoNumero; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._rpsSubstituidoNumero.Equals(value))
                {
                    this._rpsSubstituidoNumero = value;
                    this.PropertyHasChanged("RpsSubstituidoNumero");
                }
            }
        }
        
        private string _rpsSubstituidoTipo = string.Empty;
        public string RpsSubstituidoTipo
        {
            get { return _rpsSubstituidoTipo; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._rpsSubstituidoTipo.Equals(value))
                {
                    this._rpsSubstituidoTipo = value;
                    this.PropertyHasChanged("RpsSubstituidoTipo");
                }
            }
        }
        
        private string _valorServicos = string.Empty;
        /// <summary>
        /// The valor criteria from here through DescontoIncondicionado, including IssRetido, are
        /// plain text compared with LIKE 'value' without added wildcards.
        /// </summary>
        public string ValorServicos
        {
            get { return _valorServicos; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._valorServicos.Equals(value))
                {
                    this._valorServicos = value;
                    this.PropertyHasChanged("ValorServicos");
                }
            }
        }
        
        private string _valorDeducoes = string.Empty;
        public string ValorDeducoes
        {
            get { return _valorDeducoes; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._valorDeducoes.Equals(value))
                {
                    this._valorDeducoes = value;
                    this.PropertyHasChanged("ValorDeducoes");
                }
            }
        }
        
        private string _valorPis = string.Empty;
        public string ValorPis
        {
            get { return _valorPis; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._valorPis.Equals(value))
                {
                    this._valorPis = value;
                    this.PropertyHasChanged("ValorPis");
                }
            }
        }
        
        private string _valorCofins = string.Empty;
        public string ValorCofins
        {
            get { return _valorCofins; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._valorCofins.Equals(value))
                {
                    this._valorCofins = value;
                    this.PropertyHasChanged("ValorCofins");
                }
            }
        }
        
        private string _valorInss = string.Empty;
        public string ValorInss
        {
            get { return _valorInss; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._valorInss.Equals(value))
                {
                    this._valorInss = value;
                    this.PropertyHasChanged("ValorInss");
                }
            }
        }
        
        private string _valorIr = string.Empty;
        public string ValorIr
        {
            get { return _valorIr; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._valorIr.Equals(value))
                {
                    this._valorIr = value;
                    this.PropertyHasChanged("ValorIr");
                }
            }
        }
        
        private string _valorCsll = string.Empty;
        public string ValorCsll
        {
            get { return _valorCsll; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._valorCsll.Equals(value))
                {
                    this._valorCsll = value;
                    this.PropertyHasChanged("ValorCsll");
                }
            }
        }
        
        private string _issRetido = string.Empty;
        /// <summary>
        /// Like the valor criteria, matched with LIKE 'value' and no added wildcards.
        /// </summary>
        public string IssRetido
        {
            get { return _issRetido; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._issRetido.Equals(value))
                {
                    this._issRetido = value;
                    this.PropertyHasChanged("IssRetido");
                }
            }
        }
        
        private string _valorIss = string.Empty;
        public string ValorIss
        {
            get { return _valorIss; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._valorIss.Equals(value))
                {
                    this._valorIss = value;
                    this.PropertyHasChanged("ValorIss");
                }
            }
        }
        
        private string _outrasRetencoes = string.Empty;
        public string OutrasRetencoes
        {
            get { return _outrasRetencoes; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._outrasRetencoes.Equals(value))
                {
                    this._outrasRetencoes = value;
                    this.PropertyHasChanged("OutrasRetencoes");
                }
            }
        }
        
        private string _baseCalculo = string.Empty;
        public string BaseCalculo
        {
            get { return _baseCalculo; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._baseCalculo.Equals(value))
                {
                    this._baseCalculo = value;
                    this.PropertyHasChanged("BaseCalculo");
                }
            }
        }
        
        private string _valorLiquidoNfse = string.Empty;
        public string ValorLiquidoNfse
        {
            get { return _valorLiquidoNfse; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._valorLiquidoNfse.Equals(value))
                {
                    this._valorLiquidoNfse = value;
                    this.PropertyHasChanged("ValorLiquidoNfse");
                }
            }
        }
        
        private string _valorIssRetido = string.Empty;
        public string ValorIssRetido
        {
            get { return _valorIssRetido; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._valorIssRetido.Equals(value))
                {
                    this._valorIssRetido = value;
                    this.PropertyHasChanged("ValorIssRetido");
                }
            }
        }
        
        private string _descontoCondicionado = string.Empty;
        public string DescontoCondicionado
        {
            get { return _descontoCondicionado; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._descontoCondicionado.Equals(value))
                {
                    this._descontoCondicionado = value;
                    this.PropertyHasChanged("DescontoCondicionado");
                }
            }
        }
        
        private string _descontoIncondicionado = string.Empty;
        public string DescontoIncondicionado
        {
            get { return _descontoIncondicionado; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._descontoIncondicionado.Equals(value))
                {
                    this._descontoIncondicionado = value;
                    this.PropertyHasChanged("DescontoIncondicionado");
                }
            }
        }
        
        private string _codigoCnae = string.Empty;
        /// <summary>
        /// CodigoCnae and CodigoTributacaoMunicipio are matched without added wildcards;
        /// CodigoItemListaServico below is a contains match.
        /// </summary>
        public string CodigoCnae
        {
            get { return _codigoCnae; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._codigoCnae.Equals(value))
                {
                    this._codigoCnae = value;
                    this.PropertyHasChanged("CodigoCnae");
                }
            }
        }
        
        private string _codigoTributacaoMunicipio = string.Empty;
        public string CodigoTributacaoMunicipio
        {
            get { return _codigoTributacaoMunicipio; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._codigoTributacaoMunicipio.Equals(value))
                {
                    this._codigoTributacaoMunicipio = value;
                    this.PropertyHasChanged("CodigoTributacaoMunicipio");
                }
            }
        }
        
        private string _codigoItemListaServico = string.Empty;
        /// <summary>
        /// Matched as a contains pattern.
        /// </summary>
        public string CodigoItemListaServico
        {
            get { return _codigoItemListaServico; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._codigoItemListaServico.Equals(value))
                {
                    this._codigoItemListaServico = value;
                    this.PropertyHasChanged("CodigoItemListaServico");
                }
            }
        }
        
        private string _discriminacao = string.Empty;
        /// <summary>
        /// Matched with LIKE 'value' and no added wildcards, both as its own criterion and in the
        /// GenericFilter OR group.
        /// </summary>
        public string Discriminacao
        {
            get { return _discriminacao; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._discriminacao.Equals(value))
                {
                    this._discriminacao = value;
                    this.PropertyHasChanged("Discriminacao");
                }
            }
        }
        
        private string _servicoCodigoMunicipio = string.Empty;
        /// <summary>
        /// Matched without added wildcards, while ServicoMunicipio and ServicoUf below are contains
        /// matches.
        /// </summary>
        public string ServicoCodigoMunicipio
        {
            get { return _servicoCodigoMunicipio; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._servicoCodigoMunicipio.Equals(value))
                {
                    this._servicoCodigoMunicipio = value;
                    this.PropertyHasChanged("ServicoCodigoMunicipio");
                }
            }
        }
        
        private string _servicoMunicipio = string.Empty;
        public string ServicoMunicipio
        {
            get { return _servicoMunicipio; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._servicoMunicipio.Equals(value))
                {
                    this._servicoMunicipio = value;
                    this.PropertyHasChanged("ServicoMunicipio");
                }
            }
        }
        
        private string _servicoUf = string.Empty;
        public string ServicoUf
        {
            get { return _servicoUf; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._servicoUf.Equals(value))
                {
                    this._servicoUf = value;
                    this.PropertyHasChanged("ServicoUf");
                }
            }
        }
        
        private string _prestadorCnpj = string.Empty;
        public string PrestadorCnpj
        {
            get { return _prestadorCnpj; }
            set
            {
                if (value == null)
                    value = string.Empty;

                // The text is run through FormatHelpers.FormatarCpfCnpj before the comparison, so
                // both the stored criterion and the change check use the formatted result. A
                // change is raised only when that formatted result differs from what is stored.
                value = FormatHelpers.FormatarCpfCnpj(value);

                if (!this._prestadorCnpj.Equals(value))
                {
                    this._prestadorCnpj = value;
                    this.PropertyHasChanged("PrestadorCnpj");
                }
            }
        }
        
        private string _prestadorInscricaoMunicipal = string.Empty;
        /// <summary>
        /// Matched as a contains pattern.
        /// </summary>
        public string PrestadorInscricaoMunicipal
        {
            get { return _prestadorInscricaoMunicipal; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._prestadorInscricaoMunicipal.Equals(value))
                {
                    this._prestadorInscricaoMunicipal = value;
                    this.PropertyHasChanged("PrestadorInscricaoMunicipal");
                }
            }
        }
        
        private string _tomadorCpfCnpj = string.Empty;
        /// <summary>
        /// Formatted by the same helper as PrestadorCnpj before it is stored. The GenericFilter OR
        /// group applies that helper again to its own text for this column.
        /// </summary>
        public string TomadorCpfCnpj
        {
            get { return _tomadorCpfCnpj; }
            set
            {
                if (value == null)
                    value = string.Empty;

                // Formatting happens before the equality check, so only the formatted forms are
                // compared.
                value = FormatHelpers.FormatarCpfCnpj(value);

                if (!this._tomadorCpfCnpj.Equals(value))
                {
                    this._tomadorCpfCnpj = value;
                    this.PropertyHasChanged("TomadorCpfCnpj");
                }
            }
        }
        
        private string _tomadorInscricaoMunicipal = string.Empty;
        public string TomadorInscricaoMunicipal
        {
            get { return _tomadorInscricaoMunicipal; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._tomadorInscricaoMunicipal.Equals(value))
                {
                    this._tomadorInscricaoMunicipal = value;
                    this.PropertyHasChanged("TomadorInscricaoMunicipal");
                }
            }
        }
        
        private string _tomadorRazaoSocial = string.Empty;
        /// <summary>
        /// TomadorRazaoSocial through TomadorTelefone are contains matches, except
        /// TomadorCodigoMunicipio and TomadorCep, which use LIKE 'value' without added wildcards.
        /// </summary>
        public string TomadorRazaoSocial
        {
            get { return _tomadorRazaoSocial; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._tomadorRazaoSocial.Equals(value))
                {
                    this._tomadorRazaoSocial = value;
                    this.PropertyHasChanged("TomadorRazaoSocial");
                }
            }
        }
        
        private string _tomadorEndereco = string.Empty;
        public string TomadorEndereco
        {
            get { return _tomadorEndereco; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._tomadorEndereco.Equals(value))
                {
                    this._tomadorEndereco = value;
                    this.PropertyHasChanged("TomadorEndereco");
                }
            }
        }
        
        private string _tomadorNumero = string.Empty;
        public string TomadorNumero
        {
            get { return _tomadorNumero; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._tomadorNumero.Equals(value))
                {
                    this._tomadorNumero = value;
                    this.PropertyHasChanged("TomadorNumero");
                }
            }
        }
        
        private string _tomadorComplemento = string.Empty;
        public string TomadorComplemento
        {
            get { return _tomadorComplemento; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._tomadorComplemento.Equals(value))
                {
                    this._tomadorComplemento = value;
                    this.PropertyHasChanged("TomadorComplemento");
                }
            }
        }
        
        private string _tomadorBairro = string.Empty;
        public string TomadorBairro
        {
            get { return _tomadorBairro; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._tomadorBairro.Equals(value))
                {
                    this._tomadorBairro = value;
                    this.PropertyHasChanged("TomadorBairro");
                }
            }
        }
        
        private string _tomadorMunicipio = string.Empty;
        public string TomadorMunicipio
        {
            get { return _tomadorMunicipio; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._tomadorMunicipio.Equals(value))
                {
                    this._tomadorMunicipio = value;
                    this.PropertyHasChanged("TomadorMunicipio");
                }
            }
        }
        
        private string _tomadorUf = string.Empty;
        public string TomadorUf
        {
            get { return _tomadorUf; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._tomadorUf.Equals(value))
                {
                    this._tomadorUf = value;
                    this.PropertyHasChanged("TomadorUf");
                }
            }
        }
        
        private string _tomadorCodigoMunicipio = string.Empty;
        /// <summary>
        /// Matched without added wildcards.
        /// </summary>
        public string TomadorCodigoMunicipio
        {
            get { return _tomadorCodigoMunicipio; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._tomadorCodigoMunicipio.Equals(value))
                {
                    this._tomadorCodigoMunicipio = value;
                    this.PropertyHasChanged("TomadorCodigoMunicipio");
                }
            }
        }
        
        private string _tomadorCep = string.Empty;
        /// <summary>
        /// Matched without added wildcards.
        /// </summary>
        public string TomadorCep
        {
            get { return _tomadorCep; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._tomadorCep.Equals(value))
                {
                    this._tomadorCep = value;
                    this.PropertyHasChanged("TomadorCep");
                }
            }
        }
        
        private string _tomadorEmail = string.Empty;
        public string TomadorEmail
        {
            get { return _tomadorEmail; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._tomadorEmail.Equals(value))
                {
                    this._tomadorEmail = value;
                    this.PropertyHasChanged("TomadorEmail");
                }
            }
        }
        
        private string _tomadorTelefone = string.Empty;
        public string TomadorTelefone
        {
            get { return _tomadorTelefone; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._tomadorTelefone.Equals(value))
                {
                    this._tomadorTelefone = value;
                    this.PropertyHasChanged("TomadorTelefone");
                }
            }
        }
        
        private string _intermediarioRazaoSocial = string.Empty;
        public string IntermediarioRazaoSocial
        {
            get { return _intermediarioRazaoSocial; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._intermediarioRazaoSocial.Equals(value))
                {
                    this._intermediarioRazaoSocial = value;
                    this.PropertyHasChanged("IntermediarioRazaoSocial");
                }
            }
        }
        
        private string _intermediarioCpfCnpj = string.Empty;
        /// <summary>
        /// Formatted with FormatHelpers.FormatarCpfCnpj like the other CPF/CNPJ criteria, then
        /// matched as a contains pattern.
        /// </summary>
        public string IntermediarioCpfCnpj
        {
            get { return _intermediarioCpfCnpj; }
            set
            {
                if (value == null)
                    value = string.Empty;

                value = FormatHelpers.FormatarCpfCnpj(value);

                if (!this._intermediarioCpfCnpj.Equals(value))
                {
                    this._intermediarioCpfCnpj = value;
                    this.PropertyHasChanged("IntermediarioCpfCnpj");
                }
            }
        }
        
        private string _intermediarioInscricaoMunicipal = string.Empty;
        public string IntermediarioInscricaoMunicipal
        {
            get { return _intermediarioInscricaoMunicipal; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._intermediarioInscricaoMunicipal.Equals(value))
                {
                    this._intermediarioInscricaoMunicipal = value;
                    this.PropertyHasChanged("IntermediarioInscricaoMunicipal");
                }
            }
        }
        
        private string _construcaoCivilCodigoObra = string.Empty;
        /// <summary>
        /// ConstrucaoCivilCodigoObra and ConstrucaoCivilArt are both contains matches.
        /// </summary>
        public string ConstrucaoCivilCodigoObra
        {
            get { return _construcaoCivilCodigoObra; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._construcaoCivilCodigoObra.Equals(value))
                {
                    this._construcaoCivilCodigoObra = value;
                    this.PropertyHasChanged("ConstrucaoCivilCodigoObra");
                }
            }
        }
        
        private string _construcaoCivilArt = string.Empty;
        public string ConstrucaoCivilArt
        {
            get { return _construcaoCivilArt; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._construcaoCivilArt.Equals(value))
                {
                    this._construcaoCivilArt = value;
                    this.PropertyHasChanged("ConstrucaoCivilArt");
                }
            }
        }
        
        private string _mensagemRetorno = string.Empty;
        /// <summary>
        /// Matched as a contains pattern.
        /// </summary>
        public string MensagemRetorno
        {
            get { return _mensagemRetorno; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._mensagemRetorno.Equals(value))
                {
                    this._mensagemRetorno = value;
                    this.PropertyHasChanged("MensagemRetorno");
                }
            }
        }
        
        private string _statusRegistro = string.Empty;
        /// <summary>
        /// Matched without added wildcards.
        /// </summary>
        public string StatusRegistro
        {
            get { return _statusRegistro; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._statusRegistro.Equals(value))
                {
                    this._statusRegistro = value;
                    this.PropertyHasChanged("StatusRegistro");
                }
            }
        }
        
        private string _unidadeOrganizacionalId = string.Empty;
        /// <summary>
        /// Held as text rather than a Guid and matched with LIKE 'value' without added wildcards,
        /// both here and in the GenericFilter OR group; ContatoId below is handled the same way.
        /// </summary>
        public string UnidadeOrganizacionalId
        {
            get { return _unidadeOrganizacionalId; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._unidadeOrganizacionalId.Equals(value))
                {
                    this._unidadeOrganizacionalId = value;
                    this.PropertyHasChanged("UnidadeOrganizacionalId");
                }
            }
        }
        
        private string _contatoId = string.Empty;
        public string ContatoId
        {
            get { return _contatoId; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._contatoId.Equals(value))
                {
                    this._contatoId = value;
                    this.PropertyHasChanged("ContatoId");
                }
            }
        }
        
        private string _nomeIdentificacaoRapida = string.Empty;
        /// <summary>
        /// Matched as a contains pattern, both as its own criterion and in the GenericFilter OR
        /// group.
        /// </summary>
        public string NomeIdentificacaoRapida
        {
            get { return _nomeIdentificacaoRapida; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._nomeIdentificacaoRapida.Equals(value))
                {
                    this._nomeIdentificacaoRapida = value;
                    this.PropertyHasChanged("NomeIdentificacaoRapida");
                }
            }
        }

        private string _numeroLote = string.Empty;
        /// <summary>
        /// Matched without added wildcards, here and in the GenericFilter OR group.
        /// </summary>
        public string NumeroLote
        {
            get { return _numeroLote; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!this._numeroLote.Equals(value))
                {
                    this._numeroLote = value;
                    this.PropertyHasChanged("NumeroLote");
                }
            }
        }
        
        private string _codigoCnaeDescricao = string.Empty;
        /// <summary>
        /// The Descricao criteria are trimmed before they are stored and then matched as contains
        /// patterns.
        /// </summary>
        public string CodigoCnaeDescricao
        {
            get { return _codigoCnaeDescricao; }
            set
            {
                if (value == null)
                    value = string.Empty;
                // Trimming comes before the comparison, so padding alone never counts as a change:
                // setting " abc " after "abc" raises nothing, and the stored pattern carries no
                // surrounding spaces into GetFilter.
                value = value.Trim();

                if (!this._codigoCnaeDescricao.Equals(value))
                {
                    this._codigoCnaeDescricao = value;
                    this.PropertyHasChanged("CodigoCnaeDescricao");
                }
            }
        }

        private string _codigoTributacaoMunicipioDescricao = string.Empty;
        public string CodigoTributacaoMunicipioDescricao
        {
            get { return _codigoTributacaoMunicipioDescricao; }
            set
            {
                if (value == null)
                    value = string.Empty;
                // Trimmed before comparing, for the same reason as CodigoCnaeDescricao.
                value = value.Trim();

                if (!this._codigoTributacaoMunicipioDescricao.Equals(value))
                {
                    this._codigoTributacaoMunicipioDescricao = value;
                    this.PropertyHasChanged("CodigoTributacaoMunicipioDescricao");
                }
            }
        }
        
        private string _codigoItemListaServicoDescricao = string.Empty;
        public string CodigoItemListaServicoDescricao
        {
            get { return _codigoItemListaServicoDescricao; }
            set
            {
                if (value == null)
                    value = string.Empty;
                // Trimmed before comparing, for the same reason as CodigoCnaeDescricao.
                value = value.Trim();

                if (!this._codigoItemListaServicoDescricao.Equals(value))
                {
                    this._codigoItemListaServicoDescricao = value;
                    this.PropertyHasChanged("CodigoItemListaServicoDescricao");
                }
            }
        }

        private string _naturezaOperacaoDescricao = string.Empty;
        public string NaturezaOperacaoDescricao
        {
            get { return _naturezaOperacaoDescricao; }
            set
            {
                if (value == null)
                    value = string.Empty;

                // Trimmed before comparing, so only a difference in content raises a change.
                value = value.Trim();

                if (!this._naturezaOperacaoDescricao.Equals(value))
                {
                    this._naturezaOperacaoDescricao = value;
                    this.PropertyHasChanged("NaturezaOperacaoDescricao");
                }
            }
        }
        
        private string _regimeEspecialTributacaoDescricao = string.Empty;
        public string RegimeEspecialTributacaoDescricao
        {
            get { return _regimeEspecialTributacaoDescricao; }
            set
            {
                if (value == null)
                    value = string.Empty;

                // Trimmed before comparing, so only a difference in content raises a change.
                value = value.Trim();

                if (!this._regimeEspecialTributacaoDescricao.Equals(value))
                {
                    this._regimeEspecialTributacaoDescricao = value;
                    this.PropertyHasChanged("RegimeEspecialTributacaoDescricao");
                }
            }
        }

        private string _servicoCnaeRetemPCC = string.Empty;
        /// <summary>
        /// ServicoCnaeRetemPCC and ServicoCnaeRetemIR below are matched with LIKE 'value' without
        /// added wildcards.
        /// </summary>
        public string ServicoCnaeRetemPCC
        {
            get { return _servicoCnaeRetemPCC; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!_servicoCnaeRetemPCC.Equals(value))
                {
                    _servicoCnaeRetemPCC = value;
                    PropertyHasChanged("ServicoCnaeRetemPCC");
                }
            }
        }



        private string _servicoCnaeRetemIR = string.Empty;
        public string ServicoCnaeRetemIR
        {
            get { return _servicoCnaeRetemIR; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!_servicoCnaeRetemIR.Equals(value))
                {
                    _servicoCnaeRetemIR = value;
                    PropertyHasChanged("ServicoCnaeRetemIR");
                }
            }
        }

        private bool _somenteNotasQueReteramPCC = false;
        /// <summary>
        /// A value-type flag, so it needs no null handling; only a switch between true and false
        /// raises a change.
        /// </summary>
        public bool SomenteNotasQueReteramPCC
        {
            get { return _somenteNotasQueReteramPCC; }
            set
            {
                if (!_somenteNotasQueReteramPCC.Equals(value))
                {
                    _somenteNotasQueReteramPCC = value;
                    PropertyHasChanged("SomenteNotasQueReteramPCC");
                }
            }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Holds the free text that the OR group at the end of GetFilter searches across several
        /// columns at once.
        /// </summary>
        private string _genericFilter = string.Empty;
        /// <summary>
        /// The stored value can differ from what was assigned, because ValidarFiltroGenerico may
        /// rewrite it before notification. The equality check compares the incoming text with that
        /// stored form.
        /// </summary>
        public string GenericFilter
        {
            get { return _genericFilter; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!_genericFilter.Equals(value))
                {
                    _genericFilter = value;

                    // Runs before PropertyHasChanged, so listeners already see the rewritten value
                    // when the notification arrives.
                    ValidarFiltroGenerico();

                    PropertyHasChanged("GenericFilter");
                }
            }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Private, so New is the only way to create an instance.
        /// </summary>
        private NfsePesquisa() { /* Force use of Factory Methods */ }

        /// <summary>
        /// Returns an object with every text criterion empty, both Guids at Guid.Empty and the flag
        /// false, so an immediate GetFilter returns an empty string.
        /// </summary>
        public static NfsePesquisa New()
        {
            return new NfsePesquisa();
        }

        /// <summary>
        /// Builds the filter from the current criteria, caches it in _filter and returns it. Each
        /// specific condition is appended with a trailing " AND ", and the clean-up at the end
        /// removes the last connector. With NfseNumero n and RpsSerie s, and P standing for
        /// FilterParser.Parse, the result is "NfseNumero LIKE '%P(n)%' AND RpsSerie LIKE 'P(s)'".
        /// An empty string means no criteria.
        /// </summary>
        public string GetFilter()
        {
            var sb = new StringBuilder();

            // Guid criteria are plain equality tests, with the Guid's default text form placed
            // between quotes.
            if (_id != Guid.Empty)
                sb.Append(string.Format("Id = '{0}' AND ", _id));

            if (_rpsLoteId != Guid.Empty)
                sb.Append(string.Format("RpsLoteId = '{0}' AND ", _rpsLoteId));
            
            // Every text criterion passes through FilterParser.Parse before it goes between
            // quotes. The % wrapping, or its absence, chosen per column decides between a contains
            // match and a whole-pattern match.
            if (!string.IsNullOrEmpty(_nfseNumero))
                sb.Append(string.Format("NfseNumero LIKE '%{0}%' AND ", FilterParser.Parse(_nfseNumero)));
            
            if (!string.IsNullOrEmpty(_nfseNumeroAbreviado))
                sb.Append(string.Format("NfseNumeroAbreviado LIKE '%{0}%' AND ", FilterParser.Parse(_nfseNumeroAbreviado)));
            
            if (!string.IsNullOrEmpty(_nfseCodigoVerificacao))
                sb.Append(string.Format("NfseCodigoVerificacao LIKE '%{0}%' AND ", FilterParser.Parse(_nfseCodigoVerificacao)));

            if (!string.IsNullOrEmpty(_nfseDataEmissaoDe))
            {
                // TryParse sets date to DateTime.MinValue when parsing fails, so the check below
                // skips unparsable text without looking at TryParse's return value.
                var date = DateTime.MinValue;
                DateTime.TryParse(_nfseDataEmissaoDe, out date);

                if (date != DateTime.MinValue)
                {
                    // The "s" format is the culture-independent sortable form yyyy-MM-ddTHH:mm:ss,
                    // so the bound reads the same whatever culture parsed the input.
                    sb.Append(string.Format("NfseDataEmissao >= '{0}' AND ", date.ToString("s")));
                }
            }
            if (!string.IsNullOrEmpty(_nfseDataEmissaoAte))
            {
                var date = DateTime.MinValue;
                // The day is added only when parsing succeeds. On failure date stays at MinValue
                // and the check below drops the bound.
                if (DateTime.TryParse(_nfseDataEmissaoAte, out date))
                    date = date.AddDays(1);

                if (date != DateTime.MinValue)
                {
                    // A strict less-than against the following midnight includes every time on the
                    // chosen end day.
                    sb.Append(string.Format("NfseDataEmissao < '{0}' AND ", date.ToString("s")));
                }
            }

            if (!string.IsNullOrEmpty(_nfseSubstituida))
                sb.Append(string.Format("NfseSubstituida LIKE '%{0}%' AND ", FilterParser.Parse(_nfseSubstituida)));
            
            if (!string.IsNullOrEmpty(_orgaoGeradorCodigoMunicipio))
                sb.Append(string.Format("OrgaoGeradorCodigoMunicipio LIKE '{0}' AND ", FilterParser.Parse(_orgaoGeradorCodigoMunicipio)));
            
            if (!string.IsNullOrEmpty(_orgaoGeradorUf))
                sb.Append(string.Format("OrgaoGeradorUf LIKE '%{0}%' AND ", FilterParser.Parse(_orgaoGeradorUf)));

            if (!string.IsNullOrEmpty(_competenciaDe))
            {
                var date = DateTime.MinValue;
                // Same parse-and-skip rule as the NfseDataEmissao lower bound.
                DateTime.TryParse(_competenciaDe, out date);

                if (date != DateTime.MinValue)
                {
                    sb.Append(string.Format("Competencia >= '{0}' AND ", date.ToString("s")));
                }
            }
            if (!string.IsNullOrEmpty(_competenciaAte))
            {
                var date = DateTime.MinValue;
                // Same one-day shift as the NfseDataEmissao upper bound: a date-only value on the
                // 10th becomes Competencia < midnight on the 11th.
                if (DateTime.TryParse(_competenciaAte, out date))
                    date = date.AddDays(1);

                if (date != DateTime.MinValue)
                {
                    sb.Append(string.Format("Competencia < '{0}' AND ", date.ToString("s")));
                }
            }
            
            if (!string.IsNullOrEmpty(_outrasInformacoes))
                sb.Append(string.Format("OutrasInformacoes LIKE '%{0}%' AND ", FilterParser.Parse(_outrasInformacoes)));
            
            // The aliquota criteria are compared as text patterns without wildcards, not as
            // numbers.
            if (!string.IsNullOrEmpty(_aliquotaIss))
                sb.Append(string.Format("AliquotaIss LIKE '{0}' AND ", FilterParser.Parse(_aliquotaIss)));
            
            if (!string.IsNullOrEmpty(_aliquotaPis))
                sb.Append(string.Format("AliquotaPis LIKE '{0}' AND ", FilterParser.Parse(_aliquotaPis)));
            
            if (!string.IsNullOrEmpty(_aliquotaCofins))
                sb.Append(string.Format("AliquotaCofins LIKE '{0}' AND ", FilterParser.Parse(_aliquotaCofins)));
            
            if (!string.IsNullOrEmpty(_aliquotaCsll))
                sb.Append(string.Format("AliquotaCsll LIKE '{0}' AND ", FilterParser.Parse(_aliquotaCsll)));
            
            if (!string.IsNullOrEmpty(_aliquotaIr))
                sb.Append(string.Format("AliquotaIr LIKE '{0}' AND ", FilterParser.Parse(_aliquotaIr)));
            
            if (!string.IsNullOrEmpty(_rpsIdTag))
                sb.Append(string.Format("RpsIdTag LIKE '%{0}%' AND ", FilterParser.Parse(_rpsIdTag)));
            
            if (!string.IsNullOrEmpty(_rpsSerie))
                sb.Append(string.Format("RpsSerie LIKE '{0}' AND ", FilterParser.Parse(_rpsSerie)));
            
            if (!string.IsNullOrEmpty(_rpsNumero))
                sb.Append(string.Format("RpsNumero LIKE '{0}' AND ", FilterParser.Parse(_rpsNumero)));
            
            if (!string.IsNullOrEmpty(_rpsTipo))
                sb.Append(string.Format("RpsTipo LIKE '{0}' AND ", FilterParser.Parse(_rpsTipo)));
            
            if (!string.IsNullOrEmpty(_rpsStatus))
                sb.Append(string.Format("RpsStatus LIKE '{0}' AND ", FilterParser.Parse(_rpsStatus)));

            if (!string.IsNullOrEmpty(_rpsGeradoDataHoraDe))
            {
                var date = DateTime.MinValue;
                // The stored text may come from RpsGeradoDataHoraDe_Edit in short date format,
                // which TryParse reads back under the same current culture.
                DateTime.TryParse(_rpsGeradoDataHoraDe, out date);

                if (date != DateTime.MinValue)
                {
                    sb.Append(string.Format("RpsGeradoDataHora >= '{0}' AND ", date.ToString("s")));
                }
            }
            if (!string.IsNullOrEmpty(_rpsGeradoDataHoraAte))
            {
                var date = DateTime.MinValue;
                // With both bounds on the same day, as the setter adjustment can leave them, the
                // range still covers that full day: >= its midnight and < the next midnight.
                if (DateTime.TryParse(_rpsGeradoDataHoraAte, out date))
                    date = date.AddDays(1);

                if (date != DateTime.MinValue)
                {
                    sb.Append(string.Format("RpsGeradoDataHora < '{0}' AND ", date.ToString("s")));
                }
            }

            if (!string.IsNullOrEmpty(_rpsDataEmissaoDe))
            {
                var date = DateTime.MinValue;
                // Same parse-and-skip rule as the other lower bounds.
                DateTime.TryParse(_rpsDataEmissaoDe, out date);

                if (date != DateTime.MinValue)
                {
                    sb.Append(string.Format("RpsDataEmissao >= '{0}' AND ", date.ToString("s")));
                }
            }
            if (!string.IsNullOrEmpty(_rpsDataEmissaoAte))
            {
                var date = DateTime.MinValue;
                // Same one-day shift as the other upper bounds.
                if (DateTime.TryParse(_rpsDataEmissaoAte, out date))
                    date = date.AddDays(1);

                if (date != DateTime.MinValue)
                {
                    sb.Append(string.Format("RpsDataEmissao < '{0}' AND ", date.ToString("s")));
                }
            }

            if (!string.IsNullOrEmpty(_dataVencimentoDe))
            {
                var date = DateTime.MinValue;
                // Same parse-and-skip rule as the other lower bounds.
                DateTime.TryParse(_dataVencimentoDe, out date);

                if (date != DateTime.MinValue)
                {
                    sb.Append(string.Format("DataVencimento >= '{0}' AND ", date.ToString("s")));
                }
            }
            if (!string.IsNullOrEmpty(_dataVencimentoAte))
            {
                var date = DateTime.MinValue;
                // Same one-day shift, so the chosen due date is included.
                if (DateTime.TryParse(_dataVencimentoAte, out date))
                    date = date.AddDays(1);

                if (date != DateTime.MinValue)
                {
                    sb.Append(string.Format("DataVencimento < '{0}' AND ", date.ToString("s")));
                }
            }
            
            if (!string.IsNullOrEmpty(_codigoNaturezaOperacao))
                sb.Append(string.Format("CodigoNaturezaOperacao LIKE '{0}' AND ", FilterParser.Parse(_codigoNaturezaOperacao)));
            
            if (!string.IsNullOrEmpty(_codigoRegimeEspecialTributacao))
                sb.Append(string.Format("CodigoRegimeEspecialTributacao LIKE '{0}' AND ", FilterParser.Parse(_codigoRegimeEspecialTributacao)));
            
            if (!string.IsNullOrEmpty(_optanteSimplesNacional))
                sb.Append(string.Format("OptanteSimplesNacional LIKE '{0}' AND ", FilterParser.Parse(_optanteSimplesNacional)));
            
            if (!string.IsNullOrEmpty(_incentivadorCultural))
                sb.Append(string.Format("IncentivadorCultural LIKE '{0}' AND ", FilterParser.Parse(_incentivadorCultural)));
            
            if (!string.IsNullOrEmpty(_rpsSubstituidoSerie))
                sb.Append(string.Format("RpsSubstituidoSerie LIKE '%{0}%' AND ", FilterParser.Parse(_rpsSubstituidoSerie)));
            
            if (!string.IsNullOrEmpty(_rpsSubstituidoNumero))
                sb.Append(string.Format("RpsSubstituidoNumero LIKE '{0}' AND ", FilterParser.Parse(_rpsSubstituidoNumero)));
            
            if (!string.IsNullOrEmpty(_rpsSubstituidoTipo))
                sb.Append(string.Format("RpsSubstituidoTipo LIKE '{0}' AND ", FilterParser.Parse(_rpsSubstituidoTipo)));
            
            // The valor criteria use the same wildcard-free LIKE form as the aliquota criteria.
            if (!string.IsNullOrEmpty(_valorServicos))
                sb.Append(string.Format("ValorServicos LIKE '{0}' AND ", FilterParser.Parse(_valorServicos)));
            
            if (!string.IsNullOrEmpty(_valorDeducoes))
                sb.Append(string.Format("ValorDeducoes LIKE '{0}' AND ", FilterParser.Parse(_valorDeducoes)));
            
            if (!string.IsNullOrEmpty(_valorPis))
                sb.Append(string.Format("ValorPis LIKE '{0}' AND ", FilterParser.Parse(_valorPis)));
            
            if (!string.IsNullOrEmpty(_valorCofins))
                sb.Append(string.Format("ValorCofins LIKE '{0}' AND ", FilterParser.Parse(_valorCofins)));
            
            if (!string.IsNullOrEmpty(_valorInss))
                sb.Append(string.Format("ValorInss LIKE '{0}' AND ", FilterParser.Parse(_valorInss)));
            
            if (!string.IsNullOrEmpty(_valorIr))
                sb.Append(string.Format("ValorIr LIKE '{0}' AND ", FilterParser.Parse(_valorIr)));
            
            if (!string.IsNullOrEmpty(_valorCsll))
                sb.Append(string.Format("ValorCsll LIKE '{0}' AND ", FilterParser.Parse(_valorCsll)));
            
            if (!string.IsNullOrEmpty(_issRetido))
                sb.Append(string.Format("IssRetido LIKE '{0}' AND ", FilterParser.Parse(_issRetido)));
            
            if (!string.IsNullOrEmpty(_valorIss))
                sb.Append(string.Format("ValorIss LIKE '{0}' AND ", FilterParser.Parse(_valorIss)));
            
            if (!string.IsNullOrEmpty(_outrasRetencoes))
                sb.Append(string.Format("OutrasRetencoes LIKE '{0}' AND ", FilterParser.Parse(_outrasRetencoes)));
            
            if (!string.IsNullOrEmpty(_baseCalculo))
                sb.Append(string.Format("BaseCalculo LIKE '{0}' AND ", FilterParser.Parse(_baseCalculo)));
            
            if (!string.IsNullOrEmpty(_valorLiquidoNfse))
                sb.Append(string.Format("ValorLiquidoNfse LIKE '{0}' AND ", FilterParser.Parse(_valorLiquidoNfse)));
            
            if (!string.IsNullOrEmpty(_valorIssRetido))
                sb.Append(string.Format("ValorIssRetido LIKE '{0}' AND ", FilterParser.Parse(_valorIssRetido)));
            
            if (!string.IsNullOrEmpty(_descontoCondicionado))
                sb.Append(string.Format("DescontoCondicionado LIKE '{0}' AND ", FilterParser.Parse(_descontoCondicionado)));
            
            if (!string.IsNullOrEmpty(_descontoIncondicionado))
                sb.Append(string.Format("DescontoIncondicionado LIKE '{0}' AND ", FilterParser.Parse(_descontoIncondicionado)));
            
            if (!string.IsNullOrEmpty(_codigoCnae))
                sb.Append(string.Format("CodigoCnae LIKE '{0}' AND ", FilterParser.Parse(_codigoCnae)));
            
            if (!string.IsNullOrEmpty(_codigoTributacaoMunicipio))
                sb.Append(string.Format("CodigoTributacaoMunicipio LIKE '{0}' AND ", FilterParser.Parse(_codigoTributacaoMunicipio)));
            
            // The only service code matched as a contains pattern.
            if (!string.IsNullOrEmpty(_codigoItemListaServico))
                sb.Append(string.Format("CodigoItemListaServico LIKE '%{0}%' AND ", FilterParser.Parse(_codigoItemListaServico)));
            
            // Free text, yet matched with no added wildcards.
            if (!string.IsNullOrEmpty(_discriminacao))
                sb.Append(string.Format("Discriminacao LIKE '{0}' AND ", FilterParser.Parse(_discriminacao)));
            
            if (!string.IsNullOrEmpty(_servicoCodigoMunicipio))
                sb.Append(string.Format("ServicoCodigoMunicipio LIKE '{0}' AND ", FilterParser.Parse(_servicoCodigoMunicipio)));
            
            if (!string.IsNullOrEmpty(_servicoMunicipio))
                sb.Append(string.Format("ServicoMunicipio LIKE '%{0}%' AND ", FilterParser.Parse(_servicoMunicipio)));
            
            if (!string.IsNullOrEmpty(_servicoUf))
                sb.Append(string.Format("ServicoUf LIKE '%{0}%' AND ", FilterParser.Parse(_servicoUf)));
            
            // The CPF/CNPJ criteria were already formatted by their setters, so the pattern built
            // here uses the formatted form after FilterParser.Parse.
            if (!string.IsNullOrEmpty(_prestadorCnpj))
                sb.Append(string.Format("PrestadorCnpj LIKE '%{0}%' AND ", FilterParser.Parse(_prestadorCnpj)));
            
            if (!string.IsNullOrEmpty(_prestadorInscricaoMunicipal))
                sb.Append(string.Format("PrestadorInscricaoMunicipal LIKE '%{0}%' AND ", FilterParser.Parse(_prestadorInscricaoMunicipal)));
            
            if (!string.IsNullOrEmpty(_tomadorCpfCnpj))
                sb.Append(string.Format("TomadorCpfCnpj LIKE '%{0}%' AND ", FilterParser.Parse(_tomadorCpfCnpj)));
            
            if (!string.IsNullOrEmpty(_tomadorInscricaoMunicipal))
                sb.Append(string.Format("TomadorInscricaoMunicipal LIKE '%{0}%' AND ", FilterParser.Parse(_tomadorInscricaoMunicipal)));
            
            if (!string.IsNullOrEmpty(_tomadorRazaoSocial))
                sb.Append(string.Format("TomadorRazaoSocial LIKE '%{0}%' AND ", FilterParser.Parse(_tomadorRazaoSocial)));
            
            if (!string.IsNullOrEmpty(_tomadorEndereco))
                sb.Append(string.Format("TomadorEndereco LIKE '%{0}%' AND ", FilterParser.Parse(_tomadorEndereco)));
            
            if (!string.IsNullOrEmpty(_tomadorNumero))
                sb.Append(string.Format("TomadorNumero LIKE '%{0}%' AND ", FilterParser.Parse(_tomadorNumero)));
            
            if (!string.IsNullOrEmpty(_tomadorComplemento))
                sb.Append(string.Format("TomadorComplemento LIKE '%{0}%' AND ", FilterParser.Parse(_tomadorComplemento)));
            
            if (!string.IsNullOrEmpty(_tomadorBairro))
                sb.Append(string.Format("TomadorBairro LIKE '%{0}%' AND ", FilterParser.Parse(_tomadorBairro)));
            
            if (!string.IsNullOrEmpty(_tomadorMunicipio))
                sb.Append(string.Format("TomadorMunicipio LIKE '%{0}%' AND ", FilterParser.Parse(_tomadorMunicipio)));
            
            if (!string.IsNullOrEmpty(_tomadorUf))
                sb.Append(string.Format("TomadorUf LIKE '%{0}%' AND ", FilterParser.Parse(_tomadorUf)));
            
            // These two tomador criteria drop the % wrapping that the neighbouring tomador
            // criteria use.
            if (!string.IsNullOrEmpty(_tomadorCodigoMunicipio))
                sb.Append(string.Format("TomadorCodigoMunicipio LIKE '{0}' AND ", FilterParser.Parse(_tomadorCodigoMunicipio)));
            
            if (!string.IsNullOrEmpty(_tomadorCep))
                sb.Append(string.Format("TomadorCep LIKE '{0}' AND ", FilterParser.Parse(_tomadorCep)));
            
            if (!string.IsNullOrEmpty(_tomadorEmail))
                sb.Append(string.Format("TomadorEmail LIKE '%{0}%' AND ", FilterParser.Parse(_tomadorEmail)));
            
            if (!string.IsNullOrEmpty(_tomadorTelefone))
                sb.Append(string.Format("TomadorTelefone LIKE '%{0}%' AND ", FilterParser.Parse(_tomadorTelefone)));
            
            if (!string.IsNullOrEmpty(_intermediarioRazaoSocial))
                sb.Append(string.Format("IntermediarioRazaoSocial LIKE '%{0}%' AND ", FilterParser.Parse(_intermediarioRazaoSocial)));
            
            if (!string.IsNullOrEmpty(_intermediarioCpfCnpj))
                sb.Append(string.Format("IntermediarioCpfCnpj LIKE '%{0}%' AND ", FilterParser.Parse(_intermediarioCpfCnpj)));
            
            if (!string.IsNullOrEmpty(_intermediarioInscricaoMunicipal))
                sb.Append(string.Format("IntermediarioInscricaoMunicipal LIKE '%{0}%' AND ", FilterParser.Parse(_intermediarioInscricaoMunicipal)));
            
            if (!string.IsNullOrEmpty(_construcaoCivilCodigoObra))
                sb.Append(string.Format("ConstrucaoCivilCodigoObra LIKE '%{0}%' AND ", FilterParser.Parse(_construcaoCivilCodigoObra)));
            
            if (!string.IsNullOrEmpty(_construcaoCivilArt))
                sb.Append(string.Format("ConstrucaoCivilArt LIKE '%{0}%' AND ", FilterParser.Parse(_construcaoCivilArt)));
            
            if (!string.IsNullOrEmpty(_mensagemRetorno))
                sb.Append(string.Format("MensagemRetorno LIKE '%{0}%' AND ", FilterParser.Parse(_mensagemRetorno)));
            
            if (!string.IsNullOrEmpty(_statusRegistro))
                sb.Append(string.Format("StatusRegistro LIKE '{0}' AND ", FilterParser.Parse(_statusRegistro)));
            
            // Both id criteria are text patterns without wildcards, not Guid equality tests like
            // Id and RpsLoteId.
            if (!string.IsNullOrEmpty(_unidadeOrganizacionalId))
                sb.Append(string.Format("UnidadeOrganizacionalId LIKE '{0}' AND ", FilterParser.Parse(_unidadeOrganizacionalId)));
            
            if (!string.IsNullOrEmpty(_contatoId))
                sb.Append(string.Format("ContatoId LIKE '{0}' AND ", FilterParser.Parse(_contatoId)));
            
            if (!string.IsNullOrEmpty(_nomeIdentificacaoRapida))
                sb.Append(string.Format("NomeIdentificacaoRapida LIKE '%{0}%' AND ", FilterParser.Parse(_nomeIdentificacaoRapida)));

            if (!string.IsNullOrEmpty(_numeroLote))
                sb.Append(string.Format("NumeroLote LIKE '{0}' AND ", FilterParser.Parse(_numeroLote)));

            // The Descricao criteria were trimmed by their setters before reaching this contains
            // match.
            if (!string.IsNullOrEmpty(_codigoCnaeDescricao))
                sb.Append(string.Format("CodigoCnaeDescricao LIKE '%{0}%' AND ", FilterParser.Parse(_codigoCnaeDescricao)));
            
            if (!string.IsNullOrEmpty(_codigoTributacaoMunicipioDescricao))
                sb.Append(string.Format("CodigoTributacaoMunicipioDescricao LIKE '%{0}%' AND ", FilterParser.Parse(_codigoTributacaoMunicipioDescricao)));
            
            if (!string.IsNullOrEmpty(_codigoItemListaServicoDescricao))
                sb.Append(string.Format("CodigoItemListaServicoDescricao LIKE '%{0}%' AND ", FilterParser.Parse(_codigoItemListaServicoDescricao)));
            
            if (!string.IsNullOrEmpty(_naturezaOperacaoDescricao))
                sb.Append(string.Format("NaturezaOperacaoDescricao LIKE '%{0}%' AND ", FilterParser.Parse(_naturezaOperacaoDescricao)));
            
            if (!string.IsNullOrEmpty(_regimeEspecialTributacaoDescricao))
                sb.Append(string.Format("RegimeEspecialTributacaoDescricao LIKE '%{0}%' AND ", FilterParser.Parse(_regimeEspecialTributacaoDescricao)));

            // The two retention criteria use the wildcard-free form.
            if (!string.IsNullOrEmpty(_servicoCnaeRetemPCC))
                sb.Append(string.Format("ServicoCnaeRetemPCC LIKE '{0}' AND ", FilterParser.Parse(_servicoCnaeRetemPCC)));

            if (!string.IsNullOrEmpty(_servicoCnaeRetemIR))
                sb.Append(string.Format("ServicoCnaeRetemIR LIKE '{0}' AND ", FilterParser.Parse(_servicoCnaeRetemIR)));

            // The setter never stores null, so comparing with string.Empty here matches the
            // IsNullOrEmpty tests above.
            if (_genericFilter != string.Empty)
            {
                // Keeps the stored text so the field can be restored after the group is built; the
                // group works on the parsed form only for the length of this block.
                string genericFilterDigitado = _genericFilter;
                // Parsed once and reused by every term in the group.
                _genericFilter = FilterParser.Parse(_genericFilter);
                // The group opens with "(", and every term, including the last, ends with " OR ".
                // The clean-up below turns the final " OR )" into ")". Because each specific
                // condition before it ends with " AND ", the whole group is ANDed onto them.
                sb.Append("(");
                sb.Append(string.Format("NfseNumero LIKE '%{0}%' OR ", _genericFilter));
                sb.Append(string.Format("NfseNumeroAbreviado LIKE '%{0}%' OR ", _genericFilter));
                // RpsNumero, NumeroLote and Discriminacao use the same wildcard-free form as their
                // own criteria, while the columns around them are searched as contains patterns.
                sb.Append(string.Format("RpsNumero LIKE '{0}' OR ", _genericFilter));
                sb.Append(string.Format("NumeroLote LIKE '{0}' OR ", _genericFilter));
                sb.Append(string.Format("Discriminacao LIKE '{0}' OR ", _genericFilter));
                // The parsed text is passed through the same FormatarCpfCnpj helper that the
                // TomadorCpfCnpj setter uses, so this term searches the formatted form.
                sb.Append(string.Format("TomadorCpfCnpj LIKE '%{0}%' OR ", FormatHelpers.FormatarCpfCnpj(_genericFilter)));
                sb.Append(string.Format("TomadorRazaoSocial LIKE '%{0}%' OR ", _genericFilter));
                sb.Append(string.Format("TomadorEndereco LIKE '%{0}%' OR ", _genericFilter));
                sb.Append(string.Format("TomadorBairro LIKE '%{0}%' OR ", _genericFilter));
                sb.Append(string.Format("TomadorMunicipio LIKE '%{0}%' OR ", _genericFilter));
                sb.Append(string.Format("TomadorEmail LIKE '%{0}%' OR ", _genericFilter));
                sb.Append(string.Format("TomadorTelefone LIKE '%{0}%' OR ", _genericFilter));
                // The two id columns join the group without wildcards, as in their own criteria.
                sb.Append(string.Format("UnidadeOrganizacionalId LIKE '{0}' OR ", _genericFilter));
                sb.Append(string.Format("ContatoId LIKE '{0}' OR ", _genericFilter));
                sb.Append(string.Format("NomeIdentificacaoRapida LIKE '%{0}%' OR ", _genericFilter));
                sb.Append(")");
                // Restoring the field means the next call parses the stored text again instead of
                // an already-parsed copy, and the property keeps returning the value the setter
                // stored.
                _genericFilter = genericFilterDigitado;
            }

            var result = sb.ToString();

            // With no generic group, the text ends with the " AND " of its last condition, and
            // those five characters are cut: "A = 1 AND " becomes "A = 1". A non-empty result
            // always has at least five characters, because it ends either with " AND " or with a
            // full OR group.
            if (result != string.Empty && result.Substring(result.Length - 5, 5) == " AND ")
                result = result.Remove(result.Length - 5, 5);

            // With a generic group, the text ends with " OR )". Remove(length - 5, 4) deletes " OR
            // " and keeps ")", so "(X OR Y OR )" becomes "(X OR Y)". The AND check above never
            // fires in that case, because the text ends with ")".
            if (result != string.Empty && result.Substring(result.Length - 5, 5) == " OR )")
                result = result.Remove(result.Length - 5, 4);

            // Cached so that Filter returns the same text until the next call.
            _filter = result;

            return _filter;
        }

        /// <summary>
        /// Replaces the generic text with MaskedString.RemoveMask's result when
        /// Validations.CnpjValid accepts it, and keeps any other text as it was. It writes the
        /// field directly, so it raises no notification itself and relies on the PropertyHasChanged
        /// call that follows in the setter.
        /// </summary>
        private void ValidarFiltroGenerico()
        {
            if (Validations.CnpjValid(_genericFilter))
                _genericFilter = MaskedString.RemoveMask(_genericFilter);
        }

        /// <summary>
        /// Called after the end bound changes. When both bounds parse and the end is earlier than
        /// the start, the start is lowered to the end: a start on the 10th with a new end on the
        /// 5th leaves both on the 5th. Writing through RpsGeradoDataHoraDe_Edit re-enters the start
        /// setter, which calls AjustarDataAte; the bounds are now equal, so that call changes
        /// nothing and the chain stops.
        /// </summary>
        private void AjustarDataDe()
        {
            // If either bound is empty or does not parse, there is nothing to order and both stay
            // as they are.
            if (RpsGeradoDataHoraDe_Edit.HasValue && RpsGeradoDataHoraAte_Edit.HasValue)
            {
                if (RpsGeradoDataHoraAte_Edit.Value < RpsGeradoDataHoraDe_Edit.Value)
                {
                    // The start is stored as the end's date in short format, so any time of day on
                    // it is dropped.
                    RpsGeradoDataHoraDe_Edit = RpsGeradoDataHoraAte_Edit.Value;
                }
            }
        }

        /// <summary>
        /// Called after the start bound changes, mirroring AjustarDataDe. A new start on the 20th
        /// with an end on the 15th moves the end to the 20th. The end setter then calls
        /// AjustarDataDe, which finds the two bounds equal and stops.
        /// </summary>
        private void AjustarDataAte()
        {
            // Both bounds must parse before they can be compared; otherwise nothing changes.
            if (RpsGeradoDataHoraDe_Edit.HasValue && RpsGeradoDataHoraAte_Edit.HasValue)
            {
                if (RpsGeradoDataHoraDe_Edit.Value > RpsGeradoDataHoraAte_Edit.Value)
                {
                    // The end receives the start's date in short format through the end setter,
                    // which also raises its own change notification.
                    RpsGeradoDataHoraAte_Edit = RpsGeradoDataHoraDe_Edit.Value;
                }
            }
        }

        #endregion
    }
}
