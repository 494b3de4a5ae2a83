/*
 * Builds a fixed, read-only name/value list of 27 two-letter codes in alphabetical order, each
 * using the same string as key and value, matching the Uf values the view is filtered on. Both
 * factory methods go through the private constructor, which fills the list in AddItems, optionally
 * placing a caller-given entry first.
 */
using System;
using Csla;
using CoreLibrary;

namespace FiscalLibrary.NotaFiscal.MunicipiosIBGE
{
	[Serializable]
	public class UfListValue : NameValueListBase<String, String>
	{
		#region Factory Methods

        /// <summary>
        /// The constructor is private so the list is created only through GetUfListValue.
        /// </summary>
        private UfListValue(String inicial)
        {
            AddItems(inicial);
        }

		public static UfListValue GetUfListValue()
		{
			// An empty inicial adds no leading entry, so the list holds just the 27 codes.
			return new UfListValue(string.Empty);
		}

        public static UfListValue GetUfListValue(String inicial)
        {
            // A non-empty inicial becomes the first item, with an empty key, giving 28 items.
            return new UfListValue(inicial);
        }

		#endregion //Factory Methods     

        private void AddItems(String inicial)
        {
            // Edits are allowed only while filling; read-only mode and events are set back at the
            // end so callers cannot change the list.
            this.RaiseListChangedEvents = false;
            this.IsReadOnly = false;

            // Only string.Empty skips the leading entry; a null inicial also adds one, with a null
            // value.
            if (inicial != String.Empty)
            {
                this.Add(new NameValuePair(String.Empty, inicial));
            }

            this.Add(new NameValuePair(
                "AC", 
                "AC"));

            this.Add(new NameValuePair(
                "AL", 
                "AL"));

            this.Add(new NameValuePair(
                "AM", 
                "AM"));

            this.Add(new NameValuePair(
                "AP", 
                "AP"));

            this.Add(new NameValuePair(
                "BA", 
                "BA"));

            this.Add(new NameValuePair(
                "CE", 
                "CE"));

            this.Add(new NameValuePair(
                "DF", 
                "DF"));

            this.Add(new NameValuePair(
                "ES", 
                "ES"));

            this.Add(new NameValuePair(
                "GO", 
                "GO"));

            this.Add(new NameValuePair(
                "MA", 
                "MA"));

            this.Add(new NameValuePair(
                "MG", 
                "MG"));

            this.Add(new NameValuePair(
                "MS", 
                "MS"));

            this.Add(new NameValuePair(
                "MT", 
                "MT"));

            this.Add(new NameValuePair(
                "PA", 
                "PA"));

            this.Add(new NameValuePair(
                "PB", 
                "PB"));

            this.Add(new NameValuePair(
                "PE", 
                "PE"));

            this.Add(new NameValuePair(
                "PI", 
                "PI"));

            this.Add(new NameValuePair(
                "PR", 
                "PR"));

            this.Add(new NameValuePair(
                "RJ", 
                "RJ"));

            this.Add(new NameValuePair(
                "RN", 
                "RN"));

            this.Add(new NameValuePair(
                "RO", 
                "RO"));

            this.Add(new NameValuePair(
                "RR", 
                "RR"));

            this.Add(new NameValuePair(
                "RS", 
                "RS"));

            this.Add(new NameValuePair(
                "SC", 
                "SC"));

            this.Add(new NameValuePair(
                "SE", 
                "SE"));

            this.Add(new NameValuePair(
                "SP", 
                "SP"));

            this.Add(new NameValuePair(
                "TO", 
                "TO"));

            this.IsReadOnly = true;
            this.RaiseListChangedEvents = true;
        }
	}
}
