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
	public class ParametrosGalroNixAmbienteListValue : NameValueListBase<int, string>
	{
		#region Constructors
		private ParametrosGalroNixAmbienteListValue()
		{
			AddItems();
		}
		#endregion

		#region Factory

		public static ParametrosGalroNixAmbienteListValue Get()
		{
            return new ParametrosGalroNixAmbienteListValue();
		}

		/// <summary>
		/// Retorna a chave para int baseado no enumerador passado como parametro
		/// </summary>
        public static int GetCodigo(NFSeX.Ambiente ambienteTipo)
		{
			// The enum value is used as a list position, not as a key, so the enum order must
			// match the add order in AddItems; position 1 returns key 2.
			return Get()[(int)ambienteTipo].Key;
		}

		/// <summary>
		/// Retorna o valor da lista baseado no enumerador passado como parametro
		/// </summary>
        public static string GetValor(NFSeX.Ambiente ambienteTipo)
		{
			return Get()[(int)ambienteTipo].Value;
		}

		/// <summary>
		/// Retorna o enumerador da lista baseado na chave passada como parametro
		/// </summary>
        public static NFSeX.Ambiente GetEnum(int chave)
		{
			ParametrosGalroNixAmbienteListValue ambienteListValue = Get();

			for (int i = 0; i < ambienteListValue.Count; i++)
			{
				if (ambienteListValue[i].Key == chave)
				{
                    // Returns the position, not the key: key 2 sits at position 1 and becomes enum
                    // value 1.
                    return (NFSeX.Ambiente)i;
				}
			}

			throw new Exception("Ambiente não permitido");
		}

		#endregion

		#region Auxiliary Methods

		private void AddItems()
		{
			// Read-only is lifted only while filling, with list-change events off, and both are
			// restored afterwards.
			RaiseListChangedEvents = false;
			IsReadOnly = false;

            // This add order fixes which position each enum value maps to.
            Add(new NameValuePair(1, "Produção"));
            Add(new NameValuePair(2, "Homologação"));

			IsReadOnly = true;
			RaiseListChangedEvents = true;
		}

		#endregion
	}
}
