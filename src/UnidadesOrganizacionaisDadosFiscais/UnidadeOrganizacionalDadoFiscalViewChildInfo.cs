using System;
using System.Data;
using Csla;

namespace FiscalLibrary.UnidadesOrganizacionaisDadosFiscais
{
    /// <summary>
    /// UnidadeOrganizacionalDadoFiscalViewChildInfo (ReadOnlyObject).<br/>
    /// The fiscal data of an organisational unit, a row of dbo.Financeiro_UnidadesOrganizacionaisDadosFiscais_View.
    /// </summary>
    /// <remarks>
    /// This class is an item of <see cref="UnidadeOrganizacionalDadoFiscalViewListInfo"/> collection.
    /// </remarks>
    [Serializable()]
    public class UnidadeOrganizacionalDadoFiscalViewChildInfo : Csla.ReadOnlyBase<UnidadeOrganizacionalDadoFiscalViewChildInfo>
    {
        #region Business Properties

        private Guid _principal_UnidadeOrganizacionalId = Guid.Empty;
        private int _municipioCodigoIBGE;
        private bool _tomadorOutroMunicipioRetemISS;
        private bool _tomadorDoMunicipioRetemISS;
        private bool _pessoaFisicaRetemISS;

        [System.ComponentModel.DataObjectField(true, false)]
        public Guid Principal_UnidadeOrganizacionalId
        {
            get { return _principal_UnidadeOrganizacionalId; }
        }

        public int MunicipioCodigoIBGE
        {
            get { return _municipioCodigoIBGE; }
        }

        public bool TomadorOutroMunicipioRetemISS
        {
            get { return _tomadorOutroMunicipioRetemISS; }
        }

        public bool TomadorDoMunicipioRetemISS
        {
            get { return _tomadorDoMunicipioRetemISS; }
        }

        public bool PessoaFisicaRetemISS
        {
            get { return _pessoaFisicaRetemISS; }
        }

        protected override object GetIdValue()
        {
            return _principal_UnidadeOrganizacionalId;
        }

        #endregion

        #region Factory Methods

        private UnidadeOrganizacionalDadoFiscalViewChildInfo()
        { /* require use of factory methods */ }

        internal static UnidadeOrganizacionalDadoFiscalViewChildInfo Get(Csla.Data.SafeDataReader dr)
        {
            UnidadeOrganizacionalDadoFiscalViewChildInfo obj = new UnidadeOrganizacionalDadoFiscalViewChildInfo();
            obj.FetchObject(dr);
            return obj;
        }

        #endregion

        #region Data Access

        private void FetchObject(Csla.Data.SafeDataReader dr)
        {
            try
            {
                _principal_UnidadeOrganizacionalId = dr.GetGuid("Principal_UnidadeOrganizacionalId");
                _municipioCodigoIBGE = dr.GetInt32("MunicipioCodigoIBGE");
                _tomadorOutroMunicipioRetemISS = dr.GetBoolean("TomadorOutroMunicipioRetemISS");
                _tomadorDoMunicipioRetemISS = dr.GetBoolean("TomadorDoMunicipioRetemISS");
                _pessoaFisicaRetemISS = dr.GetBoolean("PessoaFisicaRetemISS");
            }
            catch (Exception ex)
            {
                throw new DataReaderException(ex);
            }
        }

        #endregion
    }
}
