/*
 * Loads rows of the Fiscal_NFSE_View view into a read-only CSLA list, either whole or as a
 * numbered page, and keeps per-list totals and a total row count for grids. The public Get
 * overloads build a FilterCriteria and go through DataPortal.Fetch to DataPortal_Fetch, which
 * opens the connection, runs ExecuteFetch and then ProcessarTotalizadores. When paging without
 * VerTodosLancamentos, ExecuteFetch first narrows the filter to the user's permitted units, and
 * every row read is also checked against the user's roles. The Try* and ObterPor/GetBy* methods
 * wrap these calls, turning exceptions into a Mensagem and building filter strings from typed
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Csla;
using Csla.Data;
using TalberiaCoreSF;
using UtilLibrary;
using CoreLibrary;


namespace FiscalLibrary.NotaFiscal
{
	/// <summary>
	/// Implements IReportTotalRowCount through TotalRowCount, so a paged grid can show the full
	/// match count while holding only one page.
	/// </summary>
	[Serializable()]
	public class NfseViewListInfo : ReadOnlyListBase<NfseViewListInfo, NfseViewChildInfo>, Csla.Core.IReportTotalRowCount
	{
		public NfseTotalizadoresChildInfo Totalizadores
		{
			get { return _totalizadores; }
		}
		/// <summary>
		/// Filled by ProcessarTotalizadores after each fetch; NotasFiscaisReteramPCC later
		/// overwrites it with totals for a subset only.
		/// </summary>
		NfseTotalizadoresChildInfo _totalizadores = new NfseTotalizadoresChildInfo();
		NfseViewListInfo()
		{
			// require use of factory methods
		}

		public static NfseViewListInfo Get(bool verTodosLancamentos)
		{
			return Get(string.Empty, string.Empty, verTodosLancamentos);
		}

		public static NfseViewListInfo Get(string filter, bool verTodosLancamentos)
		{
			return Get(filter, string.Empty, verTodosLancamentos);
		}

		/// <summary>
		/// RowStart and RowEnd of 0 select the whole filtered view, and with no page the total
		/// count query is never run.
		/// </summary>
		public static NfseViewListInfo Get(string filter, string sortOrder, bool verTodosLancamentos)
		{
			return DataPortal.Fetch<NfseViewListInfo>(new FilterCriteria(filter, sortOrder, 0, 0, false, verTodosLancamentos));
		}

		public static NfseViewListInfo Get(string filter, string sortOrder, int rowStart, int rowEnd, bool verTodosLancamentos)
		{
			// Rows are numbered from 1 and both ends are inclusive: rowStart 21, rowEnd 40 returns
			// the 21st to 40th row of the sorted, filtered view.
			return DataPortal.Fetch<NfseViewListInfo>(new FilterCriteria(filter, sortOrder, rowStart, rowEnd, true, verTodosLancamentos));
		}

		public SortedBindingList<NfseViewChildInfo> GetSortedList()
		{
			return new SortedBindingList<NfseViewChildInfo>(this);
		}

		public static int GetCount()
		{
			return GetCount(string.Empty);
		}

		public static int GetCount(string filter)
		{
			// Counts every row matching the raw filter in a separate server call; no unit or role
			// narrowing is added here.
			return DataPortal.Execute<GetCountCommand>(new GetCountCommand(filter)).Count;
		}

		public static Guid GetId(string filter)
		{
			// Returns Guid.Empty when nothing matches; with several matches only the first row's
			// Id comes back.
			return DataPortal.Execute<GetIdCommand>(new GetIdCommand(filter)).Id;
		}

		#region Data Access

		/// <summary>
		/// Filter is rewritten in place by ExecuteFetch when unit narrowing applies, so the later
		/// count call sees the narrowed filter.
		/// </summary>
		[Serializable()]
		private class FilterCriteria
		{
			public string Filter = string.Empty;
			public string SortOrder = string.Empty;
			public int RowStart;
			public int RowEnd;
			public bool RetrieveTotalRowCount;
			public bool VerTodosLancamentos;

			public FilterCriteria(string filter, String sortOrder, int rowStart, int rowEnd, bool retrieveTotalRowCount, bool verTodosLancamentos)
			{
				Filter = filter;
				SortOrder = sortOrder;
				RowStart = rowStart;
				RowEnd = rowEnd;
				RetrieveTotalRowCount = retrieveTotalRowCount;
				VerTodosLancamentos = verTodosLancamentos;
			}
		}

		private void DataPortal_Fetch(FilterCriteria criteria)
		{
			// Change events and the read-only flag are turned off so Add works during loading
			// without notifying bound controls per row; both are restored afterwards.
			RaiseListChangedEvents = false;
			IsReadOnly = false;
			using (var cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
			{
				try
				{
					cn.Open();
				}
				catch (Exception ex)
				{
					// Any failure to open is wrapped with the connection, so callers see a
					// connection error rather than the raw exception.
					throw new DatabaseConnectionException(cn.SqlConnection, ex);
				}
				ExecuteFetch(cn, criteria);
			}
			IsReadOnly = true;
			RaiseListChangedEvents = true;
            // Runs after events are back on, over exactly the rows that passed the role check.
            ProcessarTotalizadores();
		}

		private void ExecuteFetch(OtmSqlConnection cn, FilterCriteria criteria)
		{
			// Narrowing the filter in SQL matters only for paging: without it TOP and ROW_NUMBER
			// would count rows the user cannot see, leaving short pages and a wrong total.
			if (criteria.RowEnd > 0 && !criteria.VerTodosLancamentos)
			{
				criteria.Filter = FiltrarUnidadesDoUsuario(cn, criteria.Filter);
			}

			string filtro = string.Empty;

			if (criteria.Filter != string.Empty)
			{
				filtro = " WHERE " + criteria.Filter;
			}

			string sortOrder = string.Empty;
			if (criteria.SortOrder != string.Empty)
			{
				sortOrder = " ORDER BY " + criteria.SortOrder;
			}

			string comandoSql = string.Empty;
			if (criteria.RowEnd > 0)
			{
                // A page starting at row 1 needs no row numbering, so TOP RowEnd with the caller's
                // order is enough.
                if (criteria.RowStart == 1)
                {
                    comandoSql = string.Format(@"SELECT TOP {0} * FROM Fiscal_NFSE_View WITH (NOLOCK) {1}{2}", criteria.RowEnd, filtro, sortOrder);
                }
                else
                {
				    // ROW_NUMBER needs an ORDER BY inside OVER, so ORDER BY (SELECT NULL) fills in
				    // when no sort is given. The outer TOP {3} uses RowEnd as an upper bound. A
				    // RowStart of 0 with RowEnd > 0 also lands here and behaves like a start of 1.
				    comandoSql = string.Format(@"SELECT TOP {3} * FROM (SELECT ROW_NUMBER() OVER ({0}) AS Row, * FROM Fiscal_NFSE_View{1}) as Result WHERE Row >= {2} AND Row <= {3} ORDER BY Row",
						                              (sortOrder != string.Empty ? sortOrder : " ORDER BY (SELECT NULL)"), filtro, criteria.RowStart, criteria.RowEnd);
                }
            }
			else
            {
                // No paging: the entire filtered, sorted view is read.
                comandoSql = string.Format(@"SELECT * FROM Fiscal_NFSE_View{0}{1}", filtro, sortOrder);
            }

			using (var cmd = cn.CreateCommand())
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = comandoSql;
				using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
				{
					while (dr.Read())
					{
                        NfseViewChildInfo item = NfseViewChildInfo.Get(dr);
                        // Rows are kept only when the user holds the role for the row's unit,
                        // unless VerTodosLancamentos lets every row through.
                        if (ApplicationContext.User.IsInRole(string.Format("Financeiro_UnidadeOrganizacionalGet_{0}", item.UnidadeOrganizacionalId.ToString())) || criteria.VerTodosLancamentos)
                        {
                            Add(NfseViewChildInfo.Get(dr));
                        }
					}
				}
			}

			// Without paging the total is just the number of rows loaded.
			_totalRowCount = this.Count;
			if (criteria.RowStart > 0 && criteria.RowEnd > 0)
			{
				// A full page means more rows may follow, so the total is asked of the database,
				// but only when RetrieveTotalRowCount is set; otherwise it stays equal to the page
				// size.
				if ((criteria.RowEnd - criteria.RowStart + 1) == this.Count)
				{
					if (criteria.RetrieveTotalRowCount)
						_totalRowCount = NfseViewListInfo.GetCount(criteria.Filter);
				}
				else
				{
					// A short page means this is the last one, so the total follows by arithmetic:
					// RowStart 21, RowEnd 40 and 7 rows loaded give 7 + 21 - 1 = 27.
					_totalRowCount = this.Count + criteria.RowStart - 1;
				}
			}
		}

		/// <summary>
		/// Acrescenta ao filtro as unidades que o usuário pode ver, para que a página e o total não contem as outras.
		/// </summary>
		private static string FiltrarUnidadesDoUsuario(OtmSqlConnection cn, string filter)
		{
			List<string> unidades = new List<string>();
			using (var cmd = cn.CreateCommand())
			{
				cmd.CommandType = CommandType.Text;
				// Reads the distinct units among rows matching the caller's filter, so only units
				// that actually occur are checked against the roles.
				cmd.CommandText = "SELECT DISTINCT UnidadeOrganizacionalId FROM Fiscal_NFSE_View" + (filter != string.Empty ? " WHERE " + filter : string.Empty);
				using (SafeDataReader dr = new SafeDataReader(cmd.ExecuteReader()))
				{
					while (dr.Read())
					{
						Guid unidade = dr.GetGuid("UnidadeOrganizacionalId");
						// The GUID is wrapped in quotes so it can be used as an SQL string literal
						// in the IN list.
						if (ApplicationContext.User.IsInRole(string.Format("Financeiro_UnidadeOrganizacionalGet_{0}", unidade.ToString())))
							unidades.Add(string.Format("'{0}'", unidade));
					}
				}
			}

			// When the user may see no unit, "1 = 0" makes the query return nothing instead of
			// producing an empty IN ().
			string filtroUnidades = unidades.Count > 0 ? string.Format("UnidadeOrganizacionalId IN ({0})", string.Join(", ", unidades.ToArray())) : "1 = 0";
			// The original filter is parenthesised so any OR inside it cannot escape the unit
			// restriction: "RpsSerie='A'" with units X and Y becomes "(RpsSerie='A') AND
			// UnidadeOrganizacionalId IN ('X', 'Y')".
			return filter != string.Empty ? string.Format("({0}) AND {1}", filter, filtroUnidades) : filtroUnidades;
		}

		#region Command 

		#region GetCountCommand

		[Serializable()]
		private class GetCountCommand : CommandBase
		{
			int _count;
			public int Count
			{
				get { return _count; }
			}

			string _filter = string.Empty;

			public GetCountCommand(string filter)
			{
				_filter = filter;
			}

			protected override void DataPortal_Execute()
			{
				using (var cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
				{
					try
					{
						cn.Open();
					}
					catch (Exception ex)
					{
						throw new DatabaseConnectionException(cn.SqlConnection, ex);
					}

                    using (var cmd = cn.CreateCommand())
                    {
						string commandText = "SELECT count(*) FROM Fiscal_NFSE_View";

						if (_filter != string.Empty)
							commandText += " WHERE " + _filter;

                        
						cmd.CommandType = CommandType.Text;
						cmd.CommandText = commandText;

						// count(*) comes back as an int. If the scalar is null, _count keeps its
						// default of 0.
						object result = cmd.ExecuteScalar();
						if (result != null)
							_count = (int)result;
					}
				}
			}
		}

		#endregion

		#region GetIdCommand

		[Serializable()]
		private class GetIdCommand : CommandBase
		{
			Guid _id = Guid.Empty;
			public Guid Id
			{
				get { return _id; }
			}

			string _filter = string.Empty;

			public GetIdCommand(string filter)
			{
				_filter = filter;
			}

			protected override void DataPortal_Execute()
			{
				using (var cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
				{
					try
					{
						cn.Open();
					}
					catch (Exception ex)
					{
						throw new DatabaseConnectionException(cn.SqlConnection, ex);
					}

					using (var cmd = cn.CreateCommand())
					{
						string commandText = "SELECT Id FROM Fiscal_NFSE_View";

						if (_filter != string.Empty)
							commandText += " WHERE " + _filter;

						cmd.CommandType = CommandType.Text;
						cmd.CommandText = commandText;

						// ExecuteScalar reads the first column of the first row, and null when no
						// row exists, which leaves _id as Guid.Empty.
						object result = cmd.ExecuteScalar();
						if (result != null)
							_id = (Guid)result;
					}
				}
			}
		}

		#endregion

		#endregion

		#endregion

        #region Totalizadores do grid
        /// <summary>
        /// Set only by ExecuteFetch and exposed through IReportTotalRowCount.
        /// </summary>
        int _totalRowCount;
        public int TotalRowCount
        {
            get { return _totalRowCount; }
        }
        #endregion

        #region TryCatch

        /// <summary>
        /// Each Try method returns a Mensagem instead of throwing. On failure the out object stays
        /// null and CatchGetBlock records the error in the message.
        /// </summary>
        public static Mensagem TryGet(out NfseViewListInfo businessObject, bool verTodosLancamentos)
        {
            Mensagem mensagem = new Mensagem();
            businessObject = null;
            try
            {
                businessObject = Get(verTodosLancamentos);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }
        public static Mensagem TryGet(string filter, out NfseViewListInfo businessObject, bool verTodosLancamentos)
        {
            Mensagem mensagem = new Mensagem();
            businessObject = null;
            try
            {
                businessObject = Get(filter, verTodosLancamentos);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }

        public static Mensagem TryGetById(Guid id, out NfseViewListInfo businessObject, bool verTodosLancamentos)
        {
            Mensagem mensagem = new Mensagem();
            businessObject = null;
            try
            {
                // A Guid formats without quotes, so embedding it in the literal needs no escaping.
                businessObject = Get(string.Format("Id ='{0}'", id), verTodosLancamentos);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }

        public static Mensagem TryGet(string filter, string sortOrder, out NfseViewListInfo businessObject, bool verTodosLancamentos)
        {
            Mensagem mensagem = new Mensagem();
            businessObject = null;
            try
            {
                businessObject = Get(filter, sortOrder, verTodosLancamentos);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }

        public static Mensagem TryGet(string filter, string sortOrder, int rowStart, int rowEnd, out NfseViewListInfo businessObject, bool verTodosLancamentos)
        {
            Mensagem mensagem = new Mensagem();
            businessObject = null;
            try
            {
                businessObject = Get(filter, sortOrder, rowStart, rowEnd, verTodosLancamentos);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }

        /// <summary>
        /// On failure count stays 0 and the error is only in the returned message.
        /// </summary>
        public static Mensagem TryGetCount(out int count)
        {
            Mensagem mensagem = new Mensagem();
            count = 0;
            try
            {
                count = GetCount();
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }

        public static Mensagem TryGetCount(string filter, out int count)
        {
            Mensagem mensagem = new Mensagem();
            count = 0;
            try
            {
                count = GetCount(filter);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }

        public static Mensagem TryGetId(string filter, out Guid id)
        {
            Mensagem mensagem = new Mensagem();
            id = Guid.Empty;
            try
            {
                id = GetId(filter);
            }
            catch (Exception ex)
            {
                ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            }
            return mensagem;
        }
        #endregion

        /// <summary>
        /// Sums over the loaded rows; PCC is the sum of CSLL, PIS and COFINS per note.
        /// </summary>
        private void ProcessarTotalizadores()
        {
            _totalizadores.NumeroRegistros = this.Count;

            foreach (NfseViewChildInfo item in this)
            {
                _totalizadores.ValorLiquidoTotal += item.ValorLiquidoNfse;
                _totalizadores.ValorTotal += item.ValorServicos;
                _totalizadores.ValorTotalPCC += item.ValorCsll + item.ValorPis + item.ValorCofins;
            }

            // Discount total is gross minus net: services 1000 and net 850 give 150.
            _totalizadores.ValorTotalDescontos = _totalizadores.ValorTotal - _totalizadores.ValorLiquidoTotal;
        }

        #region Get 

        /// <summary>
        /// Doubles single quotes so the value stays inside an SQL string literal: A'B becomes A''B.
        /// Null passes through, and string.Format renders it as empty.
        /// </summary>
        private static string EscaparAspas(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        public static Mensagem ObterPorRpsLoteId(Guid rpsLoteId, out NfseViewListInfo nfseViewListInfo, bool verTodosLancamentos)
        {
            return TryGet(string.Format("RpsLoteId='{0}'", rpsLoteId.ToString()), out nfseViewListInfo, verTodosLancamentos);
        }

        public static Mensagem GetByTomadorRpsSerieRpsNumeroUnidade(string tomadorCpfCnpj, string rpsSerie, int rpsNumero, Guid unidadeOrganizacionalId, out NfseViewListInfo viewListInfo, bool verTodosLancamentos)
        {
            // The CPF/CNPJ is reformatted by FormatarCpfCnpj before escaping, so the text compared
            // is that helper's output, not the raw input.
            tomadorCpfCnpj = FormatHelpers.FormatarCpfCnpj(tomadorCpfCnpj);
            return TryGet(string.Format("TomadorCpfCnpj='{0}' AND RpsSerie='{1}' AND RpsNumero={2} AND UnidadeOrganizacionalId='{3}'", EscaparAspas(tomadorCpfCnpj), EscaparAspas(rpsSerie), rpsNumero, unidadeOrganizacionalId), out viewListInfo, verTodosLancamentos);
        }

        public static Mensagem GetByRpsSerieRpsNumeroUnidade(string rpsSerie, int rpsNumero, Guid unidadeOrganizacionalId, out NfseViewListInfo viewListInfo, bool verTodosLancamentos)
        {
            return TryGet(string.Format("RpsNumero='{0}' AND RpsSerie='{1}' AND UnidadeOrganizacionalId='{2}'", rpsNumero, EscaparAspas(rpsSerie), unidadeOrganizacionalId), out viewListInfo, verTodosLancamentos);
        }

        public static Mensagem GetByRpsSerieNfseNumeroUnidade(string rpsSerie, string nfseNumero, Guid unidadeOrganizacionalId, out NfseViewListInfo viewListInfo, bool verTodosLancamentos)
        {
            return TryGet(string.Format("NfseNumero='{0}' AND RpsSerie='{1}' AND UnidadeOrganizacionalId='{2}'", EscaparAspas(nfseNumero), EscaparAspas(rpsSerie), unidadeOrganizacionalId), out viewListInfo, verTodosLancamentos);
        }


        #endregion
        /// <summary>
        /// Scans rows in order and returns true at the first row that is Aceito, Gerado,
        /// LoteEnviado or LoteGerado. Cancelado, Rejeitado and any other status are skipped, and an
        /// empty list gives false.
        /// </summary>
        public bool ExisteNotaFiscalEmitida
        {
            get
            {
                foreach (NfseViewChildInfo item in this)
                {
                    switch (item.StatusRegistro)
                    {
                        case NfseStatusRegistro.Aceito:
                            return true;
                        case NfseStatusRegistro.Gerado:
                            return true;
                        case NfseStatusRegistro.LoteEnviado:
                            return true;
                        case NfseStatusRegistro.LoteGerado:
                            return true;
                        case NfseStatusRegistro.Cancelado:
                            break;
                        case NfseStatusRegistro.Rejeitado:
                            break;
                        default:
                            break;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns only notes with NotaRetevePCC set and, as a side effect, recomputes
        /// Totalizadores over that subset. After the call the totals no longer describe the whole
        /// list.
        /// </summary>
        public List<NfseViewChildInfo> NotasFiscaisReteramPCC()
        {
            List<NfseViewChildInfo> lista = new List<NfseViewChildInfo>();
            // The totals are zeroed first because the loop adds onto them; without this the
            // figures from ProcessarTotalizadores would be counted twice.
            this._totalizadores.ValorLiquidoTotal = 0;
            this._totalizadores.ValorTotal = 0;
            this._totalizadores.ValorTotalPCC = 0;

            foreach (NfseViewChildInfo item in this)
            {
                if (item.NotaRetevePCC)
                {
                    lista.Add(item);
                    this._totalizadores.ValorLiquidoTotal += item.ValorLiquidoNfse;
                    this._totalizadores.ValorTotal += item.ValorServicos;
                    this._totalizadores.ValorTotalPCC += item.ValorCsll + item.ValorPis + item.ValorCofins;
                }
            }

            // The record count becomes the subset size, and the discount is recomputed from the
            // new gross and net sums.
            this._totalizadores.NumeroRegistros = lista.Count;
            this._totalizadores.ValorTotalDescontos = this._totalizadores.ValorTotal - this._totalizadores.ValorLiquidoTotal;

            return lista;
        }
    }
}
