/*
 * Collects a user's search criteria for RPS lots and turns them into a filter expression string
 * through GetFilter. Every string setter turns null into empty, most of them trim, and each stores
 * only a changed value and raises PropertyHasChanged. GetFilter emits one AND-joined clause per
 * non-empty criterion, plus an OR group for the free-text GenericFilter. The generated-date pair
 * keeps itself ordered: changing either end calls AjustarDataAte or AjustarDataDe, so when both
 * ends parse the start is never after the end. The _Edit properties expose those two date strings
 * as nullable DateTime.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using Csla;

namespace FiscalLibrary.NotaFiscal.Lotes
{
    [global::System.Serializable]
    public class RpsLotePesquisa : Csla.Core.BusinessBase
    {
        #region Propriedades
        /// <summary>
        /// Holds the last expression produced by GetFilter. It is empty until GetFilter has run and
        /// is not refreshed when criteria change afterwards.
        /// </summary>
        public string Filter
        {
            get { return _filter; }
        }

        /// <summary>
        /// Guid.Empty means GetFilter adds no Id constraint.
        /// </summary>
        [DataObjectField(true, false)]
        public Guid Id
        {
            get { return _id; }
            set
            {
                if (!_id.Equals(value))
                {
                    _id = value;
                    PropertyHasChanged("Id");
                }
            }
        }

        public string IdTag
        {
            get { return _idTag; }
            set
            {
                // Null and surrounding whitespace are removed, so an all-blank entry counts as no
                // criterion in GetFilter.
                if (value == null)
                    value = string.Empty;

                value = value.Trim();
                if (!_idTag.Equals(value))
                {
                    _idTag = value;
                    PropertyHasChanged("IdTag");
                }
            }
        }

        public string Versao
        {
            get { return _versao; }
            set
            {
                if (value == null)
                    value = string.Empty;

                value = value.Trim();
                if (!_versao.Equals(value))
                {
                    _versao = value;
                    PropertyHasChanged("Versao");
                }
            }
        }

        public string NumeroLote
        {
            get { return _numeroLote; }
            set
            {
                if (value == null)
                    value = string.Empty;

                value = value.Trim();
                if (!_numeroLote.Equals(value))
                {
                    _numeroLote = value;
                    PropertyHasChanged("NumeroLote");
                }
            }
        }

        public string PrestadorCnpj
        {
            get { return _prestadorCnpj; }
            set
            {
                if (value == null)
                    value = string.Empty;

                // Unlike the other text criteria, this value is not trimmed but passed through
                // FormatarCpfCnpj. The stored, formatted text is what GetFilter matches against
                // PrestadorCnpj.
                value = UtilLibrary.FormatHelpers.FormatarCpfCnpj(value);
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
                if (value == null)
                    value = string.Empty;

                value = value.Trim();
                if (!_prestadorInscricaoMunicipal.Equals(value))
                {
                    _prestadorInscricaoMunicipal = value;
                    PropertyHasChanged("PrestadorInscricaoMunicipal");
                }
            }
        }

        public string QuantidadeRps
        {
            get { return _quantidadeRps; }
            set
            {
                if (value == null)
                    value = string.Empty;

                // Kept as text, so GetFilter matches it with LIKE rather than comparing it as a
                // number.
                value = value.Trim();
                if (!_quantidadeRps.Equals(value))
                {
                    _quantidadeRps = value;
                    PropertyHasChanged("QuantidadeRps");
                }
            }
        }

        public string ModoComunicacao
        {
            get { return _modoComunicacao; }
            set
            {
                if (value == null)
                    value = string.Empty;

                value = value.Trim();
                if (!_modoComunicacao.Equals(value))
                {
                    _modoComunicacao = value;
                    PropertyHasChanged("ModoComunicacao");
                }
            }
        }

        public string GeradoDataHoraDe
        {
            get { return _geradoDataHoraDe; }
            set
            {
                if (value == null)
                    value = string.Empty;

                // Not trimmed, unlike most criteria. A change re-checks the range: if both ends
                // parse and the start is now after the end, AjustarDataAte raises the end to the
                // start.
                if (!_geradoDataHoraDe.Equals(value))
                {
                    _geradoDataHoraDe = value;
                    PropertyHasChanged("GeradoDataHoraDe");
                    AjustarDataAte();
                }
            }
        }

        public DateTime? GeradoDataHoraDe_Edit
        {
            // Returns null for empty or unparsable text, using the current culture's date parsing.
            get { DateTime data; return (DateTime.TryParse(_geradoDataHoraDe, out data) ? data : (DateTime?)null); }
            set
            {
                if (!value.HasValue)
                {
                    // Clearing the picker clears the text, which removes the lower bound from the
                    // filter.
                    this.GeradoDataHoraDe = string.Empty;
                }
                else
                {
                    // Stores only the date part, in the current culture's short format. GetFilter
                    // and the _Edit getter both parse this string back.
                    this.GeradoDataHoraDe = value.Value.ToShortDateString();
                }
            }
        }

        public string GeradoDataHoraAte
        {
            get { return _geradoDataHoraAte; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (!_geradoDataHoraAte.Equals(value))
                {
                    _geradoDataHoraAte = value;
                    PropertyHasChanged("GeradoDataHoraAte");
                    // Mirrors the start setter: an end earlier than a parsable start pulls the
                    // start down to it through AjustarDataDe.
                    AjustarDataDe();
                }
            }
        }

        public DateTime? GeradoDataHoraAte_Edit
        {
            get { DateTime data; return (DateTime.TryParse(_geradoDataHoraAte, out data) ? data : (DateTime?)null); }
            set
            {
                if (!value.HasValue)
                {
                    this.GeradoDataHoraAte = string.Empty;
                }
                else
                {
                    this.GeradoDataHoraAte = value.Value.ToShortDateString();
                }
            }
        }

        /// <summary>
        /// The processed-date pair has no range adjustment, so any order the user enters reaches
        /// GetFilter unchanged.
        /// </summary>
        public string ProcessadoDataHoraDe
        {
            get { return _processadoDataHoraDe; }
            set
            {
                if (value == null)
                    value = string.Empty;

                value = value.Trim();
                if (!_processadoDataHoraDe.Equals(value))
                {
                    _processadoDataHoraDe = value;
                    PropertyHasChanged("ProcessadoDataHoraDe");
                }
            }
        }

        public string ProcessadoDataHoraAte
        {
            get { return _processadoDataHoraAte; }
            set
            {
                if (value == null)
                    value = string.Empty;

                value = value.Trim();
                if (!_processadoDataHoraAte.Equals(value))
                {
                    _processadoDataHoraAte = value;
                    PropertyHasChanged("ProcessadoDataHoraAte");
                }
            }
        }

        public string XmlMensagemRetorno
        {
            get { return _xmlMensagemRetorno; }
            set
            {
                if (value == null)
                    value = string.Empty;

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
                if (value == null)
                    value = string.Empty;

                value = value.Trim();
                if (!_protocoloNumero.Equals(value))
                {
                    _protocoloNumero = value;
                    PropertyHasChanged("ProtocoloNumero");
                }
            }
        }

        public string StatusRegistro
        {
            get { return _statusRegistro; }
            set
            {
                if (value == null)
                    value = string.Empty;

                value = value.Trim();
                if (!_statusRegistro.Equals(value))
                {
                    _statusRegistro = value;
                    PropertyHasChanged("StatusRegistro");
                }
            }
        }

        /// <summary>
        /// Guid.Empty leaves the organisational unit unconstrained.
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

        public string NomeFantasia
        {
            get { return _nomeFantasia; }
            set
            {
                if (value == null)
                    value = string.Empty;

                value = value.Trim();
                if (!_nomeFantasia.Equals(value))
                {
                    _nomeFantasia = value;
                    PropertyHasChanged("NomeFantasia");
                }
            }
        }

        /// <summary>
        /// Free text that GetFilter's OR group matches against several columns at once.
        /// </summary>
        public string GenericFilter
        {
            get { return _genericFilter; }
            set
            {
                if (value == null)
                    value = string.Empty;

                value = value.Trim();
                if (!_genericFilter.Equals(value))
                {
                    _genericFilter = value;
                    PropertyHasChanged("GenericFilter");
                }
            }
        }
        #endregion

        #region Parametros
        /// <summary>
        /// Every criterion starts empty, so an untouched criterion adds nothing to the filter.
        /// </summary>
        private string _filter = string.Empty;
        private Guid _id = Guid.Empty;
        private string _idTag = string.Empty;
        private string _versao = string.Empty;
        private string _numeroLote = string.Empty;
        private string _prestadorCnpj = string.Empty;
        private string _prestadorInscricaoMunicipal = string.Empty;
        private string _quantidadeRps = string.Empty;
        private string _modoComunicacao = string.Empty;
        private string _geradoDataHoraDe = string.Empty;
        private string _geradoDataHoraAte = string.Empty;
        private string _processadoDataHoraDe = string.Empty;
        private string _processadoDataHoraAte = string.Empty;
        private string _xmlMensagemRetorno = string.Empty;
        private string _protocoloNumero = string.Empty;
        private string _statusRegistro = string.Empty;
        private Guid _unidadeOrganizacionalId = Guid.Empty;
        private string _nomeFantasia = string.Empty;
        private string _genericFilter = string.Empty;
        #endregion

        #region Construtores
        /// <summary>
        /// Cria uma nova instância da classe <see cref="RpsLotePesquisa"/>.
        /// </summary>
        private RpsLotePesquisa()
        {
            /* require use of factory methods */
        }

        /// <summary>
        /// Retorna uma nova instância de <see cref="RpsLotePesquisa"/>.
        /// </summary>
        public static RpsLotePesquisa New()
        {
            // This is the only way to create an instance, since the constructor is private. All
            // criteria start empty, so GetFilter returns an empty string until something is set.
            return new RpsLotePesquisa();
        }
        #endregion

        #region Métodos

        /// <summary>
        /// Builds the expression by appending "clause AND " for each criterion that is set, then
        /// trims the last separator. Text criteria go through FilterParser.Parse first. IdTag,
        /// Versao, PrestadorCnpj, PrestadorInscricaoMunicipal, ProtocoloNumero and NomeFantasia are
        /// wrapped in % for a contains match; the other text criteria use the parsed text alone as
        /// the LIKE pattern. With only IdTag and StatusRegistro set, the result has the shape IdTag
        /// LIKE '%…%' AND StatusRegistro LIKE '…'. The result is also stored in _filter for the
        /// Filter property.
        /// </summary>
        public string GetFilter()
        {
            System.Text.StringBuilder filter = new System.Text.StringBuilder();

            // Id and UnidadeOrganizacionalId are the only exact-equality clauses, and each is
            // written in the Guid's default hyphenated form.
            if (_id != Guid.Empty)
                filter.Append(string.Format("Id = '{0}' AND ", _id));

            if (!string.IsNullOrEmpty(_idTag))
                filter.Append(string.Format("IdTag LIKE '%{0}%' AND ", TalberiaCsla.FilterParser.Parse(_idTag)));

            if (!string.IsNullOrEmpty(_versao))
                filter.Append(string.Format("Versao LIKE '%{0}%' AND ", TalberiaCsla.FilterParser.Parse(_versao)));

            if (!string.IsNullOrEmpty(_numeroLote))
                filter.Append(string.Format("NumeroLote LIKE '{0}' AND ", TalberiaCsla.FilterParser.Parse(_numeroLote)));

            if (!string.IsNullOrEmpty(_prestadorCnpj))
                filter.Append(string.Format("PrestadorCnpj LIKE '%{0}%' AND ", TalberiaCsla.FilterParser.Parse(_prestadorCnpj)));

            if (!string.IsNullOrEmpty(_prestadorInscricaoMunicipal))
                filter.Append(string.Format("PrestadorInscricaoMunicipal LIKE '%{0}%' AND ", TalberiaCsla.FilterParser.Parse(_prestadorInscricaoMunicipal)));

            if (!string.IsNullOrEmpty(_quantidadeRps))
                filter.Append(string.Format("QuantidadeRps LIKE '{0}' AND ", TalberiaCsla.FilterParser.Parse(_quantidadeRps)));

            if (!string.IsNullOrEmpty(_modoComunicacao))
                filter.Append(string.Format("ModoComunicacao LIKE '{0}' AND ", TalberiaCsla.FilterParser.Parse(_modoComunicacao)));

            if (!string.IsNullOrEmpty(_geradoDataHoraDe))
            {
                DateTime dataHora = DateTime.MinValue;
                // When parsing fails, TryParse leaves MinValue in dataHora, so the clause is
                // skipped. The bound is inclusive and is written in the sortable "s" format.
                DateTime.TryParse(_geradoDataHoraDe, out dataHora);
                if (dataHora != DateTime.MinValue)
                    filter.Append(string.Format("GeradoDataHora >= '{0}' AND ", dataHora.ToString("s")));
            }
            if (!string.IsNullOrEmpty(_geradoDataHoraAte))
            {
                DateTime dataHora = DateTime.MinValue;
                // One day is added and the comparison is strict, so the whole end day is included:
                // an end of day D becomes < D+1 at 00:00, which still matches times late on D.
                // Unparsable text leaves MinValue, and no clause is added.
                if (DateTime.TryParse(_geradoDataHoraAte, out dataHora))
                {
                    dataHora = dataHora.AddDays(1);
                }
                if (dataHora != DateTime.MinValue)
                    filter.Append(string.Format("GeradoDataHora < '{0}' AND ", dataHora.ToString("s")));
            }

            if (!string.IsNullOrEmpty(_processadoDataHoraDe))
            {
                DateTime dataHora = DateTime.MinValue;
                DateTime.TryParse(_processadoDataHoraDe, out dataHora);
                if (dataHora != DateTime.MinValue)
                    filter.Append(string.Format("ProcessadoDataHora >= '{0}' AND ", dataHora.ToString("s")));
            }
            if (!string.IsNullOrEmpty(_processadoDataHoraAte))
            {
                DateTime dataHora = DateTime.MinValue;
                // Uses the same exclusive next-day bound as the generated-date end.
                if (DateTime.TryParse(_processadoDataHoraAte, out dataHora))
                {
                    dataHora = dataHora.AddDays(1);
                }
                if (dataHora != DateTime.MinValue)
                    filter.Append(string.Format("ProcessadoDataHora < '{0}' AND ", dataHora.ToString("s")));
            }

            if (!string.IsNullOrEmpty(_xmlMensagemRetorno))
                filter.Append(string.Format("XmlMensagemRetorno LIKE '{0}' AND ", TalberiaCsla.FilterParser.Parse(_xmlMensagemRetorno)));

            if (!string.IsNullOrEmpty(_protocoloNumero))
                filter.Append(string.Format("ProtocoloNumero LIKE '%{0}%' AND ", TalberiaCsla.FilterParser.Parse(_protocoloNumero)));

            if (!string.IsNullOrEmpty(_statusRegistro))
                filter.Append(string.Format("StatusRegistro LIKE '{0}' AND ", TalberiaCsla.FilterParser.Parse(_statusRegistro)));

            if (_unidadeOrganizacionalId != Guid.Empty)
                filter.Append(string.Format("UnidadeOrganizacionalId = '{0}' AND ", _unidadeOrganizacionalId));

            if (!string.IsNullOrEmpty(_nomeFantasia))
                filter.Append(string.Format("NomeFantasia LIKE '%{0}%' AND ", TalberiaCsla.FilterParser.Parse(_nomeFantasia)));

            // Compared with string.Empty rather than IsNullOrEmpty. This is enough because the
            // setter never stores null.
            if (_genericFilter != string.Empty)
            {
                string genericFilterDigitado = _genericFilter;
                // The field holds the parsed text only while the OR group is built and is restored
                // afterwards, so the property keeps showing what the user typed.
                _genericFilter = TalberiaCsla.FilterParser.Parse(_genericFilter);
                filter.Append("(");
                filter.Append(string.Format("NumeroLote LIKE '{0}' OR ", _genericFilter));
                // The parsed text also goes through FormatarCpfCnpj here, which is the same
                // formatting the PrestadorCnpj setter applies.
                filter.Append(string.Format("PrestadorCnpj LIKE '%{0}%' OR ", UtilLibrary.FormatHelpers.FormatarCpfCnpj(_genericFilter)));
                filter.Append(string.Format("PrestadorInscricaoMunicipal LIKE '%{0}%' OR ", _genericFilter));
                filter.Append(string.Format("QuantidadeRps LIKE '{0}' OR ", _genericFilter));
                filter.Append(string.Format("ModoComunicacao LIKE '{0}' OR ", _genericFilter));
                filter.Append(string.Format("XmlMensagemRetorno LIKE '{0}' OR ", _genericFilter));
                filter.Append(string.Format("ProtocoloNumero LIKE '%{0}%' OR ", _genericFilter));
                filter.Append(string.Format("NomeFantasia LIKE '%{0}%' OR ", _genericFilter));
                // The group is always the last thing appended, so when it is present the text ends
                // in " OR )" rather than " AND ".
                filter.Append(")");
                _genericFilter = genericFilterDigitado;
            }

            string generatedFilter = filter.ToString();

            // Removes the trailing " AND " left by the last simple clause; for example "Id = '…'
            // AND " becomes "Id = '…'". Any non-empty result is longer than five characters, so
            // Substring stays in range.
            if (generatedFilter != string.Empty && generatedFilter.Substring(generatedFilter.Length - 5, 5) == " AND ")
                generatedFilter = generatedFilter.Remove(generatedFilter.Length - 5, 5);

            // Removes four characters starting at the space before OR. This drops " OR " but keeps
            // the closing parenthesis, so "… LIKE '%y%' OR )" becomes "… LIKE '%y%')".
            if (generatedFilter != string.Empty && generatedFilter.Substring(generatedFilter.Length - 5, 5) == " OR )")
                generatedFilter = generatedFilter.Remove(generatedFilter.Length - 5, 4);

            _filter = generatedFilter;

            return _filter;
        }

        /// <summary>
        /// Called after the end date changes. If both dates parse and the end is earlier than the
        /// start, the start is set to the end. That assignment goes through the start setter, which
        /// calls AjustarDataAte; the dates are then equal, so the chain stops after one round.
        /// </summary>
        private void AjustarDataDe()
        {
            if (this.GeradoDataHoraDe_Edit.HasValue)
            {
                if (this.GeradoDataHoraAte_Edit.HasValue)
                {
                    if (this.GeradoDataHoraAte_Edit.Value < this.GeradoDataHoraDe_Edit.Value)
                    {
                        this.GeradoDataHoraDe_Edit = this.GeradoDataHoraAte_Edit.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Called after the start date changes. For example, moving the start to day 10 while the
        /// end is day 5 sets the end to day 10. That assignment passes back through the end setter
        /// and AjustarDataDe without any further change.
        /// </summary>
        private void AjustarDataAte()
        {
            if (this.GeradoDataHoraDe_Edit.HasValue)
            {
                if (this.GeradoDataHoraAte_Edit.HasValue)
                {
                    if (this.GeradoDataHoraDe_Edit.Value > this.GeradoDataHoraAte_Edit.Value)
                    {
                        this.GeradoDataHoraAte_Edit = this.GeradoDataHoraDe_Edit.Value;
                    }
                }
            }
        }
        #endregion
    }
}
