/*
 * Queries Fiscal_ParametrosGalroNix_View with caller-supplied WHERE and ORDER BY text, optionally
 * paged, and returns the rows as a read-only list of ParametrosGalroNixViewChildInfo. Every Get
 * overload ends in the four-argument one. That overload passes a FilterCriteria through the Csla
 * DataPortal to DataPortal_Fetch, where ExecuteFetch builds the SQL text, adds one child per row
 * and works out TotalRowCount. GetCount and GetId run single-value queries on the same view
 * through private command objects. The TryGet methods wrap these calls and turn exceptions into a
 * Mensagem via ExceptionHandlerBlock.
 */
using System;
using System.Data;
using CoreLibrary;
using TalberiaCoreSF;
using TalberiaCsla;
using Csla;
using Csla.Core;
using Csla.Data;

namespace FiscalLibrary.NotaFiscal.ParametrosGalroNix
{
	/// <summary>
	/// Lista de ParametrosGalroNix de ReadOnly
	/// 
	/// Objeto que atuará como origem de dados  
	/// (Retorna Filhos ReadOnly)
	/// 
	/// Os campos filtráveis desta consulta são:
	/// Id, UnidadeOrganizacionalId, NomeCertificado, ArquivoLocais, ArquivoServidoresHom, ArquivoServidoresProd, DiretorioEsquemas, DiretorioTemplates, TipoCertificado, ValidarEsquema, DiretorioLog, DiretorioXmlImpressao, DiretorioPadrao, Ambiente, Repositorio, MappingFileName, DiretorioScripts, BrasaoCidade, LogotipoEmitente, TituloImpressao, SecretariaResponsavel, SubtituloRPS, SubtituloNfse
	/// </summary>
	[Serializable()]
	public class ParametrosGalroNixViewListInfo : ReadOnlyListBase<ParametrosGalroNixViewListInfo, ParametrosGalroNixViewChildInfo>, IReportTotalRowCount
	{
		#region Business Properties

		/// <summary>
		/// After an unpaged fetch this equals Count. For a page it holds either the full count from
		/// GetCount or a value derived from the page, as worked out at the end of ExecuteFetch.
		/// </summary>
		private int _totalRowCount = 0;
		public int TotalRowCount
		{
			get { return _totalRowCount; }
		}

		#endregion

		#region Constructors

		private ParametrosGalroNixViewListInfo()
		{ }

		#endregion

		#region Factory Methods

		public static ParametrosGalroNixViewListInfo Get(string filter)
		{
			return Get(filter, string.Empty);
		}

		public static ParametrosGalroNixViewListInfo Get(string filter, string sortOrder)
		{
			// A RowEnd of 0 selects the unpaged query in ExecuteFetch.
			return Get(filter, sortOrder, 0, 0);
		}

		public static ParametrosGalroNixViewListInfo Get(string filter, string sortOrder, int rowStart, int rowEnd)
		{
			// Every fetch requests the total row count. The sort text passes through
			// FilterParser.Parse before it becomes the ORDER BY clause.
			return DataPortal.Fetch<ParametrosGalroNixViewListInfo>(new FilterCriteria(filter, FilterParser.Parse(sortOrder), rowStart, rowEnd, true));
		}

		public static ParametrosGalroNixViewListInfo GetById(Guid id)
		{
			// The Id is quoted inside the filter text. The result is a list, which is empty when
			// no row matches.
			return Get(FilterParser.Format("Id = '{0}'", id.ToString()));
		}

		public static Guid GetId(string filter)
		{
			// Returns Guid.Empty when no row matches. When several rows match, ExecuteScalar
			// returns the Id of the first row the query yields.
			return DataPortal.Execute<GetIdCommand>(new GetIdCommand(filter)).Id;
		}

		public static int GetCount(string filter)
		{
			return DataPortal.Execute<GetCountCommand>(new GetCountCommand(filter)).Count;
		}

		public SortedBindingList<ParametrosGalroNixViewChildInfo> GetSortedList()
		{
			// The result is a sorted view over this list. Sorting it does not reorder the list
			// itself.
			return new SortedBindingList<ParametrosGalroNixViewChildInfo>(this);
		}

		#endregion

		#region Data Access

		[Serializable()]
		private class FilterCriteria
		{
			public string Filter = string.Empty;
			public string SortOrder = string.Empty;
			public int RowStart = 0;
			public int RowEnd = 0;
			/// <summary>
			/// This flag is consulted only when a paged request comes back as a full page.
			/// </summary>
			public bool RetrieveTotalRowCount = false;

			public FilterCriteria(string filter, string sortOrder, int rowStart, int rowEnd, bool retrieveTotalRowCount)
			{
				Filter = filter;
				SortOrder = sortOrder;
				RowStart = rowStart;
				RowEnd = rowEnd;
				RetrieveTotalRowCount = retrieveTotalRowCount;
			}
		}

		[Serializable()]
		private class GetCountCommand : CommandBase
		{
			private int _count = 0;
			public int Count
			{
				get { return _count; }
			}

			private string _filter = string.Empty;

			public GetCountCommand(string filter)
			{
				_filter = filter;
			}

			protected override void DataPortal_Execute()
			{
				using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
				{
					try	{ cn.Open();	}
					catch (Exception ex) { throw new DatabaseConnectionException(cn.SqlConnection, ex);	}

					using (OtmSqlCommand cm = cn.CreateCommand())
					{
						// count(*) always yields one row, so result is not null here, and the cast
						// relies on count returning an int.
						string commandText = "SELECT count(*) FROM dbo.Fiscal_ParametrosGalroNix_View WITH (NOLOCK)";
						// An empty filter counts every row. A non-empty filter is appended
						// verbatim after WHERE, as in the other queries.
						if (_filter != string.Empty) { commandText += " WHERE " + _filter; }
						cm.CommandType = CommandType.Text;
						cm.CommandText = commandText;
						object result = cm.ExecuteScalar();
						if (result != null)
						{
							_count = (int)result;
						}
					}
				}
			}
		}

		[Serializable()]
		private class GetIdCommand : CommandBase
		{
			public Guid Id
			{
				get { return _id; }
			}
			private Guid _id = Guid.Empty;

			private string _filter;

			public GetIdCommand(string filter)
			{
				_filter = filter;
			}

			protected override void DataPortal_Execute()
			{
				using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections)) 
				{
					try { cn.Open(); }
					catch (Exception ex) { throw new DatabaseConnectionException(cn.SqlConnection, ex); }

					using (OtmSqlCommand cm = cn.CreateCommand())
					{
						// ExecuteScalar reads only the first column of the first row.
						string commandText = "SELECT Id FROM dbo.Fiscal_ParametrosGalroNix_View WITH (NOLOCK)";
						if (_filter != string.Empty) { commandText += " WHERE " + _filter; }
						cm.CommandType = CommandType.Text;
						cm.CommandText = commandText;
						object result = cm.ExecuteScalar();
						if (result != null)
						{
							_id = (Guid)result;
						}
					}
				}
			}
		}

		private void DataPortal_Fetch(FilterCriteria criteria)
		{
			// Rows can be added only while IsReadOnly is false, and list-changed events stay off
			// during the load. Both settings are restored after the connection closes.
			this.RaiseListChangedEvents = false;

			IsReadOnly = false;
			using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
			{
				try { cn.Open(); }
				catch (Exception ex) { throw new DatabaseConnectionException(cn.SqlConnection, ex); }

				ExecuteFetch(cn, criteria);
			}
			IsReadOnly = true;

			this.RaiseListChangedEvents = true;
		}

		private void ExecuteFetch(OtmSqlConnection cn, FilterCriteria criteria)
		{
			string whereFilter = string.Empty;
			if (criteria.Filter != string.Empty)
				whereFilter = " WHERE " + criteria.Filter;

			string orderFilter = string.Empty;
			if (criteria.SortOrder != string.Empty)
				orderFilter = " ORDER BY " + criteria.SortOrder;

			string commandText = string.Empty;
			// ExecuteFetch chooses one of three query forms. A RowEnd of 0 or less returns all
			// matching rows. A RowStart of 1 uses TOP RowEnd, so rows 1–20 becomes TOP 20. Any
			// other RowStart numbers the filtered rows with ROW_NUMBER in sort order and keeps
			// those from RowStart to RowEnd.
			if (criteria.RowEnd > 0)
			{
				if (criteria.RowStart == 1)
				{
					commandText = string.Format("SELECT TOP {0} * FROM dbo.Fiscal_ParametrosGalroNix_View WITH (NOLOCK) {1}{2}",
						 criteria.RowEnd, whereFilter, orderFilter);
				}
				else
				{
					// For example, RowStart 21 and RowEnd 40 keeps rows 21 to 40, at most 20 rows,
					// and TOP 40 cuts none of them. ROW_NUMBER requires an ORDER BY, so when no
					// sort order is given the query uses ORDER BY (SELECT NULL), which leaves the
					// order across pages undefined. orderFilter already begins with " ORDER BY",
					// so it fits directly inside OVER(...).
					commandText = string.Format(
						"SELECT TOP {3} * FROM (SELECT ROW_NUMBER() OVER ({0}) AS Row, * FROM dbo.Fiscal_ParametrosGalroNix_View WITH (NOLOCK) {1}) as Result WHERE Row >= {2} AND Row <= {3} ORDER BY Row",
						(orderFilter != string.Empty ? orderFilter : " ORDER BY (SELECT NULL)"), whereFilter, criteria.RowStart, criteria.RowEnd);
				}
			}
			else
			{
				commandText = string.Format("SELECT * FROM dbo.Fiscal_ParametrosGalroNix_View WITH (NOLOCK) {0}{1}",
					 whereFilter, orderFilter);
			}

			using (OtmSqlCommand cm = cn.CreateCommand())
			{
				cm.CommandType = CommandType.Text;
				cm.CommandText = commandText;
				using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
				{
					while (dr.Read())
					{
						this.Add(ParametrosGalroNixViewChildInfo.Get(dr));
					}
				}
			}

			// TotalRowCount starts as the number of rows loaded, and it stays so when unpaged or
			// when RowStart is 0. A full page triggers a second count query with the same filter.
			// A short page is treated as the last one: with RowStart 21, RowEnd 40 and 7 rows
			// loaded, the total is 7 + 20 = 27.
			_totalRowCount = this.Count;
			if (criteria.RowStart > 0 && criteria.RowEnd > 0)
			{
				if ((criteria.RowEnd - criteria.RowStart + 1) == this.Count)
				{
					if (criteria.RetrieveTotalRowCount) { _totalRowCount = GetCount(criteria.Filter); }
				}
				else
				{
					_totalRowCount = this.Count + (criteria.RowStart - 1);
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// FindBy scans the list in order and returns the first child with that Id. It throws
		/// ArgumentException when none matches.
		/// </summary>
		public ParametrosGalroNixViewChildInfo FindBy(Guid id)
		{
			foreach (ParametrosGalroNixViewChildInfo parametrosGalroNix in this)
			{
				if (parametrosGalroNix.Id.Equals(id))
				{
					return parametrosGalroNix;
				}
			}
			throw new System.ArgumentException("Elemento não encontrado na lista");
		}

		#endregion
		#region TryGet`s

		public static bool TryGet(string filter, out ParametrosGalroNixViewListInfo businessObject, out Mensagem mensagem)
		{
			// On success the method returns true and mensagem stays null. On failure it returns
			// false, leaves businessObject null and fills mensagem through CatchGetBlock. The
			// overloads below follow the same pattern.
			mensagem = null;
			businessObject = null;

			try
			{
				businessObject = ParametrosGalroNixViewListInfo.Get(filter);
				return true;
			}
			catch (Exception e)
			{
				ExceptionHandlerBlock.CatchGetBlock(e, ref mensagem);
				return false;
			}
		}
		public static bool TryGet(string filter, string sortOrder, out ParametrosGalroNixViewListInfo businessObject, out Mensagem mensagem)
		{
			mensagem = null;
			businessObject = null;

			try
			{
				businessObject = ParametrosGalroNixViewListInfo.Get(filter, sortOrder);
				return true;
			}
			catch (Exception e)
			{
				ExceptionHandlerBlock.CatchGetBlock(e, ref mensagem);
				return false;
			}
		}
		public static bool TryGet(string filter, string sortOrder, int rowStart, int rowEnd, out ParametrosGalroNixViewListInfo businessObject, out Mensagem mensagem)
		{
			mensagem = null;
			businessObject = null;

			try
			{
				businessObject = ParametrosGalroNixViewListInfo.Get(filter, sortOrder, rowStart, rowEnd);
				return true;
			}
			catch (Exception e)
			{
				ExceptionHandlerBlock.CatchGetBlock(e, ref mensagem);
				return false;
			}
		}

		public static bool TryGetById(Guid id, out ParametrosGalroNixViewListInfo businessObject, out Mensagem mensagem)
		{
			mensagem = null;
			businessObject = null;

			try 
			{
				businessObject = ParametrosGalroNixViewListInfo.GetById(id);
				return true;
			}
			catch (Exception e)
			{
				ExceptionHandlerBlock.CatchGetBlock(e, ref mensagem);
				return false;
			}
		}

		public static bool TryGetCount(string filter, out int count, out Mensagem mensagem)
		{
			mensagem = null;
			// The count is 0 whenever the call fails.
			count = 0;

			try
			{
				count = ParametrosGalroNixViewListInfo.GetCount(filter);
				return true;

			}
			catch (Exception e)
			{
				ExceptionHandlerBlock.CatchGetBlock(e, ref mensagem);
				return false;
			}
		}
		/// <summary>
		/// Unlike the other TryGet methods, this one returns the Mensagem itself, a new empty one
		/// on success. When no row matches it reports nothing and returns an empty list.
		/// </summary>
		public static Mensagem TryGetByUnidadeOrganizacionalId(Guid unidadeOrganizacionalId, out ParametrosGalroNixViewListInfo businessObject)
		{
			Mensagem mensagem = new Mensagem();
			businessObject = null;

			try
			{
				// The Guid is placed quoted into the filter text through its default string
				// format.
				businessObject = ParametrosGalroNixViewListInfo.Get(String.Format("UnidadeOrganizacionalId='{0}'",unidadeOrganizacionalId));
			}
			catch (Exception e)
			{
				ExceptionHandlerBlock.CatchGetBlock(e, ref mensagem);
			}
			return mensagem;
		}

		#endregion
	}
}
