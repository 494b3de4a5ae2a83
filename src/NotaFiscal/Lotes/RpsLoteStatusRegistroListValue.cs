/*
 * Supplies the code-to-label table for a lot's registration status (P, G, E, A, R, C) and converts
 * those codes to and from the RpsLoteStatusRegistro enum. The parameterless Get caches one list
 * built by DataPortal_Fetch and serves every enum conversion, which uses list position as the enum
 * value. Get(initialText) builds a fresh, uncached copy whose first entry has an empty key and the
 * given text. The TryGet overloads turn fetch failures into a Mensagem.
 */
using System;
using Csla;
using TalberiaCoreSF;

namespace FiscalLibrary.NotaFiscal.Lotes
{
    [Serializable()]
    public class RpsLoteStatusRegistroListValue :
        NameValueListBase<string, string>
    {
        #region Lookup
        public static RpsLoteStatusRegistroListValue Get()
        {
            if (_instance == null)
            {
                _instance = DataPortal.Fetch<RpsLoteStatusRegistroListValue>(new FilterCriteria());
            }

            return _instance;
        }

        /// <summary>
        /// Fetches a new list on every call. Its leading blank entry shifts the other items by one,
        /// so GetTipo and GetKey read the cached list instead.
        /// </summary>
        public static RpsLoteStatusRegistroListValue Get(string initialText)
        {
            return DataPortal.Fetch<RpsLoteStatusRegistroListValue>(new FilterCriteria(initialText));
        }

        #endregion

        #region TryGet Methods
        /// <summary>
        /// When Get throws, businessObject stays null and the returned Mensagem carries the error
        /// recorded by ExceptionHandlerBlock.
        /// </summary>
        public static Mensagem TryGet(out RpsLoteStatusRegistroListValue businessObject)
        {
            Mensagem message = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = Get();
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref message);
            }

            return message;
        }

        /// <summary>
        /// Works like the parameterless TryGet but builds an uncached list with a leading blank
        /// entry. On failure, businessObject stays null.
        /// </summary>
        public static Mensagem TryGet(string initialValue, out RpsLoteStatusRegistroListValue businessObject)
        {
            Mensagem message = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = Get(initialValue);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref message);
            }

            return message;
        }
        #endregion


        #region Enumerador

        /// <summary>
        /// An empty string or an unknown key throws; for example "R" gives "REJEITADO".
        /// </summary>
        public static string GetName(string value)
        {
            if (value != string.Empty)
            {
                foreach (NameValuePair item in Get())
                {
                    if (item.Key == value)
                        return item.Value;
                }

            }

            throw new Exception("RpsStatusRegistro Tipo não suportado");
        }

        public static string GetName(RpsLoteStatusRegistro tipo)
        {
            string value = GetKey(tipo);

            foreach (NameValuePair item in Get())
            {
                if (item.Key == value)
                    return item.Value;
            }

            throw new Exception("RpsStatusRegistro Tipo não suportado");
        }

        /// <summary>
        /// Position in the cached list is the enum value: "P" is 0 and "C" is 5, so "A" returns
        /// (RpsLoteStatusRegistro)3. An unknown key throws.
        /// </summary>
        public static RpsLoteStatusRegistro GetTipo(string key)
        {
            RpsLoteStatusRegistroListValue list = Get();

            for (int index = 0; index < list.Count; index++)
            {
                if (list[index].Key == key)
                {
                    return (RpsLoteStatusRegistro)index;
                }
            }

            throw new Exception("RpsStatusRegistro Tipo não encontrado");
        }

        /// <summary>
        /// Works as the inverse of GetTipo: (int)tipo indexes the cached list, so status 4 gives
        /// "R".
        /// </summary>
        public static string GetKey(RpsLoteStatusRegistro tipo)
        {
            return Get()[(int)tipo].Key;
        }
        #endregion

        #region Private Methods
        private void DataPortal_Fetch(FilterCriteria criteria)
        {
            RaiseListChangedEvents = false;
            IsReadOnly = false;

            // Only lists created through Get(initialText) get this empty-key entry ahead of the
            // fixed pairs.
            if (criteria.InitialValueEnabled)
                base.Add(new NameValuePair(string.Empty, criteria.InitialValue));

            // The order of these adds defines the enum mapping. Inserting or reordering entries
            // changes what the stored codes convert to.
            Add(new Csla.NameValueListBase<string, string>.NameValuePair("P", "PENDENTE"));
            Add(new Csla.NameValueListBase<string, string>.NameValuePair("G", "GERADO"));
            Add(new Csla.NameValueListBase<string, string>.NameValuePair("E", "ENVIADO"));
            Add(new Csla.NameValueListBase<string, string>.NameValuePair("A", "ACEITO"));
            Add(new Csla.NameValueListBase<string, string>.NameValuePair("R", "REJEITADO"));
            Add(new Csla.NameValueListBase<string, string>.NameValuePair("C", "CANCELADO"));

            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }
        #endregion

        #region Initialization

        private static RpsLoteStatusRegistroListValue _instance;

        /// <summary>
        /// Creates a <see cref="RpsLoteStatusRegistroListValue"/> object.
        /// </summary>
        private RpsLoteStatusRegistroListValue() { /* require use of factory methods */ }

        #endregion

        [Serializable()]
        private class FilterCriteria
        {
            public FilterCriteria(string initialValue)
            {
                this.InitialValue = initialValue;
                this.InitialValueEnabled = true;
            }

            public FilterCriteria()
            {
            }

            public bool InitialValueEnabled = false;

            public string InitialValue = string.Empty;
        }
    }
}
