namespace FiscalLibrary.NotaFiscal
{
    using System;

    /// <summary>
    /// Serializable stores the private fields, so renaming or retyping a field changes the
    /// serialized form of existing instances.
    /// </summary>
    [Serializable]
    public class NfseTotalizadoresChildInfo
    {
        #region Business Properties and Methods
        //declare members
        private int _numeroRegistros;
        /// <summary>
        /// Gets the NumeroRegistros
        /// </summary>
        /// <value>The Numero Registros .</value>
        public int NumeroRegistros
        {
            get
            {
                return this._numeroRegistros;
            }
            // The setters are internal, so code outside this assembly sees every value as
            // read-only.
            internal set
            {
                this._numeroRegistros = value;
            }
        }

        //declare members
        private decimal _valorTotal;
        /// <summary>
        /// Gets the valor Total
        /// </summary>
        /// <value>The valor Total .</value>
        public decimal ValorTotal
        {
            get
            {
                return this._valorTotal;
            }
            internal set
            {
                this._valorTotal = value;
            }
        }

        //declare members
        private decimal _valorLiquidoTotal;
        /// <summary>
        /// Gets the valor Liquido Total
        /// </summary>
        /// <value>The valor Liquido Total .</value>
        public decimal ValorLiquidoTotal
        {
            get
            {
                return this._valorLiquidoTotal;
            }
            internal set
            {
                this._valorLiquidoTotal = value;
            }
        }

        //declare members
        private decimal _valorTotalDescontos;
        /// <summary>
        /// Gets the valor Total Descontos
        /// </summary>
        /// <value>The valor Total Descontos .</value>
        public decimal ValorTotalDescontos
        {
            get
            {
                return this._valorTotalDescontos;
            }
            internal set
            {
                this._valorTotalDescontos = value;
            }
        }

        //declare members
        private decimal _valorTotalPCC;
        /// <summary>
        /// Gets the valor Total PCC
        /// </summary>
        /// <value>The valor Total PCC .</value>
        public decimal ValorTotalPCC
        {
            get
            {
                return this._valorTotalPCC;
            }
            internal set
            {
                this._valorTotalPCC = value;
            }
        }
        #endregion

        #region Contructors

        /// <summary>
        /// Internal, so only this assembly can create instances. Until the setters run, every total
        /// reads zero and NumeroRegistros reads zero.
        /// </summary>
        internal NfseTotalizadoresChildInfo()
        { }

        #endregion
    }
}
