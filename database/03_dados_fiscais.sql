-- The fiscal data of organisational units and of contacts (FiscalLibrary.UnidadesOrganizacionaisDadosFiscais,
-- FiscalLibrary.ContatosDadosFiscais).
CREATE TABLE Financeiro_UnidadesOrganizacionaisDadosFiscais (
  Principal_UnidadeOrganizacionalId CHAR(36) NOT NULL PRIMARY KEY,
  MunicipioCodigoIBGE INT NOT NULL,
  AliquotaPIS DOUBLE NOT NULL,
  AliquotaCOFINS DOUBLE NOT NULL,
  AliquotaCS DOUBLE NOT NULL,
  AliquotaIR DOUBLE NOT NULL,
  CodigoRegimeEspecialTributacao TINYINT UNSIGNED NOT NULL,
  OptanteSimplesNacional BOOLEAN NOT NULL,
  IncentivadorCultural BOOLEAN NOT NULL,
  CodigoNaturezaOperacaoPrincipal INT NOT NULL,
  SerieRPS VARCHAR(5) NOT NULL,
  CnaeId CHAR(36) NULL,
  CnaeServicoId CHAR(36) NULL,
  PadraoNfse VARCHAR(20) NOT NULL,
  EmiteNfse BOOLEAN NOT NULL,
  NfseConfigurada BOOLEAN NOT NULL,
  TomadorOutroMunicipioRetemISS BOOLEAN NOT NULL,
  TomadorDoMunicipioRetemISS BOOLEAN NOT NULL,
  PessoaFisicaRetemISS BOOLEAN NOT NULL,
  PrazoFaturamentoPadrao INT NOT NULL,
  IssNaoTributavel BOOLEAN NOT NULL,
  Nfse_SerieId CHAR(36) NULL,
  RetemIRAcumulativo BOOLEAN NOT NULL,
  UsuarioWebserviceMunicipio VARCHAR(255) NOT NULL,
  SenhaWebserviceMunicipio VARCHAR(255) NOT NULL,
  ControlarSequencialRPS BOOLEAN NOT NULL,
  CONSTRAINT FK_Financeiro_UnidadesOrganizacionaisDadosFiscais_Principal_UO FOREIGN KEY (Principal_UnidadeOrganizacionalId) REFERENCES Principal_UnidadesOrganizacionais (Id)
);

-- The unit's fiscal data with its CPF/CNPJ as digits.
CREATE VIEW Financeiro_UnidadesOrganizacionaisDadosFiscais_View AS
  SELECT d.*, REPLACE(REPLACE(REPLACE(u.CpfCnpj, '.', ''), '-', ''), '/', '') AS CpfCnpj
  FROM Financeiro_UnidadesOrganizacionaisDadosFiscais d
  JOIN Principal_UnidadesOrganizacionais u ON u.Id = d.Principal_UnidadeOrganizacionalId;

CREATE TABLE Financeiro_ContatosDadosFiscais (
  ContatoId CHAR(36) NOT NULL PRIMARY KEY,
  MunicipioCodigoIBGE INT NOT NULL,
  RetemIR BOOLEAN NOT NULL,
  RetemPCC BOOLEAN NOT NULL,
  RetemISS BOOLEAN NOT NULL,
  PrazoFaturamento INT NOT NULL,
  CONSTRAINT FK_Financeiro_ContatosDadosFiscais_Principal_Contatos FOREIGN KEY (ContatoId) REFERENCES Principal_Contatos (Id)
);

-- The contact with its fiscal data.
CREATE VIEW Financeiro_ContatosDadosFiscais_View AS
  SELECT c.*, f.MunicipioCodigoIBGE, f.RetemIR, f.RetemPCC, f.RetemISS, f.PrazoFaturamento
  FROM Principal_Contatos c
  JOIN Financeiro_ContatosDadosFiscais f ON f.ContatoId = c.Id;

DELIMITER //
CREATE PROCEDURE Financeiro_UnidadesOrganizacionaisDadosFiscais_Get(IN p_Principal_UnidadeOrganizacionalId CHAR(36))
BEGIN
  SELECT * FROM Financeiro_UnidadesOrganizacionaisDadosFiscais WHERE Principal_UnidadeOrganizacionalId = p_Principal_UnidadeOrganizacionalId;
END //

CREATE PROCEDURE Financeiro_UnidadesOrganizacionaisDadosFiscais_Add(
  IN p_Principal_UnidadeOrganizacionalId CHAR(36), IN p_MunicipioCodigoIBGE INT, IN p_AliquotaPIS DECIMAL(18,6),
  IN p_AliquotaCOFINS DECIMAL(18,6), IN p_AliquotaCS DECIMAL(18,6), IN p_AliquotaIR DECIMAL(18,6),
  IN p_CodigoRegimeEspecialTributacao TINYINT UNSIGNED, IN p_OptanteSimplesNacional BOOLEAN, IN p_IncentivadorCultural BOOLEAN,
  IN p_CodigoNaturezaOperacaoPrincipal INT, IN p_SerieRPS VARCHAR(5), IN p_CnaeId CHAR(36), IN p_CnaeServicoId CHAR(36),
  IN p_PadraoNfse VARCHAR(20), IN p_EmiteNfse BOOLEAN, IN p_NfseConfigurada BOOLEAN, IN p_TomadorOutroMunicipioRetemISS BOOLEAN,
  IN p_TomadorDoMunicipioRetemISS BOOLEAN, IN p_PessoaFisicaRetemISS BOOLEAN, IN p_PrazoFaturamentoPadrao INT,
  IN p_IssNaoTributavel BOOLEAN, IN p_Nfse_SerieId CHAR(36), IN p_RetemIRAcumulativo BOOLEAN,
  IN p_UsuarioWebserviceMunicipio VARCHAR(255), IN p_SenhaWebserviceMunicipio VARCHAR(255), IN p_ControlarSequencialRPS BOOLEAN)
BEGIN
  INSERT INTO Financeiro_UnidadesOrganizacionaisDadosFiscais VALUES (
    p_Principal_UnidadeOrganizacionalId, p_MunicipioCodigoIBGE, p_AliquotaPIS, p_AliquotaCOFINS, p_AliquotaCS, p_AliquotaIR,
    p_CodigoRegimeEspecialTributacao, p_OptanteSimplesNacional, p_IncentivadorCultural, p_CodigoNaturezaOperacaoPrincipal,
    p_SerieRPS, p_CnaeId, p_CnaeServicoId, p_PadraoNfse, p_EmiteNfse, p_NfseConfigurada, p_TomadorOutroMunicipioRetemISS,
    p_TomadorDoMunicipioRetemISS, p_PessoaFisicaRetemISS, p_PrazoFaturamentoPadrao, p_IssNaoTributavel, p_Nfse_SerieId,
    p_RetemIRAcumulativo, p_UsuarioWebserviceMunicipio, p_SenhaWebserviceMunicipio, p_ControlarSequencialRPS);
END //

CREATE PROCEDURE Financeiro_UnidadesOrganizacionaisDadosFiscais_Update(
  IN p_Principal_UnidadeOrganizacionalId CHAR(36), IN p_MunicipioCodigoIBGE INT, IN p_AliquotaPIS DECIMAL(18,6),
  IN p_AliquotaCOFINS DECIMAL(18,6), IN p_AliquotaCS DECIMAL(18,6), IN p_AliquotaIR DECIMAL(18,6),
  IN p_CodigoRegimeEspecialTributacao TINYINT UNSIGNED, IN p_OptanteSimplesNacional BOOLEAN, IN p_IncentivadorCultural BOOLEAN,
  IN p_CodigoNaturezaOperacaoPrincipal INT, IN p_SerieRPS VARCHAR(5), IN p_CnaeId CHAR(36), IN p_CnaeServicoId CHAR(36),
  IN p_PadraoNfse VARCHAR(20), IN p_EmiteNfse BOOLEAN, IN p_NfseConfigurada BOOLEAN, IN p_TomadorOutroMunicipioRetemISS BOOLEAN,
  IN p_TomadorDoMunicipioRetemISS BOOLEAN, IN p_PessoaFisicaRetemISS BOOLEAN, IN p_PrazoFaturamentoPadrao INT,
  IN p_IssNaoTributavel BOOLEAN, IN p_Nfse_SerieId CHAR(36), IN p_RetemIRAcumulativo BOOLEAN,
  IN p_UsuarioWebserviceMunicipio VARCHAR(255), IN p_SenhaWebserviceMunicipio VARCHAR(255), IN p_ControlarSequencialRPS BOOLEAN)
BEGIN
  UPDATE Financeiro_UnidadesOrganizacionaisDadosFiscais SET
    MunicipioCodigoIBGE = p_MunicipioCodigoIBGE, AliquotaPIS = p_AliquotaPIS, AliquotaCOFINS = p_AliquotaCOFINS,
    AliquotaCS = p_AliquotaCS, AliquotaIR = p_AliquotaIR, CodigoRegimeEspecialTributacao = p_CodigoRegimeEspecialTributacao,
    OptanteSimplesNacional = p_OptanteSimplesNacional, IncentivadorCultural = p_IncentivadorCultural,
    CodigoNaturezaOperacaoPrincipal = p_CodigoNaturezaOperacaoPrincipal, SerieRPS = p_SerieRPS, CnaeId = p_CnaeId,
    CnaeServicoId = p_CnaeServicoId, PadraoNfse = p_PadraoNfse, EmiteNfse = p_EmiteNfse, NfseConfigurada = p_NfseConfigurada,
    TomadorOutroMunicipioRetemISS = p_TomadorOutroMunicipioRetemISS, TomadorDoMunicipioRetemISS = p_TomadorDoMunicipioRetemISS,
    PessoaFisicaRetemISS = p_PessoaFisicaRetemISS, PrazoFaturamentoPadrao = p_PrazoFaturamentoPadrao,
    IssNaoTributavel = p_IssNaoTributavel, Nfse_SerieId = p_Nfse_SerieId, RetemIRAcumulativo = p_RetemIRAcumulativo,
    UsuarioWebserviceMunicipio = p_UsuarioWebserviceMunicipio, SenhaWebserviceMunicipio = p_SenhaWebserviceMunicipio,
    ControlarSequencialRPS = p_ControlarSequencialRPS
  WHERE Principal_UnidadeOrganizacionalId = p_Principal_UnidadeOrganizacionalId;
END //

CREATE PROCEDURE Financeiro_UnidadesOrganizacionaisDadosFiscais_Delete(IN p_Principal_UnidadeOrganizacionalId CHAR(36))
BEGIN
  DELETE FROM Financeiro_UnidadesOrganizacionaisDadosFiscais WHERE Principal_UnidadeOrganizacionalId = p_Principal_UnidadeOrganizacionalId;
END //

CREATE PROCEDURE Financeiro_ContatosDadosFiscais_Get(IN p_ContatoId CHAR(36))
BEGIN
  SELECT * FROM Financeiro_ContatosDadosFiscais WHERE ContatoId = p_ContatoId;
END //

CREATE PROCEDURE Financeiro_ContatosDadosFiscais_Add(IN p_ContatoId CHAR(36), IN p_MunicipioCodigoIBGE INT, IN p_RetemIR BOOLEAN,
  IN p_RetemPCC BOOLEAN, IN p_RetemISS BOOLEAN, IN p_PrazoFaturamento INT)
BEGIN
  INSERT INTO Financeiro_ContatosDadosFiscais (ContatoId, MunicipioCodigoIBGE, RetemIR, RetemPCC, RetemISS, PrazoFaturamento)
  VALUES (p_ContatoId, p_MunicipioCodigoIBGE, p_RetemIR, p_RetemPCC, p_RetemISS, p_PrazoFaturamento);
END //

CREATE PROCEDURE Financeiro_ContatosDadosFiscais_Update(IN p_ContatoId CHAR(36), IN p_MunicipioCodigoIBGE INT, IN p_RetemIR BOOLEAN,
  IN p_RetemPCC BOOLEAN, IN p_RetemISS BOOLEAN, IN p_PrazoFaturamento INT)
BEGIN
  UPDATE Financeiro_ContatosDadosFiscais SET MunicipioCodigoIBGE = p_MunicipioCodigoIBGE, RetemIR = p_RetemIR,
    RetemPCC = p_RetemPCC, RetemISS = p_RetemISS, PrazoFaturamento = p_PrazoFaturamento
  WHERE ContatoId = p_ContatoId;
END //

CREATE PROCEDURE Financeiro_ContatosDadosFiscais_Delete(IN p_ContatoId CHAR(36))
BEGIN
  DELETE FROM Financeiro_ContatosDadosFiscais WHERE ContatoId = p_ContatoId;
END //
DELIMITER ;
