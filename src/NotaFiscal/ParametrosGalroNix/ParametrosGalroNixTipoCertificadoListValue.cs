using System;
using TalberiaCoreSF;
using Csla;

namespace FiscalLibrary.NotaFiscal.ParametrosGalroNix
{
	/// <summary>
	/// Lista Enum como ReadOnly
	/// SafeDataReader.GetEnum não pode ser utilizado, pois seus valores não são sequencia numérica em alguns casos
	/// Utilizar este objeto no cast de DataReaderList
	/// </summary>
	[Serializable()]
	public class ParametrosGalroNixTipoCertificadoListValue : NameValueListBase<string, string>
	{
		#region Constructors
		private ParametrosGalroNixTipoCertificadoListValue()
		{
			AddItems();
		}
		#endregion

		#region Factory

		/// <summary>
		/// Builds a new list on every call, so each lookup fills it again.
		/// </summary>
		public static ParametrosGalroNixTipoCertificadoListValue Get()
		{
			return new ParametrosGalroNixTipoCertificadoListValue();
		}

		/// <summary>
		/// Retorna a chave baseado no enumerador passado como parametro
		/// </summary>
		public static string GetCodigo(NFSeX.TipoCertificado tipo)
		{
			// The enum value is used as a list position, so the enum order must match the add
			// order in AddItems; a value of 4 returns "MEMORY".
			return Get()[(int)tipo].Key;
		}

		/// <summary>
		/// Retorna o valor da lista baseado no enumerador passado como parametro
		/// </summary>
		public static string GetValor(NFSeX.TipoCertificado tipo)
		{
			return Get()[(int)tipo].Value;
		}

		/// <summary>
		/// Retorna o enumerador da lista baseado na chave passada como parametro
		/// </summary>
		public static NFSeX.TipoCertificado GetEnum(string chave)
		{
			ParametrosGalroNixTipoCertificadoListValue tipoCertificadoListValue = Get();

			for (int i = 0; i < tipoCertificadoListValue.Count; i++)
			{
				// String == is ordinal and case-sensitive: "file" matches nothing and reaches the
				// exception.
				if (tipoCertificadoListValue[i].Key == chave)
				{
                    // Returns the position as the enum value, not the key.
                    return (NFSeX.TipoCertificado)i;
				}
			}

			throw new Exception("Tipo Certificado não permitido");
		}

		#endregion

		#region Auxiliary Methods

		private void AddItems()
		{
			// Read-only is lifted only while filling, with events off, then restored.
			RaiseListChangedEvents = false;
			IsReadOnly = false;

			Add(new NameValuePair("FILE", "File"));
			Add(new NameValuePair("SMARTCARD", "Smart Card"));
			Add(new NameValuePair("ACTIVEDIRECTORY", "Active Directory"));
			Add(new NameValuePair("LOCALMACHINE", "Local Machine"));
			Add(new NameValuePair("MEMORY", "Memory"));

			IsReadOnly = true;
			RaiseListChangedEvents = true;
		}

		#endregion
	}
}
