/*
 * Provides the fixed list of RPS status codes and their display labels, and maps between those
 * codes, the labels and the NfseStatusRegistro enum. Get() builds the list once and caches it,
 * while Get(string) builds a fresh copy headed by a blank-key entry. The TryGet overloads wrap
 * both getters and turn exceptions into a Mensagem. GetName, GetTipo and GetKey all read the
 * cached list, and they match enum values to entries by position.
 */
namespace FiscalLibrary.NotaFiscal
{
    using System;
    using Csla;
    using TalberiaCoreSF;

    [Serializable]
    public class NfseStatusRegistroListValue : NameValueListBase<string, string>
    {
        private NfseStatusRegistroListValue()
        {
        }

        /// <summary>
        /// Cached list filled on the first Get() call and read by every lookup helper. It never
        /// holds the blank initial entry, so position i lines up with enum value i.
        /// </summary>
        private static NfseStatusRegistroListValue _instance = null;

        /// <summary>
        /// Lista com os possíveis Status da RPS.
        /// </summary>
        public static NfseStatusRegistroListValue Get()
        {
            if (_instance == null)
            {
                // The parameterless criteria leaves InitialValueEnabled false, so no blank entry
                // is added.
                _instance = DataPortal.Fetch<NfseStatusRegistroListValue>(new FilterCriteria());
            }
         
            return _instance;
        }

        public static NfseStatusRegistroListValue Get(string initialText)
        {
            // This list is not cached. Its leading blank entry shifts every status down by one
            // position, so only the cached list suits the index-based helpers.
            return DataPortal.Fetch<NfseStatusRegistroListValue>(new FilterCriteria(initialText));
        }

        [Serializable]
        private class FilterCriteria
        {
            /// <summary>
            /// Indicates if <see cref="InitialValue">InitialValue</see> is enabled.
            /// </summary>
            public bool InitialValueEnabled;

            /// <summary>
            /// Value to be displayed as initial entry to selection list.
            /// </summary>
            public string InitialValue = string.Empty;

            /// <summary>
            /// Create a new Data Portal criteria object.
            /// </summary>
            /// <param name="initialValue">Initial value</param>
            public FilterCriteria(string initialValue)
            {
                InitialValue = initialValue;
                InitialValueEnabled = true;
            }

            /// <summary>
            /// Create a new Data Portal criteria object.
            /// </summary>
            public FilterCriteria()
            {
            }
        }

        private void DataPortal_Fetch(FilterCriteria criteria)
        {
            RaiseListChangedEvents = false;
            IsReadOnly = false;

            // The blank-key entry carries the caller's text, for example a prompt, and goes first.
            if (criteria.InitialValueEnabled)
                this.Add(new Csla.NameValueListBase<string, string>.NameValuePair(string.Empty, criteria.InitialValue));

            // This order defines the enum mapping: G is at 0, LG at 1 and so on to R at 5.
            // Reordering or inserting entries changes what GetTipo and GetKey return.
            this.Add(new NameValuePair("G", "GERADO"));
            this.Add(new NameValuePair("LG", "LOTE GERADO"));
            this.Add(new NameValuePair("LE", "LOTE ENVIADO"));
            this.Add(new NameValuePair("A", "ACEITO"));
            this.Add(new NameValuePair("C", "CANCELADO"));
            this.Add(new NameValuePair("R", "REJEITADO"));

            IsReadOnly = true;
            RaiseListChangedEvents = true;
        }


        public static TalberiaCoreSF.Mensagem TryGet(out NfseStatusRegistroListValue businessObject)
        {
            Mensagem mensagem = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = Get();
            }
            catch (Exception ex)
            {
                // Any exception is recorded in the message and businessObject stays null, so
                // callers must check the message rather than catch.
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }

            return mensagem;
        }

        public static  TalberiaCoreSF.Mensagem TryGet(string initialValue, out NfseStatusRegistroListValue businessObject)
        {
            Mensagem mensagem = new Mensagem();
            businessObject = null;

            try
            {
                businessObject = Get(initialValue);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }

            return mensagem;
        }

        public static string GetName(string value)
        {
            // An empty value skips the search and throws, just as an unknown key does.
            if (value != string.Empty)
            {
                foreach (NameValuePair info in NfseStatusRegistroListValue.Get())
                    if (info.Key == value)
                        return info.Value;
            }
            
            throw new Exception("RpsStatusRegistro Tipo não suportado");
        }

        public static string GetName(NfseStatusRegistro tipo)
        {
            string key = GetKey(tipo);
            foreach (NameValuePair info in NfseStatusRegistroListValue.Get())
                if (info.Key == key)
                    return info.Value;

            throw new Exception("RpsStatusRegistro Tipo não suportado");
        }

        public static NfseStatusRegistro GetTipo(string key)
        {
            NfseStatusRegistroListValue nfseStatusRegistroListValue = NfseStatusRegistroListValue.Get();

            for (int i = 0; i < nfseStatusRegistroListValue.Count; i++)
            {
                // The loop returns the match's position cast to the enum, so GetTipo("A") finds
                // index 3 and returns (NfseStatusRegistro)3.
                if (nfseStatusRegistroListValue[i].Key == key)
                    return (NfseStatusRegistro)i;
            }

            throw new Exception("RpsStatusRegistro Tipo não encontrado");
        }

        public static string GetKey(NfseStatusRegistro tipo)
        {
            NfseStatusRegistroListValue nfseStatusRegistroListValue = NfseStatusRegistroListValue.Get();

            // An enum value outside 0–5 has no entry, so the indexer throws instead of producing
            // this class's own messages.
            return nfseStatusRegistroListValue[(int)tipo].Key;
        }
    }
}
