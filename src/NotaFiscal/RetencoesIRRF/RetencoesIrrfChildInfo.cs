/*
 * Holds one read-only IRRF retention row: RPS number, service and IR values, emission and due
 * dates, registration status and printed flag. RetencoesIrrfListInfo creates instances through the
 * internal Get with a reader positioned on the current row, and the private constructor calls
 * Fetch, which copies the columns in FetchObject.
 */
using System;
using System.Text;
using Csla;
using Csla.Data;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using PrincipalLibrary;
using CoreLibrary;
using Mensagens;
using TalberiaCoreSF;
using TalberiaCsla;

namespace FiscalLibrary.NotaFiscal.RetencoesIRRF
{
    [Serializable]
    public class RetencoesIrrfChildInfo : ReadOnlyBase<RetencoesIrrfChildInfo>
    {
        #region Objeto de Negócio

        [DataObjectField(true, false)]
        public Guid Id
        {
            get { return _id; }
        }

        public int RpsNumero
        {
            get { return _rpsNumero; }
        }

        public decimal ValorServicos
        {
            get { return _valorServicos; }
        }

        public decimal ValorIr
        {
            get { return _valorIr; }
        }

        /// <summary>
        /// Date gives the DateTime value, and the matching String property gives SmartDate's text
        /// form of the same field.
        /// </summary>
        public DateTime RpsDataEmissao
        {
            get { return _rpsDataEmissao.Date; }
        }

        public string RpsDataEmissaoString
        {
            get { return _rpsDataEmissao.Text; }
        }

        public DateTime DataVencimento
        {
            get { return _dataVencimento.Date; }
        }

        public string DataVencimentoString
        {
            get { return _dataVencimento.Text; }
        }

        public NfseStatusRegistro StatusRegistro
        {
            get { return _statusRegistro; }
        }

        /// <summary>
        /// Turns the enum back into its name through NfseStatusRegistroListValue, the reverse of
        /// the GetTipo call in FetchObject.
        /// </summary>
        public string StatusRegistroString
        {
            get { return NfseStatusRegistroListValue.GetName(_statusRegistro); }
        }

        public bool RpsImpresso
        {
            get { return _rpsImpresso; }
        }

        #endregion

        #region Private Fields

        private Guid _id = Guid.Empty;
        private int _rpsNumero;
        /// <summary>
        /// Starts as today with EmptyIsMin true; FetchObject passes that flag on when reading, so
        /// the loaded dates keep the same empty handling.
        /// </summary>
        SmartDate _rpsDataEmissao = new SmartDate(DateTime.Today, true);
        private decimal _valorServicos;
        private decimal _valorIr;
        SmartDate _dataVencimento = new SmartDate(DateTime.Today, true);
        NfseStatusRegistro _statusRegistro;
        bool _rpsImpresso;

        #endregion

        #region Framework Overrides

        /// <summary>
        /// Identity is the Id formatted as text rather than the Guid itself.
        /// </summary>
        protected override object GetIdValue()
        {
            return (String.Format("{0}", _id));
        }

        #endregion

        #region Data Access

        private void Fetch(SafeDataReader dr)
        {
            FetchObject(dr);
            FetchChildren(dr);
        }

        private void FetchObject(SafeDataReader dr)
        {
            try
            {
                _id = dr.GetGuid("Id");
                _rpsNumero = dr.GetInt32("RpsNumero");
                _valorServicos = dr.GetDecimal("ValorServicos");
                _valorIr = dr.GetDecimal("ValorIr");
                // The EmptyIsMin flag passed here comes from the initial field value, so it must
                // be read before the field is replaced.
                _rpsDataEmissao = dr.GetSmartDate("RpsDataEmissao", _rpsDataEmissao.EmptyIsMin, DateTimeKind.Local);
                _dataVencimento = dr.GetSmartDate("DataVencimento", _dataVencimento.EmptyIsMin, DateTimeKind.Local);
                // The status column is read as text and mapped to the enum by GetTipo.
                _statusRegistro = NfseStatusRegistroListValue.GetTipo(dr.GetString("StatusRegistro"));
                _rpsImpresso = dr.GetBoolean("RpsImpresso");
            }
            catch (Exception e)
            {
                throw new DataReaderException(e); 
            }
        }

        internal static RetencoesIrrfChildInfo Get(SafeDataReader dr)
        {
            return new RetencoesIrrfChildInfo(dr);
        }

        private void FetchChildren(SafeDataReader dr)
        {
        }

        private RetencoesIrrfChildInfo(SafeDataReader dr)
        {
            Fetch(dr);
        }
        #endregion

    }
}
