/*
 * Holds one read-only row produced by a data reader: an identifier, several boolean flags, a main
 * address with contact and three phones, a parallel *Cobranca address with contact and three
 * phones, e-mails, status text and audit stamps. ContatoDadoFiscalViewListInfo calls the internal
 * Get factory once per reader row. The private constructor then runs Fetch, which copies every
 * column into a private field through FetchObject and afterwards calls the empty FetchChildren. No
 * member writes the fields after that: the plain properties return them as stored, and the
 * computed properties (EmailParaNfse, CpfCnpjNomeRazaoSocial, Endereco and the six phone
 * properties) combine them into display strings on every read.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using Csla;

namespace FiscalLibrary.ContatosDadosFiscais
{
    /// <summary>
    /// ContatoDadoFiscalViewChildInfo (ReadOnlyObject).<br/>
    /// This is a generated <see cref="ContatoDadoFiscalViewChildInfo"/> business object.
    /// </summary>
    /// <remarks>
    /// This class is an item of <see cref="ContatoDadoFiscalViewListInfo"/> collection.
    /// </remarks>
    [Serializable()]
    public class ContatoDadoFiscalViewChildInfo : Csla.ReadOnlyBase<ContatoDadoFiscalViewChildInfo>
    {
        #region Business Properties
    
    
    	/// <summary>
    	/// Set only in FetchObject from the Id column. GetIdValue hands it to the CSLA base class
    	/// as the object's identity, and FindBy in the list matches on it. The DataObjectField
    	/// attribute on the property marks it as the key column, not an identity column, for
    	/// data-bound controls.
    	/// </summary>
    	private Guid _id = Guid.Empty;
    	
     	/// <summary>
    	/// Id
    	/// </summary>
    	/// <value>The Id.</value>
        [System.ComponentModel.DataObjectField(true, false)]
        public Guid Id
        {
    		get { return _id; }
    	}
    	
    	
    	/// <summary>
    	/// Read with GetInt32, so it stays 0 until fetched; it is exposed as read, with no range
    	/// check.
    	/// </summary>
    	private int _municipioCodigoIBGE;

     	/// <summary>
    	/// MunicipioCodigoIBGE
    	/// </summary>
    	/// <value>The MunicipioCodigoIBGE.</value>
        public int MunicipioCodigoIBGE
        {
    		get { return _municipioCodigoIBGE; }
    	}
    	
    	
    	/// <summary>
    	/// RetemIR, RetemPCC and RetemISS are three independent flags read with GetBoolean; none
    	/// depends on another, and all are false on an unfetched instance.
    	/// </summary>
    	private bool _retemIR;

     	/// <summary>
    	/// RetemIR
    	/// </summary>
    	/// <value>The RetemIR.</value>
        public bool RetemIR
        {
    		get { return _retemIR; }
    	}
    	
    	
    	private bool _retemPCC;

     	/// <summary>
    	/// RetemPCC
    	/// </summary>
    	/// <value>The RetemPCC.</value>
        public bool RetemPCC
        {
    		get { return _retemPCC; }
    	}
    	
    	
    	private bool _retemISS;

     	/// <summary>
    	/// RetemISS
    	/// </summary>
    	/// <value>The RetemISS.</value>
        public bool RetemISS
        {
    		get { return _retemISS; }
    	}
    	
    	
    	/// <summary>
    	/// Plain integer copied from the PrazoFaturamento column; this class does no arithmetic
    	/// with it.
    	/// </summary>
    	private int _prazoFaturamento;

     	/// <summary>
    	/// PrazoFaturamento
    	/// </summary>
    	/// <value>The PrazoFaturamento.</value>
        public int PrazoFaturamento
        {
    		get { return _prazoFaturamento; }
    	}
    	
    	
    	/// <summary>
    	/// Guid fields start at Guid.Empty, which is the value callers see on an instance that has
    	/// not been fetched.
    	/// </summary>
    	private Guid _principal_GrupoGerencialId = Guid.Empty;
    	
     	/// <summary>
    	/// Principal_GrupoGerencialId
    	/// </summary>
    	/// <value>The Principal_GrupoGerencialId.</value>
        public Guid Principal_GrupoGerencialId
        {
    		get { return _principal_GrupoGerencialId; }
    	}
    	
    	
    	/// <summary>
    	/// First half of the CpfCnpjNomeRazaoSocial display string; stored exactly as read, with no
    	/// formatting or validation in this class.
    	/// </summary>
    	private string _cpf_CNPJ = string.Empty;

     	/// <summary>
    	/// CPF_CNPJ
    	/// </summary>
    	/// <value>The CPF_CNPJ.</value>
        public string CPF_CNPJ
        {
    		get { return _cpf_CNPJ; }
    	}
    	
    	
    	/// <summary>
    	/// Second half of CpfCnpjNomeRazaoSocial only when _nomeFantasia is null or empty.
    	/// </summary>
    	private string _nome_RazaoSocial = string.Empty;

     	/// <summary>
    	/// Nome_RazaoSocial
    	/// </summary>
    	/// <value>The Nome_RazaoSocial.</value>
        public string Nome_RazaoSocial
        {
    		get { return _nome_RazaoSocial; }
    	}
    	
    	
    	/// <summary>
    	/// When non-empty, this takes the place of _nome_RazaoSocial in CpfCnpjNomeRazaoSocial.
    	/// </summary>
    	private string _nomeFantasia = string.Empty;

     	/// <summary>
    	/// NomeFantasia
    	/// </summary>
    	/// <value>The NomeFantasia.</value>
        public string NomeFantasia
        {
    		get { return _nomeFantasia; }
    	}
    	
    	
    	/// <summary>
    	/// Stored as free text; no member of this class interprets its value.
    	/// </summary>
    	private string _situacao = string.Empty;

     	/// <summary>
    	/// Situacao
    	/// </summary>
    	/// <value>The Situacao.</value>
        public string Situacao
        {
    		get { return _situacao; }
    	}
    	
    	
    	/// <summary>
    	/// Like the Telefone*Tipo fields, held as a Guid rather than text; this class only stores
    	/// it and never resolves it to a description.
    	/// </summary>
    	private Guid _contatoTipo = Guid.Empty;
    	
     	/// <summary>
    	/// ContatoTipo
    	/// </summary>
    	/// <value>The ContatoTipo.</value>
        public Guid ContatoTipo
        {
    		get { return _contatoTipo; }
    	}
    	
    	
    	private string _documentoTipo = string.Empty;

     	/// <summary>
    	/// DocumentoTipo
    	/// </summary>
    	/// <value>The DocumentoTipo.</value>
        public string DocumentoTipo
        {
    		get { return _documentoTipo; }
    	}
    	
    	
    	private string _documentoNumero = string.Empty;

     	/// <summary>
    	/// DocumentoNumero
    	/// </summary>
    	/// <value>The DocumentoNumero.</value>
        public string DocumentoNumero
        {
    		get { return _documentoNumero; }
    	}
    	
    	
    	private string _inscricaoEstadual = string.Empty;

     	/// <summary>
    	/// InscricaoEstadual
    	/// </summary>
    	/// <value>The InscricaoEstadual.</value>
        public string InscricaoEstadual
        {
    		get { return _inscricaoEstadual; }
    	}
    	
    	
    	private string _inscricaoMunicipal = string.Empty;

     	/// <summary>
    	/// InscricaoMunicipal
    	/// </summary>
    	/// <value>The InscricaoMunicipal.</value>
        public string InscricaoMunicipal
        {
    		get { return _inscricaoMunicipal; }
    	}
    	
    	
    	/// <summary>
    	/// CEP through UF make up the main address. Only Logradouro and Numero are combined, by
    	/// Endereco; the other parts are exposed one by one.
    	/// </summary>
    	private string _cep = string.Empty;

     	/// <summary>
    	/// CEP
    	/// </summary>
    	/// <value>The CEP.</value>
        public string CEP
        {
    		get { return _cep; }
    	}
    	
    	
    	/// <summary>
    	/// Start of the Endereco string, which is returned even when it is empty.
    	/// </summary>
    	private string _logradouro = string.Empty;

     	/// <summary>
    	/// Logradouro
    	/// </summary>
    	/// <value>The Logradouro.</value>
        public string Logradouro
        {
    		get { return _logradouro; }
    	}
    	
    	
    	/// <summary>
    	/// Endereco appends this after a comma only when it is not empty.
    	/// </summary>
    	private string _numero = string.Empty;

     	/// <summary>
    	/// Numero
    	/// </summary>
    	/// <value>The Numero.</value>
        public string Numero
        {
    		get { return _numero; }
    	}
    	
    	
    	private string _complemento = string.Empty;

     	/// <summary>
    	/// Complemento
    	/// </summary>
    	/// <value>The Complemento.</value>
        public string Complemento
        {
    		get { return _complemento; }
    	}
    	
    	
    	private string _bairro = string.Empty;

     	/// <summary>
    	/// Bairro
    	/// </summary>
    	/// <value>The Bairro.</value>
        public string Bairro
        {
    		get { return _bairro; }
    	}
    	
    	
    	private string _municipio = string.Empty;

     	/// <summary>
    	/// Municipio
    	/// </summary>
    	/// <value>The Municipio.</value>
        public string Municipio
        {
    		get { return _municipio; }
    	}
    	
    	
    	private string _uf = string.Empty;

     	/// <summary>
    	/// UF
    	/// </summary>
    	/// <value>The UF.</value>
        public string UF
        {
    		get { return _uf; }
    	}
    	
    	
    	private string _contatoNome = string.Empty;

     	/// <summary>
    	/// ContatoNome
    	/// </summary>
    	/// <value>The ContatoNome.</value>
        public string ContatoNome
        {
    		get { return _contatoNome; }
    	}
    	
    	
    	private string _cargoContato = string.Empty;

     	/// <summary>
    	/// CargoContato
    	/// </summary>
    	/// <value>The CargoContato.</value>
        public string CargoContato
        {
    		get { return _cargoContato; }
    	}
    	
    	
    	/// <summary>
    	/// Each main phone is a triple of type Guid, DDD and number. TelefoneCompleto1 to 3 join
    	/// the DDD and the number, while the type is only exposed.
    	/// </summary>
    	private Guid _telefone1Tipo = Guid.Empty;
    	
     	/// <summary>
    	/// Telefone1Tipo
    	/// </summary>
    	/// <value>The Telefone1Tipo.</value>
        public Guid Telefone1Tipo
        {
    		get { return _telefone1Tipo; }
    	}
    	
    	
    	/// <summary>
    	/// Wrapped in parentheses by FormatarTelefone only when the matching number is not empty.
    	/// </summary>
    	private string _telefone1DDD = string.Empty;

     	/// <summary>
    	/// Telefone1DDD
    	/// </summary>
    	/// <value>The Telefone1DDD.</value>
        public string Telefone1DDD
        {
    		get { return _telefone1DDD; }
    	}
    	
    	
    	/// <summary>
    	/// Decides whether TelefoneCompleto1 is empty: FormatarTelefone returns an empty string
    	/// when this is empty, whatever the DDD holds.
    	/// </summary>
    	private string _telefone1 = string.Empty;

     	/// <summary>
    	/// Telefone1
    	/// </summary>
    	/// <value>The Telefone1.</value>
        public string Telefone1
        {
    		get { return _telefone1; }
    	}
    	
    	
    	/// <summary>
    	/// Second main phone triple, combined by TelefoneCompleto2 in the same way as the first.
    	/// </summary>
    	private Guid _telefone2Tipo = Guid.Empty;
    	
     	/// <summary>
    	/// Telefone2Tipo
    	/// </summary>
    	/// <value>The Telefone2Tipo.</value>
        public Guid Telefone2Tipo
        {
    		get { return _telefone2Tipo; }
    	}
    	
    	
    	private string _telefone2DDD = string.Empty;

     	/// <summary>
    	/// Telefone2DDD
    	/// </summary>
    	/// <value>The Telefone2DDD.</value>
        public string Telefone2DDD
        {
    		get { return _telefone2DDD; }
    	}
    	
    	
    	private string _telefone2 = string.Empty;

     	/// <summary>
    	/// Telefone2
    	/// </summary>
    	/// <value>The Telefone2.</value>
        public string Telefone2
        {
    		get { return _telefone2; }
    	}
    	
    	
    	/// <summary>
    	/// Third main phone triple, combined by TelefoneCompleto3.
    	/// </summary>
    	private Guid _telefone3Tipo = Guid.Empty;
    	
     	/// <summary>
    	/// Telefone3Tipo
    	/// </summary>
    	/// <value>The Telefone3Tipo.</value>
        public Guid Telefone3Tipo
        {
    		get { return _telefone3Tipo; }
    	}
    	
    	
    	private string _telefone3DDD = string.Empty;

     	/// <summary>
    	/// Telefone3DDD
    	/// </summary>
    	/// <value>The Telefone3DDD.</value>
        public string Telefone3DDD
        {
    		get { return _telefone3DDD; }
    	}
    	
    	
    	private string _telefone3 = string.Empty;

     	/// <summary>
    	/// Telefone3
    	/// </summary>
    	/// <value>The Telefone3.</value>
        public string Telefone3
        {
    		get { return _telefone3; }
    	}
    	
    	
    	private string _radio = string.Empty;

     	/// <summary>
    	/// Radio
    	/// </summary>
    	/// <value>The Radio.</value>
        public string Radio
        {
    		get { return _radio; }
    	}
    	
    	
    	/// <summary>
    	/// Preferred source for EmailParaNfse. It may hold several entries separated by semicolons,
    	/// and the Email property returns the whole text.
    	/// </summary>
    	private string _email = string.Empty;

     	/// <summary>
    	/// Email
    	/// </summary>
    	/// <value>The Email.</value>
        public string Email
        {
    		get { return _email; }
    	}
    	

        /// <summary>
        /// Returns a single entry: _email when it is not empty, otherwise _emailCobranca, cut at
        /// the first semicolon. For example "first;second" gives "first", and an empty _email with
        /// _emailCobranca "other" gives "other". If both are empty the result is empty, and a value
        /// that begins with a semicolon also gives an empty string, because the first split segment
        /// is empty.
        /// </summary>
        public string EmailParaNfse
        {
            get
            {
                string email = string.Empty;
                // The test is against string.Empty only, so a value made of spaces counts as
                // present and is chosen over _emailCobranca.
                if (_email != string.Empty)
                {
                    email = _email;
                }
                else
                {
                    email = _emailCobranca;
                }
                // Splitting happens only when a semicolon is present; otherwise the chosen text is
                // returned whole.
                if (email.Contains(";"))
                {
                    email = email.Split(';')[0]; //Retorna o primeiro email para o Nfse
                }
                return email;
            }
        }


    	
    	
    	
    	private string _site = string.Empty;

     	/// <summary>
    	/// Site
    	/// </summary>
    	/// <value>The Site.</value>
        public string Site
        {
    		get { return _site; }
    	}
    	
    	
    	/// <summary>
    	/// The *Cobranca fields from here to _emailCobranca repeat the main CEP-to-UF, contact,
    	/// phone, Radio and Email fields, read from columns with the Cobranca suffix.
    	/// </summary>
    	private string _cepcobranca = string.Empty;

     	/// <summary>
    	/// CEPCobranca
    	/// </summary>
    	/// <value>The CEPCobranca.</value>
        public string CEPCobranca
        {
    		get { return _cepcobranca; }
    	}
    	
    	
    	private string _logradouroCobranca = string.Empty;

     	/// <summary>
    	/// LogradouroCobranca
    	/// </summary>
    	/// <value>The LogradouroCobranca.</value>
        public string LogradouroCobranca
        {
    		get { return _logradouroCobranca; }
    	}
    	
    	
    	private string _numeroCobranca = string.Empty;

     	/// <summary>
    	/// NumeroCobranca
    	/// </summary>
    	/// <value>The NumeroCobranca.</value>
        public string NumeroCobranca
        {
    		get { return _numeroCobranca; }
    	}
    	
    	
    	private string _complementoCobranca = string.Empty;

     	/// <summary>
    	/// ComplementoCobranca
    	/// </summary>
    	/// <value>The ComplementoCobranca.</value>
        public string ComplementoCobranca
        {
    		get { return _complementoCobranca; }
    	}
    	
    	
    	private string _bairroCobranca = string.Empty;

     	/// <summary>
    	/// BairroCobranca
    	/// </summary>
    	/// <value>The BairroCobranca.</value>
        public string BairroCobranca
        {
    		get { return _bairroCobranca; }
    	}
    	
    	
    	private string _municipioCobranca = string.Empty;

     	/// <summary>
    	/// MunicipioCobranca
    	/// </summary>
    	/// <value>The MunicipioCobranca.</value>
        public string MunicipioCobranca
        {
    		get { return _municipioCobranca; }
    	}
    	
    	
    	private string _ufcobranca = string.Empty;

     	/// <summary>
    	/// UFCobranca
    	/// </summary>
    	/// <value>The UFCobranca.</value>
        public string UFCobranca
        {
    		get { return _ufcobranca; }
    	}
    	
    	
    	private string _contatoCobranca = string.Empty;

     	/// <summary>
    	/// ContatoCobranca
    	/// </summary>
    	/// <value>The ContatoCobranca.</value>
        public string ContatoCobranca
        {
    		get { return _contatoCobranca; }
    	}
    	
    	
    	private string _cargoContatoCobranca = string.Empty;

     	/// <summary>
    	/// CargoContatoCobranca
    	/// </summary>
    	/// <value>The CargoContatoCobranca.</value>
        public string CargoContatoCobranca
        {
    		get { return _cargoContatoCobranca; }
    	}
    	
    	
    	/// <summary>
    	/// The *Cobranca phone triples feed TelefoneCobrancaCompleto1 to 3 through the same
    	/// FormatarTelefone rule that the main phones use.
    	/// </summary>
    	private Guid _telefone1CobrancaTipo = Guid.Empty;
    	
     	/// <summary>
    	/// Telefone1CobrancaTipo
    	/// </summary>
    	/// <value>The Telefone1CobrancaTipo.</value>
        public Guid Telefone1CobrancaTipo
        {
    		get { return _telefone1CobrancaTipo; }
    	}
    	
    	
    	private string _telefone1CobrancaDDD = string.Empty;

     	/// <summary>
    	/// Telefone1CobrancaDDD
    	/// </summary>
    	/// <value>The Telefone1CobrancaDDD.</value>
        public string Telefone1CobrancaDDD
        {
    		get { return _telefone1CobrancaDDD; }
    	}
    	
    	
    	private string _telefone1Cobranca = string.Empty;

     	/// <summary>
    	/// Telefone1Cobranca
    	/// </summary>
    	/// <value>The Telefone1Cobranca.</value>
        public string Telefone1Cobranca
        {
    		get { return _telefone1Cobranca; }
    	}
    	
    	
    	private Guid _telefone2CobrancaTipo = Guid.Empty;
    	
     	/// <summary>
    	/// Telefone2CobrancaTipo
    	/// </summary>
    	/// <value>The Telefone2CobrancaTipo.</value>
        public Guid Telefone2CobrancaTipo
        {
    		get { return _telefone2CobrancaTipo; }
    	}
    	
    	
    	private string _telefone2CobrancaDDD = string.Empty;

     	/// <summary>
    	/// Telefone2CobrancaDDD
    	/// </summary>
    	/// <value>The Telefone2CobrancaDDD.</value>
        public string Telefone2CobrancaDDD
        {
    		get { return _telefone2CobrancaDDD; }
    	}
    	
    	
    	private string _telefone2Cobranca = string.Empty;

     	/// <summary>
    	/// Telefone2Cobranca
    	/// </summary>
    	/// <value>The Telefone2Cobranca.</value>
        public string Telefone2Cobranca
        {
    		get { return _telefone2Cobranca; }
    	}
    	
    	
    	private Guid _telefone3CobrancaTipo = Guid.Empty;
    	
     	/// <summary>
    	/// Telefone3CobrancaTipo
    	/// </summary>
    	/// <value>The Telefone3CobrancaTipo.</value>
        public Guid Telefone3CobrancaTipo
        {
    		get { return _telefone3CobrancaTipo; }
    	}
    	
    	
    	private string _telefone3CobrancaDDD = string.Empty;

     	/// <summary>
    	/// Telefone3CobrancaDDD
    	/// </summary>
    	/// <value>The Telefone3CobrancaDDD.</value>
        public string Telefone3CobrancaDDD
        {
    		get { return _telefone3CobrancaDDD; }
    	}
    	
    	
    	private string _telefone3Cobranca = string.Empty;

     	/// <summary>
    	/// Telefone3Cobranca
    	/// </summary>
    	/// <value>The Telefone3Cobranca.</value>
        public string Telefone3Cobranca
        {
    		get { return _telefone3Cobranca; }
    	}
    	
    	
    	private string _radioCobranca = string.Empty;

     	/// <summary>
    	/// RadioCobranca
    	/// </summary>
    	/// <value>The RadioCobranca.</value>
        public string RadioCobranca
        {
    		get { return _radioCobranca; }
    	}
    	
    	
    	/// <summary>
    	/// Used by EmailParaNfse only when _email is empty; its semicolon-separated text is then
    	/// cut to the first entry.
    	/// </summary>
    	private string _emailCobranca = string.Empty;

     	/// <summary>
    	/// EmailCobranca
    	/// </summary>
    	/// <value>The EmailCobranca.</value>
        public string EmailCobranca
        {
    		get { return _emailCobranca; }
    	}
    	
    	
    	/// <summary>
    	/// Ativo, MatrizFilial and Leasing are read with GetBoolean and start as false.
    	/// </summary>
    	private bool _ativo = false;

     	/// <summary>
    	/// Ativo
    	/// </summary>
    	/// <value>The Ativo.</value>
        public bool Ativo
        {
    		get { return _ativo; }
    	}
    	

    	private bool _matrizFilial = false;

    	/// <summary>
    	/// MatrizFilial
    	/// </summary>
    	/// <value>The MatrizFilial.</value>
    	public bool MatrizFilial
    	{
    		get { return _matrizFilial; }
    	}
    	

    	private string _observacoes = string.Empty;

     	/// <summary>
    	/// Observacoes
    	/// </summary>
    	/// <value>The Observacoes.</value>
        public string Observacoes
        {
    		get { return _observacoes; }
    	}
    	
    	
    	/// <summary>
    	/// Has no initializer, so it is null until FetchObject runs. The property returns this same
    	/// array instance, so a caller that writes into it changes what this object holds.
    	/// </summary>
    	private byte[] _registroVersao;
    	
     	/// <summary>
    	/// RegistroVersao
    	/// </summary>
    	/// <value>The RegistroVersao.</value>
        public byte[] RegistroVersao
        {
    		get { return _registroVersao; }
    	}
    	
    	
    	private bool _leasing = false;

     	/// <summary>
    	/// Leasing
    	/// </summary>
    	/// <value>The Leasing.</value>
        public bool Leasing
        {
    		get { return _leasing; }
    	}
    	
    	
    	private string _nomeReferencia = string.Empty;

     	/// <summary>
    	/// NomeReferencia
    	/// </summary>
    	/// <value>The NomeReferencia.</value>
        public string NomeReferencia
        {
    		get { return _nomeReferencia; }
    	}
    	
    	/// <summary>
    	/// Created with emptyIsMin true, so an empty date reads as DateTime.MinValue through Date.
    	/// FetchObject passes this same EmptyIsMin flag when it replaces the field, so the rule
    	/// survives the fetch.
    	/// </summary>
    	private SmartDate _ultimaAlteracaoDataHora = new SmartDate(true);

    	/// <summary>
		/// Gets the UltimaAlteracaoDataHora.
    	/// </summary>
    	/// <value>The UltimaAlteracaoDataHora.</value>
        public DateTime UltimaAlteracaoDataHora
		{
    		get { return _ultimaAlteracaoDataHora.Date; }
    	}

    	/// <summary>
		/// Gets the UltimaAlteracaoDataHora String.
    	/// </summary>
    	/// <value>The UltimaAlteracaoDataHora String.</value>
        public string UltimaAlteracaoDataHoraString
		{
    		// Text gives the SmartDate's string form, which is an empty string for an empty date
    		// rather than the MinValue date.
    		get { return _ultimaAlteracaoDataHora.Text; }
    	}
    	
    	
    	private string _ultimaAlteracaoUsuario = string.Empty;

     	/// <summary>
    	/// UltimaAlteracaoUsuario
    	/// </summary>
    	/// <value>The UltimaAlteracaoUsuario.</value>
        public string UltimaAlteracaoUsuario
        {
    		get { return _ultimaAlteracaoUsuario; }
    	}

    	/// <summary>
    	/// Same SmartDate setup as _ultimaAlteracaoDataHora: an empty date reads as MinValue
    	/// through EntradaDataHora and as empty text through EntradaDataHoraString.
    	/// </summary>
    	private SmartDate _entradaDataHora = new SmartDate(true);

    	/// <summary>
		/// Gets the EntradaDataHora.
    	/// </summary>
    	/// <value>The EntradaDataHora.</value>
        public DateTime EntradaDataHora
		{
    		get { return _entradaDataHora.Date; }
    	}

    	/// <summary>
		/// Gets the EntradaDataHora String.
    	/// </summary>
    	/// <value>The EntradaDataHora String.</value>
        public string EntradaDataHoraString
		{
    		get { return _entradaDataHora.Text; }
    	}
    	
    	
    	private string _entradaUsuario = string.Empty;

     	/// <summary>
    	/// EntradaUsuario
    	/// </summary>
    	/// <value>The EntradaUsuario.</value>
        public string EntradaUsuario
        {
    		get { return _entradaUsuario; }
    	}

        #endregion

        #region Business Methods

        /// <summary>
        /// Builds "CPF_CNPJ - name". For example, _cpf_CNPJ "123" with NomeFantasia "Loja" gives
        /// "123 - Loja". When NomeFantasia is null or empty it falls back to Nome_RazaoSocial. An
        /// empty _cpf_CNPJ still leaves the leading " - ".
        /// </summary>
        public string CpfCnpjNomeRazaoSocial
        {
            get
            {
                if (!string.IsNullOrEmpty(_nomeFantasia))
                {
                    return string.Format("{0} - {1}", _cpf_CNPJ, _nomeFantasia);
                }
                return string.Format("{0} - {1}", _cpf_CNPJ, _nome_RazaoSocial);
            }
        }

        /// <summary>
        /// Joins the logradouro and the number: "Rua A" and "10" give "Rua A, 10". An empty number
        /// leaves just the logradouro, and an empty logradouro with a number gives ", 10".
        /// </summary>
        public string Endereco
        {
            get
            {
                string end = _logradouro;
                // Checks the Numero property, which returns _numero, so the test and the appended
                // value always agree.
                if (Numero != string.Empty)
                {
                    end = end + ", " + _numero;
                }
                return end;
            }
        }

        /// <summary>
        /// The six phone properties differ only in which DDD and number fields they pass to
        /// FormatarTelefone.
        /// </summary>
        public string TelefoneCompleto1
        {
            get { return FormatarTelefone(_telefone1DDD, _telefone1); }
        }

        public string TelefoneCompleto2
        {
            get { return FormatarTelefone(_telefone2DDD, _telefone2); }
        }

        public string TelefoneCompleto3
        {
            get { return FormatarTelefone(_telefone3DDD, _telefone3); }
        }

        public string TelefoneCobrancaCompleto1
        {
            get { return FormatarTelefone(_telefone1CobrancaDDD, _telefone1Cobranca); }
        }

        public string TelefoneCobrancaCompleto2
        {
            get { return FormatarTelefone(_telefone2CobrancaDDD, _telefone2Cobranca); }
        }

        public string TelefoneCobrancaCompleto3
        {
            get { return FormatarTelefone(_telefone3CobrancaDDD, _telefone3Cobranca); }
        }

        /// <summary>
        /// Shared formatter for all six phone properties; it is static because it uses only its
        /// arguments.
        /// </summary>
        private static string FormatarTelefone(string ddd, string telefone)
        {
            // An empty number gives an empty result even when a DDD is stored, so a blank phone
            // slot shows nothing.
            if (telefone == string.Empty)
            {
                return string.Empty;
            }
            // "11" and "1234-5678" give "(11) 1234-5678". The DDD is not checked, so an empty DDD
            // gives "() 1234-5678".
            return string.Format("({0}) {1}", ddd, telefone);
        }

        #endregion

        #region Factory Methods
        
        /// <summary>
        /// Supplies _id to the CSLA base class as the identity value for this object.
        /// </summary>
        protected override object GetIdValue()
        {
         	return _id;
        }
	    
        /// <summary>
        /// Only creation path used by the list. ContatoDadoFiscalViewListInfo.ExecuteFetch calls it
        /// once per row while the reader is positioned on that row, and the new object reads its
        /// columns at once.
        /// </summary>
        internal static ContatoDadoFiscalViewChildInfo Get(Csla.Data.SafeDataReader dr)
        { 
            return new ContatoDadoFiscalViewChildInfo(dr); 
        }
	
        /// <summary>
        /// Private, so instances come only from Get with a reader; there is no parameterless
        /// constructor.
        /// </summary>
        private ContatoDadoFiscalViewChildInfo(Csla.Data.SafeDataReader dr) 
        { 
            Fetch(dr); 
        }
		
        /// <summary>
        /// Runs FetchObject before FetchChildren, so the scalar fields are set before any child
        /// loading. FetchChildren has no body, so only FetchObject has any effect.
        /// </summary>
        private void Fetch(Csla.Data.SafeDataReader dr)
        {
            FetchObject(dr);
            FetchChildren(dr);
        }
    	
        /// <summary>
        /// Copies each column by name into its field. Any failure, such as a missing column name or
        /// a value of the wrong type, is caught and rethrown as Csla.DataReaderException wrapping
        /// the original exception, so the constructor, and therefore Get, fails.
        /// </summary>
        private void FetchObject(Csla.Data.SafeDataReader dr)
        {
            try
            {
                // The SafeDataReader typed getters substitute defaults for database nulls, such as
                // Guid.Empty, 0, false or an empty string, so these fields are not left null by a
                // null column.
                _id = dr.GetGuid("Id");
                _municipioCodigoIBGE = dr.GetInt32("MunicipioCodigoIBGE");
                _retemIR = dr.GetBoolean("RetemIR");
                _retemPCC = dr.GetBoolean("RetemPCC");
                _retemISS = dr.GetBoolean("RetemISS");
                _prazoFaturamento = dr.GetInt32("PrazoFaturamento");
                _principal_GrupoGerencialId = dr.GetGuid("Principal_GrupoGerencialId");
                _cpf_CNPJ = dr.GetString("CPF_CNPJ");
                _nome_RazaoSocial = dr.GetString("Nome_RazaoSocial");
                _nomeFantasia = dr.GetString("NomeFantasia");
                _situacao = dr.GetString("Situacao");
                _contatoTipo = dr.GetGuid("ContatoTipo");
                _documentoTipo = dr.GetString("DocumentoTipo");
                _documentoNumero = dr.GetString("DocumentoNumero");
                _inscricaoEstadual = dr.GetString("InscricaoEstadual");
                _inscricaoMunicipal = dr.GetString("InscricaoMunicipal");
                _cep = dr.GetString("CEP");
                _logradouro = dr.GetString("Logradouro");
                _numero = dr.GetString("Numero");
                _complemento = dr.GetString("Complemento");
                _bairro = dr.GetString("Bairro");
                _municipio = dr.GetString("Municipio");
                _uf = dr.GetString("UF");
                _contatoNome = dr.GetString("ContatoNome");
                _cargoContato = dr.GetString("CargoContato");
                _telefone1Tipo = dr.GetGuid("Telefone1Tipo");
                _telefone1DDD = dr.GetString("Telefone1DDD");
                _telefone1 = dr.GetString("Telefone1");
                _telefone2Tipo = dr.GetGuid("Telefone2Tipo");
                _telefone2DDD = dr.GetString("Telefone2DDD");
                _telefone2 = dr.GetString("Telefone2");
                _telefone3Tipo = dr.GetGuid("Telefone3Tipo");
                _telefone3DDD = dr.GetString("Telefone3DDD");
                _telefone3 = dr.GetString("Telefone3");
                _radio = dr.GetString("Radio");
                _email = dr.GetString("Email");
                _site = dr.GetString("Site");
                _cepcobranca = dr.GetString("CEPCobranca");
                _logradouroCobranca = dr.GetString("LogradouroCobranca");
                _numeroCobranca = dr.GetString("NumeroCobranca");
                _complementoCobranca = dr.GetString("ComplementoCobranca");
                _bairroCobranca = dr.GetString("BairroCobranca");
                _municipioCobranca = dr.GetString("MunicipioCobranca");
                _ufcobranca = dr.GetString("UFCobranca");
                _contatoCobranca = dr.GetString("ContatoCobranca");
                _cargoContatoCobranca = dr.GetString("CargoContatoCobranca");
                _telefone1CobrancaTipo = dr.GetGuid("Telefone1CobrancaTipo");
                _telefone1CobrancaDDD = dr.GetString("Telefone1CobrancaDDD");
                _telefone1Cobranca = dr.GetString("Telefone1Cobranca");
                _telefone2CobrancaTipo = dr.GetGuid("Telefone2CobrancaTipo");
                _telefone2CobrancaDDD = dr.GetString("Telefone2CobrancaDDD");
                _telefone2Cobranca = dr.GetString("Telefone2Cobranca");
                _telefone3CobrancaTipo = dr.GetGuid("Telefone3CobrancaTipo");
                _telefone3CobrancaDDD = dr.GetString("Telefone3CobrancaDDD");
                _telefone3Cobranca = dr.GetString("Telefone3Cobranca");
                _radioCobranca = dr.GetString("RadioCobranca");
                _emailCobranca = dr.GetString("EmailCobranca");
                _ativo = dr.GetBoolean("Ativo");
                _matrizFilial = dr.GetBoolean("MatrizFilial");
                _observacoes = dr.GetString("Observacoes");
                // The only column taken from the reader indexer and cast to byte[] instead of
                // through a typed getter.
                _registroVersao = (byte[])dr["RegistroVersao"];
                _leasing = dr.GetBoolean("Leasing");
                _nomeReferencia = dr.GetString("NomeReferencia");
                // Passes the field's current EmptyIsMin (true from its initializer) and
                // DateTimeKind.Local, so the fetched date keeps the MinValue rule and is marked as
                // local time.
                _ultimaAlteracaoDataHora = dr.GetSmartDate("UltimaAlteracaoDataHora", _ultimaAlteracaoDataHora.EmptyIsMin, DateTimeKind.Local); 
                _ultimaAlteracaoUsuario = dr.GetString("UltimaAlteracaoUsuario");
                _entradaDataHora = dr.GetSmartDate("EntradaDataHora", _entradaDataHora.EmptyIsMin, DateTimeKind.Local); 
                _entradaUsuario = dr.GetString("EntradaUsuario");
            }
            catch (Exception ex)
            {
                throw new Csla.DataReaderException(ex);
            }
        }

        /// <summary>
        /// Empty hook called after FetchObject; this object has no child collections to load.
        /// </summary>
        private void FetchChildren(Csla.Data.SafeDataReader dr)
        {
        }
        #endregion
    }
}
