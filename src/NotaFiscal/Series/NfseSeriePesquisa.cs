/*
 * Holds search fields for series and turns them into a SQL WHERE-clause fragment. Callers set the
 * properties, then call GetFilter, which builds the fragment, stores it in Filter and returns it.
 * Filter stays empty until GetFilter runs and is not rebuilt when a property changes later. The
 * class derives from CSLA BusinessBase for change tracking only and has no data access.
 */
using System;
using System.Data.SqlClient;
using Csla;
using Csla.Data;
using Csla.Validation;
using Csla.Core;
using System.Text;
using System.Collections.Generic;

namespace FiscalLibrary.NotaFiscal.Series
{
    [Serializable()]
    public class NfseSeriePesquisa : Csla.Core.BusinessBase
    {
        #region Properties

        /// <summary>
        /// Last text built by GetFilter.
        /// </summary>
        public string Filter
        {
            get { return _filter; }
        }
        private string _filter = string.Empty;

        [System.ComponentModel.DataObjectField(true, false)]
        public string NomeSerie
        {
            get { return _nomeSerie; }
            set
            {
                // Unlike NfseSerie, these setters store the value as given, without trimming.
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
                if (!_descricao.Equals(value))
                {
                    _descricao = value;
                    PropertyHasChanged("Descricao");
                }
            }
        }
        private string _descricao = string.Empty;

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
        private Guid _unidadeOrganizacionalId = Guid.Empty;

        public string GenericFilter
        {
            get { return _genericFilter; }
            set
            {
                if (!_genericFilter.Equals(value))
                {
                    _genericFilter = value;
                    PropertyHasChanged("GenericFilter");
                }
            }
        }
        private string _genericFilter = string.Empty;

        #endregion

        #region Busines Methods

        /// <summary>
        /// Each non-empty field adds one condition ending in ' AND\r\n'. The generic filter adds a
        /// parenthesised NomeSerie-or-Descricao group, and single quotes are doubled before
        /// insertion.
        /// </summary>
        public string GetFilter()
        {
            StringBuilder sb = new StringBuilder();

            if (_unidadeOrganizacionalId != Guid.Empty)
            {
                sb.Append(string.Format("Principal_UnidadesOrganizacionaisId = '{0}' AND\r\n", _unidadeOrganizacionalId));
            }

            if (_nomeSerie != string.Empty)
            {
                sb.Append(string.Format("NomeSerie LIKE '%{0}%' AND\r\n", EscapeQuotes(_nomeSerie)));
            }

            if (_descricao != string.Empty)
            {
                sb.Append(string.Format("Descricao LIKE '%{0}%' AND\r\n", EscapeQuotes(_descricao)));
            }

            if (_genericFilter != string.Empty)
            {
                sb.Append("(");
                sb.Append(string.Format("NomeSerie LIKE '%{0}%' OR\r\n", EscapeQuotes(_genericFilter)));
                sb.Append(string.Format("Descricao LIKE '%{0}%' OR\r\n", EscapeQuotes(_genericFilter)));
                sb.Append(")");
            }

            //Removendo operador "AND" ou "OR" em excesso
            string returnValue = sb.ToString();
            // Trace: with only NomeSerie = 'A', the text is "NomeSerie LIKE '%A%' AND\r\n";
            // removing the last 5 characters drops 'AND\r\n' and leaves a trailing space.
            if (returnValue != string.Empty && returnValue.Substring(returnValue.Length - 6, 6) == " AND\r\n")
            {
                returnValue = returnValue.Remove(returnValue.Length - 5, 5);
            }

            // With a generic filter, the text ends in ' OR\r\n)'. Removing 4 characters that start
            // 5 from the end drops 'OR\r\n' and keeps ' )', which closes the group.
            if (returnValue != string.Empty && returnValue.Substring(returnValue.Length - 6, 6) == " OR\r\n)")
            {
                returnValue = returnValue.Remove(returnValue.Length - 5, 4);
            }
            _filter = returnValue;

            return _filter;
        }

        /// <summary>
        /// Doubles single quotes, which is SQL's escape inside a string literal: O'Neil becomes
        /// O''Neil. Null becomes empty.
        /// </summary>
        private static string EscapeQuotes(string value)
        {
            if (value == null) return string.Empty;
            return value.Replace("'", "''");
        }

        #endregion

        #region Factory Methods

        private NfseSeriePesquisa() { }

        /// <summary>
        /// Plain construction with no DataPortal call.
        /// </summary>
        public static NfseSeriePesquisa New()
        {
            return new NfseSeriePesquisa();
        }
        #endregion
    }
}
