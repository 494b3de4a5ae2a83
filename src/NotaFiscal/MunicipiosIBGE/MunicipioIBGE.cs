using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Csla;
using Csla.Data;
using CoreLibrary;
using TalberiaCoreSF;

namespace FiscalLibrary.NotaFiscal.MunicipiosIBGE {
  /// <summary>
  /// Editable municipality row keyed by Codigo. No property changes Codigo: it comes only from
  /// New(codigo) or from a fetched row. Insert sends it as supplied, so the caller picks the key.
  /// </summary>
  [Serializable()]
  public class MunicipioIBGE : BusinessBase<MunicipioIBGE> {
    #region Attributes
    /// <summary>
    /// Connection string captured on fetch or insert. DataPortal_Update opens this one instead of
    /// PrincipalConnections, so an update goes back to the database the object was read from or
    /// written to.
    /// </summary>
    string _databaseConnection;

    int _codigo;
    #endregion

    #region Properties
    [System.ComponentModel.DataObjectField(true, false)]
    public int Codigo {
      get { return _codigo; }
    }

    string _uf = string.Empty;
    public string Uf {
      get { return _uf; }
      // Null becomes empty and surrounding spaces are dropped. " RS " and "RS" therefore count as
      // the same value, and only a real change marks the object dirty.
      set {
        if (value == null) value = string.Empty;
        value = value.Trim();
        if (!_uf.Equals(value)) {
          _uf = value;
          PropertyHasChanged("Uf");
        }
      }
    }

    string _municipio = string.Empty;
    public string Municipio {
      get { return _municipio; }
      set {
        // Normalized the same way as Uf.
        if (value == null) value = string.Empty;
        value = value.Trim();
        if (!_municipio.Equals(value)) {
          _municipio = value;
          PropertyHasChanged("Municipio");
        }
      }
    }

    protected override object GetIdValue()
    {
      return _codigo;
    }
    #endregion

    #region Standard Constructors
    private MunicipioIBGE() {
    }
    #endregion

    #region Get
    public static MunicipioIBGE Get(int codigo) {
      return DataPortal.Fetch<MunicipioIBGE>(new Criteria(codigo));
    }
    public static MunicipioIBGE New(int codigo)
    {
        return DataPortal.Create<MunicipioIBGE>(new Criteria(codigo));
    }

    /// <summary>
    /// Looks up by state and name. The name goes through FilterParser.Parse in Criteria; the state
    /// is sent as given.
    /// </summary>
    public static MunicipioIBGE Get(string uf, string municipio) {
      return DataPortal.Fetch<MunicipioIBGE>(new Criteria(uf, municipio));
    }
    #endregion

    #region Clear
    public static void Clear()
    {
      Criteria criteria = new Criteria(0);
      criteria.Todos = true;
      DataPortal.Delete(criteria);
    }
    #endregion

    #region DataPortal_Create
    /// <summary>
    /// A Codigo criteria leaves Uf and Municipio empty, and a name criteria leaves Codigo at 0. The
    /// fetch procedure always receives all three values.
    /// </summary>
    [Serializable()]
    class Criteria
    {
        public int Codigo;
        public string Uf = string.Empty;
        public string Municipio = string.Empty;
        public bool Todos;

        public Criteria(int codigo)
        {              
            Codigo = codigo;
        }

        public Criteria(string uf, string municipio) {
        this.Uf = uf;
        this.Municipio = TalberiaCsla.FilterParser.Parse(municipio);
      }
    }

    /// <summary>
    /// Runs on the client without touching the database; it only sets the key and evaluates the
    /// rules.
    /// </summary>
    [RunLocal()]
    private void DataPortal_Create(Criteria criteria)
    {        
      this._codigo = criteria.Codigo;

      ValidationRules.CheckRules();
    }
    #endregion

    #region DataPortal_Fetch
    private void DataPortal_Fetch(Criteria criteria)
    {
      using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections)) {
        try {
          cn.Open();
        } catch (Exception ex) {
          // Open failures surface as DatabaseConnectionException carrying the connection.
          throw new DatabaseConnectionException(cn.SqlConnection, ex);
        }
        this.ExecuteFetch(cn, criteria);
      }
    }

    private void ExecuteFetch(OtmSqlConnection cn, Criteria criteria) {
      using (OtmSqlCommand cm = cn.CreateCommand()) {
        cm.CommandType = System.Data.CommandType.StoredProcedure;
        cm.CommandText = "Fiscal_MunicipioIBGE_Get";

        cm.Parameters.AddWithValue("@Codigo", criteria.Codigo);        
        cm.Parameters.AddWithValue("@Uf", criteria.Uf);
        cm.Parameters.AddWithValue("@Municipio", criteria.Municipio);
        
        using (SafeDataReader dr = new SafeDataReader(cm.ExecuteReader())) {
          // Captured here so a later update targets this same connection.
          this._databaseConnection = cn.ConnectionString;
          this.FetchObject(dr);
          this.FetchChildren(dr);
        }
      }
    }

    private void FetchObject(SafeDataReader dr)
    {
      // With no row, the fields keep their defaults (Codigo 0, empty strings). TryGet relies on
      // HasData for that case.
      if (!ReadData(dr)) return;
      // Fields are assigned directly, bypassing the setters, so a freshly fetched object is
      // neither trimmed nor marked dirty.
      try {
        this._codigo = dr.GetInt32("Codigo");
        this._uf = dr.GetString("UF");
        this._municipio = dr.GetString("Municipio");        
      } catch (Exception ex) {
        throw new DataReaderException(ex);
      }
    }

    private void FetchChildren(SafeDataReader dr) {
    }
    #endregion

    #region DataPortal_Insert
    protected override void DataPortal_Insert()
    {
      using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections)) {        
        cn.Open();
        this.ExecuteInsert(cn);
        this.UpdateChildren(cn);
      }
    }

    private void ExecuteInsert(OtmSqlConnection cn) {
      using (OtmSqlCommand cm = cn.CreateCommand()) {
        cm.CommandType = System.Data.CommandType.StoredProcedure;
        cm.CommandText = "Fiscal_MunicipiosIBGE_Add";
        AddInsertParameters(cm);        
        cm.ExecuteNonQuery();
        this._databaseConnection = cn.ConnectionString;
      }
    }
    #endregion

    #region AddInsParameters
    private void AddInsertParameters(OtmSqlCommand cm) {
      cm.Parameters.AddWithValue("@Codigo", _codigo);
      cm.Parameters.AddWithValue("@Municipio", _municipio);
      cm.Parameters.AddWithValue("@Uf", _uf);
    }
    #endregion

    #region DataPortal_Update
    protected override void DataPortal_Update()
    {
      using (OtmSqlConnection cn = new OtmSqlConnection(this._databaseConnection)) {
        cn.Open();
        // A clean object skips the update procedure, but UpdateChildren still runs.
        if (this.IsDirty) {
          this.ExecuteUpdate(cn); 
        }
        this.UpdateChildren(cn);        
      }
    }

    private void ExecuteUpdate(OtmSqlConnection cn) {
      using (OtmSqlCommand cm = cn.CreateCommand()) {
        cm.CommandType = System.Data.CommandType.StoredProcedure;
        cm.CommandText = "Fiscal_MunicipiosIBGE_Update";
        this.AddUpdateParameters(cm);        
        cm.ExecuteNonQuery();
      }
    }

    #endregion

    #region AddUpdateParameters
    private void AddUpdateParameters(OtmSqlCommand cm) {
      cm.Parameters.AddWithValue("@Codigo", _codigo);
      cm.Parameters.AddWithValue("@Municipio", _municipio);
      cm.Parameters.AddWithValue("@Uf", _uf);
    }
    #endregion

    #region UpdateChildren
    private void UpdateChildren(OtmSqlConnection cn) {
    }
    #endregion

    #region DataPortal_DeleteSelf
    protected override void DataPortal_DeleteSelf()
    {
      // Deletes by Codigo alone, on PrincipalConnections rather than on the captured connection.
      this.DataPortal_Delete(new Criteria(this._codigo)); 
    }

    private void DataPortal_Delete(Criteria criteria)
    {
      using (OtmSqlConnection cn = new OtmSqlConnection(CoreDatabase.PrincipalConnections)) {
        cn.Open();
        this.ExecuteDelete(cn, criteria);        
      }
    }

    private void ExecuteDelete(OtmSqlConnection cn, Criteria criteria) {
      using (OtmSqlCommand cm = cn.CreateCommand()) {
        cm.CommandType = System.Data.CommandType.StoredProcedure;
        cm.CommandText = criteria.Todos ? "Fiscal_MunicipioIBGE_DeleteAll" : "Fiscal_MunicipioIBGE_Delete";
        if (!criteria.Todos) cm.Parameters.AddWithValue("@Codigo", criteria.Codigo);
        cm.ExecuteNonQuery();
      }
    }
    #endregion

    #region Try Get
    /// <summary>
    /// A failed fetch does not throw: the exception becomes the returned Mensagem and
    /// businessObject stays null. With verificarHasData, a missing row returns a not-found message
    /// while businessObject still holds the empty object.
    /// </summary>
    public static TalberiaCoreSF.Mensagem TryGet(int id, out MunicipioIBGE businessObject, bool verificarHasData)
    {
        TalberiaCoreSF.Mensagem mensagem = new TalberiaCoreSF.Mensagem();

        businessObject = null;

        try {
            businessObject = MunicipioIBGE.Get(id);
        } catch (Exception ex) {
            TalberiaCoreSF.ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            return mensagem;
        }

        if (verificarHasData && !businessObject.HasData)
        {
            mensagem = new TalberiaCoreSF.Mensagem(string.Format(TalberiaCoreSF.MensagemErroSF.RegistroNaoEncontrado, businessObject.GetType().Name));
            return mensagem;
        }

        return mensagem;
    }

    /// <summary>
    /// Checks HasData by default.
    /// </summary>
    public static TalberiaCoreSF.Mensagem TryGet(int id, out MunicipioIBGE businessObject)
    {
        return TryGet(id, out businessObject, true);
    }


    public static TalberiaCoreSF.Mensagem TryGet(string uf, string municipio, out MunicipioIBGE businessObject, bool verificarHasData)
    {
        TalberiaCoreSF.Mensagem mensagem = new TalberiaCoreSF.Mensagem();

        businessObject = null;

        try
        {
            businessObject = MunicipioIBGE.Get(uf, municipio);
        }
        catch (Exception ex)
        {
            TalberiaCoreSF.ExceptionHandlerBlock.CatchGetBlock(ex, ref mensagem);
            return mensagem;
        }

        if (verificarHasData && !businessObject.HasData)
        {
            mensagem = new TalberiaCoreSF.Mensagem(string.Format(TalberiaCoreSF.MensagemErroSF.RegistroNaoEncontrado, businessObject.GetType().Name));
            return mensagem;
        }

        return mensagem;
    }
    
    public static TalberiaCoreSF.Mensagem TryGet(string uf, string municipio, out MunicipioIBGE businessObject)
    {
        return TryGet(uf, municipio, out businessObject, true);
    }

    #endregion

    #region Try Clear
    /// <summary>
    /// Removes all municipalities. Failures are reported through the returned Mensagem instead of
    /// being thrown.
    /// </summary>
    public static TalberiaCoreSF.Mensagem TryClear()
    {
      TalberiaCoreSF.Mensagem mensagem = new TalberiaCoreSF.Mensagem();

      try {
        MunicipioIBGE.Clear();
      } catch (Exception ex) {
        TalberiaCoreSF.ExceptionHandlerBlock.CatchDeleteBlock(ex, ref mensagem);
      }

      return mensagem;
    }
    #endregion
  }
}
