-- RPS series (FiscalLibrary.NotaFiscal.Series) and RPS verification codes (FiscalLibrary.NotaFiscal.CodigoVerificacao).
CREATE TABLE Nfse_Series (
  Id CHAR(36) NOT NULL PRIMARY KEY,
  Principal_UnidadesOrganizacionaisId CHAR(36) NOT NULL,
  NomeSerie VARCHAR(5) NOT NULL,
  Descricao VARCHAR(255) NOT NULL DEFAULT '',
  Ativo BOOLEAN NOT NULL DEFAULT 1,
  CONSTRAINT FK_Principal_UnidadesOrganizacionais_Nfse_Series FOREIGN KEY (Principal_UnidadesOrganizacionaisId) REFERENCES Principal_UnidadesOrganizacionais (Id)
);

CREATE VIEW Fiscal_Series_View AS
  SELECT Id, Principal_UnidadesOrganizacionaisId, NomeSerie, Descricao, Ativo FROM Nfse_Series;

CREATE TABLE Fiscal_RpsCodigoVerificacao (
  RpsNumero INT NOT NULL,
  RpsSerieId CHAR(36) NOT NULL,
  CodigoVerificacao VARCHAR(50) NOT NULL,
  UNIQUE KEY IX_Fiscal_RpsCodigoVerificacao_RpsNumero_RpsSerieId (RpsNumero, RpsSerieId)
);

CREATE VIEW Fiscal_RpsCodigoVerificacao_View AS
  SELECT RpsNumero, RpsSerieId, CodigoVerificacao FROM Fiscal_RpsCodigoVerificacao;

DELIMITER //
CREATE PROCEDURE Fiscal_Series_Get(IN p_Id CHAR(36))
BEGIN
  SELECT * FROM Nfse_Series WHERE Id = p_Id;
END //

CREATE PROCEDURE Fiscal_Series_Add(IN p_Id CHAR(36), IN p_Principal_UnidadesOrganizacionaisId CHAR(36), IN p_NomeSerie VARCHAR(5),
  IN p_Descricao VARCHAR(255), IN p_Ativo BOOLEAN)
BEGIN
  INSERT INTO Nfse_Series (Id, Principal_UnidadesOrganizacionaisId, NomeSerie, Descricao, Ativo)
  VALUES (p_Id, p_Principal_UnidadesOrganizacionaisId, p_NomeSerie, p_Descricao, p_Ativo);
END //

CREATE PROCEDURE Fiscal_Series_Update(IN p_Id CHAR(36), IN p_Principal_UnidadesOrganizacionaisId CHAR(36), IN p_NomeSerie VARCHAR(5),
  IN p_Descricao VARCHAR(255), IN p_Ativo BOOLEAN)
BEGIN
  UPDATE Nfse_Series SET Principal_UnidadesOrganizacionaisId = p_Principal_UnidadesOrganizacionaisId, NomeSerie = p_NomeSerie,
    Descricao = p_Descricao, Ativo = p_Ativo
  WHERE Id = p_Id;
END //

-- A unit keeps at least one series.
CREATE PROCEDURE Fiscal_Series_Delete(IN p_Id CHAR(36))
BEGIN
  IF (SELECT COUNT(*) FROM Nfse_Series s JOIN Nfse_Series o ON o.Principal_UnidadesOrganizacionaisId = s.Principal_UnidadesOrganizacionaisId
      WHERE s.Id = p_Id) = 1 THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'ErroExcluirUltimoRegistroUnidadeOrganizacional';
  END IF;
  DELETE FROM Nfse_Series WHERE Id = p_Id;
END //

CREATE PROCEDURE Fiscal_Series_GetList_Value(IN p_Principal_UnidadesOrganizacionaisId CHAR(36))
BEGIN
  SELECT Id, NomeSerie, Ativo FROM Nfse_Series WHERE Principal_UnidadesOrganizacionaisId = p_Principal_UnidadesOrganizacionaisId ORDER BY NomeSerie;
END //

CREATE PROCEDURE Fiscal_RpsCodigoVerificacao_Get(IN p_RpsNumero INT, IN p_RpsSerieId CHAR(36))
BEGIN
  SELECT * FROM Fiscal_RpsCodigoVerificacao WHERE RpsNumero = p_RpsNumero AND RpsSerieId = p_RpsSerieId;
END //

CREATE PROCEDURE Fiscal_RpsCodigoVerificacao_Add(IN p_RpsNumero INT, IN p_RpsSerieId CHAR(36), IN p_CodigoVerificacao VARCHAR(50))
BEGIN
  INSERT INTO Fiscal_RpsCodigoVerificacao (RpsNumero, RpsSerieId, CodigoVerificacao) VALUES (p_RpsNumero, p_RpsSerieId, p_CodigoVerificacao);
END //

CREATE PROCEDURE Fiscal_RpsCodigoVerificacao_Update(IN p_RpsNumero INT, IN p_RpsSerieId CHAR(36), IN p_CodigoVerificacao VARCHAR(50))
BEGIN
  UPDATE Fiscal_RpsCodigoVerificacao SET CodigoVerificacao = p_CodigoVerificacao WHERE RpsNumero = p_RpsNumero AND RpsSerieId = p_RpsSerieId;
END //

CREATE PROCEDURE Fiscal_RpsCodigoVerificacao_Delete(IN p_RpsNumero INT, IN p_RpsSerieId CHAR(36))
BEGIN
  DELETE FROM Fiscal_RpsCodigoVerificacao WHERE RpsNumero = p_RpsNumero AND RpsSerieId = p_RpsSerieId;
END //
DELIMITER ;
