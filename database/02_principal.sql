-- The tables of PrincipalLibrary that FiscalLibrary reads: organisational units, contacts, the units' CNAEs
-- with their municipal services, and their additional NFS-e descriptions.
CREATE TABLE Principal_UnidadesOrganizacionais (
  Id CHAR(36) NOT NULL PRIMARY KEY,
  NomeFantasia VARCHAR(100) NOT NULL DEFAULT '',
  NomeRazaoSocial VARCHAR(100) NOT NULL DEFAULT '',
  CpfCnpj VARCHAR(18) NOT NULL DEFAULT '',
  Logradouro VARCHAR(72) NOT NULL DEFAULT '',
  Numero VARCHAR(50) NOT NULL DEFAULT '',
  Complemento VARCHAR(72) NOT NULL DEFAULT '',
  Bairro VARCHAR(72) NOT NULL DEFAULT '',
  Municipio VARCHAR(72) NOT NULL DEFAULT '',
  Uf VARCHAR(2) NOT NULL DEFAULT '',
  Cep VARCHAR(9) NOT NULL DEFAULT '',
  Email VARCHAR(255) NOT NULL DEFAULT '',
  Telefone1DDD VARCHAR(3) NOT NULL DEFAULT '',
  Telefone1 VARCHAR(10) NOT NULL DEFAULT ''
);

CREATE TABLE Principal_Contatos (
  Id CHAR(36) NOT NULL PRIMARY KEY,
  Principal_GrupoGerencialId CHAR(36) NULL,
  ContatoTipo CHAR(36) NULL,
  Telefone1Tipo CHAR(36) NULL,
  Telefone2Tipo CHAR(36) NULL,
  Telefone3Tipo CHAR(36) NULL,
  Telefone1CobrancaTipo CHAR(36) NULL,
  Telefone2CobrancaTipo CHAR(36) NULL,
  Telefone3CobrancaTipo CHAR(36) NULL,
  CPF_CNPJ VARCHAR(255) NOT NULL DEFAULT '',
  Nome_RazaoSocial VARCHAR(255) NOT NULL DEFAULT '',
  NomeFantasia VARCHAR(255) NOT NULL DEFAULT '',
  Situacao VARCHAR(255) NOT NULL DEFAULT '',
  DocumentoTipo VARCHAR(255) NOT NULL DEFAULT '',
  DocumentoNumero VARCHAR(255) NOT NULL DEFAULT '',
  InscricaoEstadual VARCHAR(255) NOT NULL DEFAULT '',
  InscricaoMunicipal VARCHAR(255) NOT NULL DEFAULT '',
  CEP VARCHAR(255) NOT NULL DEFAULT '',
  Logradouro VARCHAR(255) NOT NULL DEFAULT '',
  Numero VARCHAR(255) NOT NULL DEFAULT '',
  Complemento VARCHAR(255) NOT NULL DEFAULT '',
  Bairro VARCHAR(255) NOT NULL DEFAULT '',
  Municipio VARCHAR(255) NOT NULL DEFAULT '',
  UF VARCHAR(255) NOT NULL DEFAULT '',
  ContatoNome VARCHAR(255) NOT NULL DEFAULT '',
  CargoContato VARCHAR(255) NOT NULL DEFAULT '',
  Telefone1DDD VARCHAR(255) NOT NULL DEFAULT '',
  Telefone1 VARCHAR(255) NOT NULL DEFAULT '',
  Telefone2DDD VARCHAR(255) NOT NULL DEFAULT '',
  Telefone2 VARCHAR(255) NOT NULL DEFAULT '',
  Telefone3DDD VARCHAR(255) NOT NULL DEFAULT '',
  Telefone3 VARCHAR(255) NOT NULL DEFAULT '',
  Radio VARCHAR(255) NOT NULL DEFAULT '',
  Email VARCHAR(255) NOT NULL DEFAULT '',
  Site VARCHAR(255) NOT NULL DEFAULT '',
  CEPCobranca VARCHAR(255) NOT NULL DEFAULT '',
  LogradouroCobranca VARCHAR(255) NOT NULL DEFAULT '',
  NumeroCobranca VARCHAR(255) NOT NULL DEFAULT '',
  ComplementoCobranca VARCHAR(255) NOT NULL DEFAULT '',
  BairroCobranca VARCHAR(255) NOT NULL DEFAULT '',
  MunicipioCobranca VARCHAR(255) NOT NULL DEFAULT '',
  UFCobranca VARCHAR(255) NOT NULL DEFAULT '',
  ContatoCobranca VARCHAR(255) NOT NULL DEFAULT '',
  CargoContatoCobranca VARCHAR(255) NOT NULL DEFAULT '',
  Telefone1CobrancaDDD VARCHAR(255) NOT NULL DEFAULT '',
  Telefone1Cobranca VARCHAR(255) NOT NULL DEFAULT '',
  Telefone2CobrancaDDD VARCHAR(255) NOT NULL DEFAULT '',
  Telefone2Cobranca VARCHAR(255) NOT NULL DEFAULT '',
  Telefone3CobrancaDDD VARCHAR(255) NOT NULL DEFAULT '',
  Telefone3Cobranca VARCHAR(255) NOT NULL DEFAULT '',
  RadioCobranca VARCHAR(255) NOT NULL DEFAULT '',
  EmailCobranca VARCHAR(255) NOT NULL DEFAULT '',
  Observacoes VARCHAR(1000) NOT NULL DEFAULT '',
  NomeReferencia VARCHAR(255) NOT NULL DEFAULT '',
  UltimaAlteracaoUsuario VARCHAR(255) NOT NULL DEFAULT '',
  EntradaUsuario VARCHAR(255) NOT NULL DEFAULT '',
  Ativo BOOLEAN NOT NULL DEFAULT 1,
  MatrizFilial BOOLEAN NOT NULL DEFAULT 0,
  Leasing BOOLEAN NOT NULL DEFAULT 0,
  UltimaAlteracaoDataHora DATETIME NULL,
  EntradaDataHora DATETIME NULL,
  RegistroVersao BINARY(8) NOT NULL DEFAULT 0x0000000000000001
);

CREATE TABLE Principal_EmpresasCnaes (
  Id CHAR(36) NOT NULL PRIMARY KEY,
  Principal_UnidadesOrganizacionaisId CHAR(36) NOT NULL,
  CodigoCnae INT NOT NULL,
  CodigoCnaeDescricao VARCHAR(300) NOT NULL DEFAULT '',
  CONSTRAINT FK_Principal_EmpresasCnaes_Principal_UnidadesOrganizacionais FOREIGN KEY (Principal_UnidadesOrganizacionaisId) REFERENCES Principal_UnidadesOrganizacionais (Id)
);

CREATE TABLE Principal_EmpresasCnaesServicos (
  Id CHAR(36) NOT NULL PRIMARY KEY,
  EmpresaCnaeId CHAR(36) NOT NULL,
  Codigo VARCHAR(30) NOT NULL,
  Descricao VARCHAR(300) NOT NULL DEFAULT '',
  ItemListaServico VARCHAR(5) NOT NULL DEFAULT '',
  DescricaoSubItem VARCHAR(300) NOT NULL DEFAULT '',
  Aliquota DECIMAL(7,4) NOT NULL DEFAULT 0,
  RetemPCC BOOLEAN NOT NULL DEFAULT 0,
  RetemIR BOOLEAN NOT NULL DEFAULT 0,
  CONSTRAINT FK_Principal_EmpresasCnaesServicos_Principal_EmpresasCnaes FOREIGN KEY (EmpresaCnaeId) REFERENCES Principal_EmpresasCnaes (Id)
);

CREATE TABLE Principal_DescricoesAdicionais (
  Id CHAR(36) NOT NULL PRIMARY KEY,
  Principal_UnidadesOrganizacionaisId CHAR(36) NOT NULL,
  Ordem INT NOT NULL DEFAULT 0,
  Ativo BOOLEAN NOT NULL DEFAULT 1,
  Condicao VARCHAR(1000) NOT NULL DEFAULT '',
  Descricao VARCHAR(2000) NOT NULL DEFAULT '',
  CONSTRAINT FK_Principal_DescricoesAdicionais_Principal_UO FOREIGN KEY (Principal_UnidadesOrganizacionaisId) REFERENCES Principal_UnidadesOrganizacionais (Id)
);

DELIMITER //
CREATE PROCEDURE Principal_UnidadesOrganizacionais_Get(IN p_Id CHAR(36))
BEGIN
  SELECT * FROM Principal_UnidadesOrganizacionais WHERE Id = p_Id;
END //

-- By CPF/CNPJ digits, whatever mask the stored value has.
CREATE PROCEDURE Principal_Contatos_GetByCpfCnpj(IN p_CpfCnpj VARCHAR(18))
BEGIN
  SELECT * FROM Principal_Contatos
  WHERE REPLACE(REPLACE(REPLACE(CPF_CNPJ, '.', ''), '-', ''), '/', '') = p_CpfCnpj
  LIMIT 1;
END //

CREATE PROCEDURE Principal_EmpresasCnaes_GetByCodigoCnae(IN p_CodigoCnae INT, IN p_UnidadeId CHAR(36))
BEGIN
  SELECT * FROM Principal_EmpresasCnaes WHERE CodigoCnae = p_CodigoCnae AND Principal_UnidadesOrganizacionaisId = p_UnidadeId;
END //

CREATE PROCEDURE Principal_EmpresasCnaesServicos_GetByCnaeServico(IN p_EmpresaCnaeId CHAR(36), IN p_Codigo VARCHAR(30))
BEGIN
  SELECT * FROM Principal_EmpresasCnaesServicos WHERE EmpresaCnaeId = p_EmpresaCnaeId AND Codigo = p_Codigo;
END //

CREATE PROCEDURE Principal_DescricoesAdicionais_GetAtivas(IN p_UnidadeId CHAR(36))
BEGIN
  SELECT * FROM Principal_DescricoesAdicionais WHERE Principal_UnidadesOrganizacionaisId = p_UnidadeId AND Ativo = 1 ORDER BY Ordem;
END //
DELIMITER ;
