/*
 * Holds one read-only row of Fiscal_ParametrosGalroNix_View. The row covers certificate name and
 * type, locality and server files, schema, template, log, print-XML and script directories, print
 * titles and images, the environment and a schema-validation flag. Instances are created only
 * through the internal Get, which ParametrosGalroNixViewListInfo calls once per row after
 * advancing the reader. The constructor copies every column of that current row into private
 * fields, and the public properties only return them. Nothing is written back.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using CoreLibrary;
using TalberiaCoreSF;
using TalberiaCsla;
using Csla;
using Csla.Data;

namespace FiscalLibrary.NotaFiscal.ParametrosGalroNix
{
	[Serializable()]
	public class ParametrosGalroNixViewChildInfo : ReadOnlyBase<ParametrosGalroNixViewChildInfo>
	{
		#region Business Properties

		private Guid _id = Guid.Empty;
		private Guid _unidadeOrganizacionalId = Guid.Empty;
		private string _nomeCertificado = string.Empty;
		private string _diretorioPadrao = string.Empty;
		private string _arquivoLocais = string.Empty;
		private string _arquivoServidoresHom = string.Empty;
		private string _arquivoServidoresProd = string.Empty;
		/// <summary>
		/// The certificate type is kept as the raw key string.
		/// ParametrosGalroNixTipoCertificadoListValue.GetEnum maps keys such as "FILE" or
		/// "SMARTCARD" by exact string equality and throws for any other text.
		/// </summary>
		private string _tipoCertificado = string.Empty;
		private string _diretorioEsquemas = string.Empty;
		private string _diretorioTemplates = string.Empty;
		private string _diretorioLog = string.Empty;
		private string _diretorioXmlImpressao = string.Empty;
		private string _diretorioScripts = string.Empty;
		private string _repositorio = string.Empty;
		private string _mappingFileName = string.Empty;
		private string _brasaoCidade = string.Empty;
		private string _logotipoEmitente = string.Empty;
		private string _tituloImpressao = string.Empty;
		private string _secretariaResponsavel = string.Empty;
		private string _subtituloRPS = string.Empty;
		private string _subtituloNfse = string.Empty;
		/// <summary>
		/// The environment is kept as the raw int key, not as an enum.
		/// ParametrosGalroNixAmbienteListValue.GetEnum maps it and accepts only 1 and 2; any other
		/// value throws.
		/// </summary>
		private int _ambiente;
		/// <summary>
		/// The validation flag is an int read straight from its column, not a bool.
		/// </summary>
		private int _validarEsquema;

		/// <summary>
		/// DataObjectField(true, false) marks Id as the primary key, but not as an identity column,
		/// for data-bound controls.
		/// </summary>
		[System.ComponentModel.DataObjectField(true, false)]
		public Guid Id
		{
			get { return _id; }
		}

		public Guid UnidadeOrganizacionalId
		{
			get { return _unidadeOrganizacionalId; }
		}

		public string NomeCertificado
		{
			get { return _nomeCertificado; }
		}

		public string DiretorioPadrao
		{
			get { return _diretorioPadrao; }
		}

		public string ArquivoLocais
		{
			get { return _arquivoLocais; }
		}

		public string ArquivoServidoresHom
		{
			get { return _arquivoServidoresHom; }
		}

		public string ArquivoServidoresProd
		{
			get { return _arquivoServidoresProd; }
		}

		public string TipoCertificado
		{
			get { return _tipoCertificado; }
		}

		public string DiretorioEsquemas
		{
			get { return _diretorioEsquemas; }
		}

		public string DiretorioTemplates
		{
			get { return _diretorioTemplates; }
		}

		public string DiretorioLog
		{
			get { return _diretorioLog; }
		}

		public string DiretorioXmlImpressao
		{
			get { return _diretorioXmlImpressao; }
		}

		public string DiretorioScripts
		{
			get { return _diretorioScripts; }
		}

		public int Ambiente
		{
			get { return _ambiente; }
		}

		public string Repositorio
		{
			get { return _repositorio; }
		}

		public int ValidarEsquema
		{
			get { return _validarEsquema; }
		}

		public string MappingFileName
		{
			get { return _mappingFileName; }
		}

		public string BrasaoCidade
		{
			get { return _brasaoCidade; }
		}

		public string LogotipoEmitente
		{
			get { return _logotipoEmitente; }
		}

		public string TituloImpressao
		{
			get { return _tituloImpressao; }
		}

		public string SecretariaResponsavel
		{
			get { return _secretariaResponsavel; }
		}

		public string SubtituloRPS
		{
			get { return _subtituloRPS; }
		}

		public string SubtituloNfse
		{
			get { return _subtituloNfse; }
		}

		#endregion

		#region Factory Methods

		/// <summary>
		/// Csla uses _id as the object's identity, so two rows with the same Id count as equal.
		/// </summary>
		protected override object GetIdValue()
		{
			return _id;
		}

		/// <summary>
		/// Get does not call Read on the reader. The caller must already have positioned it on a
		/// row, or the column reads fail.
		/// </summary>
		internal static ParametrosGalroNixViewChildInfo Get(SafeDataReader dr)
		{
			return new ParametrosGalroNixViewChildInfo(dr);
		}

		private ParametrosGalroNixViewChildInfo(SafeDataReader dr)
		{
			Fetch(dr);
		}

		#endregion

		#region Data Access

		private void Fetch(SafeDataReader dr)
		{
			FetchObject(dr);
			FetchChildren(dr);
		}

		/// <summary>
		/// Columns are read by name, so their order in the view does not matter. Csla's
		/// SafeDataReader turns database nulls into empty strings and default values, so the string
		/// properties are empty rather than null.
		/// </summary>
		private void FetchObject(SafeDataReader dr)
		{
			try
			{
				_id = dr.GetGuid("Id");
				_unidadeOrganizacionalId = dr.GetGuid("UnidadeOrganizacionalId");
				_nomeCertificado = dr.GetString("NomeCertificado");
				_arquivoLocais = dr.GetString("ArquivoLocais");
				_arquivoServidoresHom = dr.GetString("ArquivoServidoresHom");
				_arquivoServidoresProd = dr.GetString("ArquivoServidoresProd");
				_tipoCertificado = dr.GetString("TipoCertificado");
				_diretorioEsquemas = dr.GetString("DiretorioEsquemas");
				_diretorioTemplates = dr.GetString("DiretorioTemplates");
				_diretorioLog = dr.GetString("DiretorioLog");
				_diretorioXmlImpressao = dr.GetString("DiretorioXmlImpressao");
				_ambiente = dr.GetInt32("Ambiente");
				_repositorio = dr.GetString("Repositorio");
				_validarEsquema = dr.GetInt32("ValidarEsquema");
				_mappingFileName = dr.GetString("MappingFileName");
				_diretorioScripts = dr.GetString("DiretorioScripts");
				_brasaoCidade = dr.GetString("BrasaoCidade");
				_logotipoEmitente = dr.GetString("LogotipoEmitente");
				_tituloImpressao = dr.GetString("TituloImpressao");
				_secretariaResponsavel = dr.GetString("SecretariaResponsavel");
				_subtituloRPS = dr.GetString("SubtituloRPS");
				_subtituloNfse = dr.GetString("SubtituloNfse");
				_diretorioPadrao = dr.GetString("DiretorioPadrao");
			}
			catch (Exception ex)
			{
				// Any failure, such as a missing column or a type mismatch, is rethrown as
				// DataReaderException with the original as inner exception. Because the list calls
				// this while loading, the whole list load aborts.
				throw new DataReaderException(ex);
			}
		}

		private void FetchChildren(SafeDataReader dr)
		{
		}

		#endregion
	}
}
