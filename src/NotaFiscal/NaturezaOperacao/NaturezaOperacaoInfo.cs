/*
 * Loads one read-only record, made of an int code and a description, through the stored procedure
 * Fiscal_NaturezaOperacao_Get. Get sends a Criteria holding the code through the Csla DataPortal
 * to DataPortal_Fetch. DataPortal_Fetch opens a connection, runs the procedure with @Codigo, and
 * fills the fields from the result through FetchObject. TryGet wraps Get so that callers receive a
 * Mensagem instead of an exception.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using CoreLibrary;
using TalberiaCoreSF;
using TalberiaCsla;
using Csla;
using Csla.Data;

namespace FiscalLibrary.NotaFiscal.NaturezaOperacao
{
	/// <summary>
	/// Objeto que atuará como origem de dados  
	/// (Retorna Objeto ReadOnly)
	/// 
	/// </summary>
	[Serializable()]
	public class NaturezaOperacaoInfo : ReadOnlyBase<NaturezaOperacaoInfo>
	{
		#region Business Properties

		private int _codigo = 0;
		/// <summary>
		/// The attribute marks Codigo as both the primary key and an identity column for data-bound
		/// controls.
		/// </summary>
		[System.ComponentModel.DataObjectField(true, true)]
		public int Codigo
		{
			get { return _codigo; }
		}

		private string _descricao = string.Empty;
		public string Descricao
		{
			get { return _descricao; }
		}
		#endregion

		#region Factory Methods

		/// <summary>
		/// Csla uses this value as the object's identity, so instances loaded with the same code
		/// count as the same object.
		/// </summary>
		protected override object GetIdValue()
		{
			return _codigo;
		}

		/// <summary>
		/// The private constructor forces creation through Get, so every instance is filled by
		/// DataPortal_Fetch.
		/// </summary>
		private NaturezaOperacaoInfo()
		{ }

		public static NaturezaOperacaoInfo Get(int codigo)
		{
			return DataPortal.Fetch<NaturezaOperacaoInfo>(new Criteria(codigo));
		}

		#endregion

		#region Data Access

		[Serializable()]
		private class Criteria
		{
			public int Codigo;

			public Criteria(int codigo)
			{
				Codigo = codigo;
			}
		}

		private void DataPortal_Fetch(Criteria criteria)
		{
			using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections))
			{
				// A failure to open is rethrown as DatabaseConnectionException, which carries the
				// underlying SqlConnection and the original exception.
				try { cn.Open(); }
				catch (Exception ex) { throw new DatabaseConnectionException(cn.SqlConnection, ex); }

				ExecuteFetch(cn, criteria);
			}
		}

		private void ExecuteFetch(OtmSqlConnection cn, Criteria criteria)
		{
			using (OtmSqlCommand cm = cn.CreateCommand())
			{
				cm.CommandType = CommandType.StoredProcedure;
				cm.CommandText = "Fiscal_NaturezaOperacao_Get";
				cm.Parameters.AddWithValue("@Codigo", criteria.Codigo);

				using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader()))
				{
					FetchObject(dr);
					FetchChildren(dr);
				}
			}
		}

		private void FetchObject(SafeDataReader dr)
		{
			// When ReadData returns false, the fields keep their defaults: Codigo 0 and Descricao
			// empty.
			if (!ReadData(dr)) { return; }

			try
			{
				_codigo = dr.GetInt32("Codigo");
				_descricao = dr.GetString("Descricao");
			}
			catch (Exception ex)
			{
				// Any read failure, such as a missing column or a wrong type, reaches callers as
				// DataReaderException.
				throw new DataReaderException(ex);
			}
		}

		private void FetchChildren(SafeDataReader dr)
		{
		}

		#endregion

		#region TryGet
		/// <summary>
		/// Método que faz o TryGet do objeto com tratamento de erros.
		/// </summary>
		public static Mensagem TryGet(int id, out NaturezaOperacaoInfo businessObject, bool verificarHasData)
		{
			Mensagem mensagem = new Mensagem();
			businessObject = null;

			try
			{
				businessObject = NaturezaOperacaoInfo.Get(id);
			}
			catch (Exception e)
			{
				// On an exception, businessObject stays null and the returned message is the one
				// filled by CatchGetBlock.
				ExceptionHandlerBlock.CatchGetBlock(e, ref mensagem);
				return mensagem;
			}

			// With verificarHasData true and HasData false, the not-found text formatted with the
			// type name is returned, and businessObject is still set to the fetched instance.
			if (verificarHasData && businessObject.HasData == false)
			{
				mensagem = new Mensagem(string.Format(MensagemErroSF.RegistroNaoEncontrado, businessObject.GetType().Name));
				return mensagem;
			}
			return mensagem;
		}
		public static Mensagem TryGet(int id, out NaturezaOperacaoInfo businessObject)
		{
			// The two-argument overload always performs the HasData check.
			return TryGet(id, out businessObject, true);
		}

		#endregion
	}
}
