/*
 * Supplies the fixed code-to-label table for a lot's communication mode and maps those codes to
 * and from the RpsLoteModoComunicacao enum. Get fetches the list once through the CSLA DataPortal,
 * which runs DataPortal_Fetch, and caches it in _instance; every lookup method then reads that
 * cached list. The enum conversions rest on list position: entry 0 is "A" and entry 1 is "S", so
 * the enum's numeric values must follow the order in which DataPortal_Fetch adds the pairs.
 */
using System;
using Csla;
using TalberiaCoreSF;

namespace FiscalLibrary.NotaFiscal.Lotes
{
    [Serializable()]
    public class RpsLoteModoComunicacaoListValue :
        NameValueListBase<string, string>
    {
        #region Lookup
        /// <summary>
        /// Builds the shared instance on the first call and returns the same list afterwards. The
        /// cached list is fetched without an initial blank entry, which keeps list indexes equal to
        /// enum values.
        /// </summary>
        public static RpsLoteModoComunicacaoListValue Get()
        {
            if (_instance == null)
            {
                _instance = DataPortal.Fetch<RpsLoteModoComunicacaoListValue>(new FilterCriteria());
            }

            return _instance;
        }

        #endregion

        #region Enumerador

        /// <summary>
        /// Searches the list by key. An empty string or an unknown key throws instead of returning
        /// null; for example "S" gives "SINCRONO" and "X" throws.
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

            throw new Exception("RpsLoteModoComunicacao Tipo não suportado");
        }

        public static string GetName(RpsLoteModoComunicacao tipo)
        {
            string value = GetKey(tipo);

            foreach (NameValuePair item in Get())
            {
                if (item.Key == value)
                    return item.Value;
            }

            throw new Exception("RpsLoteModoComunicacao Tipo não suportado");
        }

        /// <summary>
        /// Returns the enum whose numeric value equals the key's position. For example, "S" is
        /// found at index 1 and becomes (RpsLoteModoComunicacao)1. An unmatched key throws.
        /// </summary>
        public static RpsLoteModoComunicacao GetTipo(string key)
        {
            RpsLoteModoComunicacaoListValue list = Get();

            for (int index = 0; index < list.Count; index++)
            {
                if (list[index].Key == key)
                {
                    return (RpsLoteModoComunicacao)index;
                }
            }

            throw new Exception("RpsLoteModoComunicacao Tipo não encontrado");
        }

        /// <summary>
        /// Works as the inverse of GetTipo by indexing the list directly. A value outside
        /// 0..Count-1 fails with the list's index exception.
        /// </summary>
        public static string GetKey(RpsLoteModoComunicacao tipo)
        {
            return Get()[(int)tipo].Key;
        }
        #endregion

        #region TryGet Methods
        /// <summary>
        /// Wraps Get so that callers receive a failure as a Mensagem filled by
        /// ExceptionHandlerBlock. When the fetch throws, businessObject stays null.
        /// </summary>
        public static Mensagem TryGet(out RpsLoteModoComunicacaoListValue businessObject)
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
        #endregion


        #region Private Methods
        private void DataPortal_Fetch(FilterCriteria criteria)
        {
            // The list is read-only once built, so it is unlocked and its change notifications are
            // suppressed while the pairs are added. Both are restored at the end.
            this.RaiseListChangedEvents = false;
            this.IsReadOnly = false;

            if (criteria.InitialValueEnabled)
                base.Add(new NameValuePair(string.Empty, criteria.InitialValue));

            {
                //0
                Add(new Csla.NameValueListBase<string, string>.NameValuePair("A", "ASSINCRONO"));

                //1
                Add(new Csla.NameValueListBase<string, string>.NameValuePair("S", "SINCRONO"));
            }

            this.IsReadOnly = true;
            this.RaiseListChangedEvents = true;
        }

        #endregion

        #region Initialization

        private static RpsLoteModoComunicacaoListValue _instance;

        /// <summary>
        /// Creates a <see cref="RpsLoteModoComunicacaoListValue"/> object.
        /// </summary>
        private RpsLoteModoComunicacaoListValue()
        {
            /* require use of factory methods */
        }

        #endregion

        /// <summary>
        /// The parameterless constructor leaves InitialValueEnabled false, so no blank entry is
        /// added. The string constructor turns it on, and DataPortal_Fetch then puts an empty-key
        /// entry ahead of the fixed pairs.
        /// </summary>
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
