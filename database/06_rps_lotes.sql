-- RPS batches (FiscalLibrary.NotaFiscal.Lotes).
CREATE SEQUENCE Versoes;

CREATE TABLE Fiscal_RpsLotes (
  Id CHAR(36) NOT NULL PRIMARY KEY,
  UnidadeOrganizacionalId CHAR(36) NOT NULL,
  IdTag VARCHAR(255) NOT NULL DEFAULT '',
  Versao VARCHAR(10) NOT NULL,
  NumeroLote INT NOT NULL,
  PrestadorCnpj VARCHAR(18) NOT NULL,
  PrestadorInscricaoMunicipal VARCHAR(15) NOT NULL,
  QuantidadeRps INT NOT NULL DEFAULT 0,
  XmlEspelhoSolicitacao MEDIUMTEXT NOT NULL DEFAULT '',
  XmlEspelhoResposta MEDIUMTEXT NOT NULL DEFAULT '',
  ModoComunicacao CHAR(1) NOT NULL CHECK (ModoComunicacao IN ('A', 'S')),
  GeradoDataHora DATETIME NULL,
  ProcessadoDataHora DATETIME NULL,
  XmlMensagemRetorno MEDIUMTEXT NOT NULL DEFAULT '',
  ProtocoloNumero VARCHAR(500) NOT NULL DEFAULT '',
  StatusRegistro CHAR(1) NOT NULL CHECK (StatusRegistro IN ('P', 'G', 'E', 'A', 'R', 'C')),
  UNIQUE KEY IX_Fiscal_RpsLotes_UnidadeOrganizacionalId_NumeroLote (UnidadeOrganizacionalId, NumeroLote),
  CONSTRAINT FK_Fiscal_RpsLotes_Principal_UnidadesOrganizacionais FOREIGN KEY (UnidadeOrganizacionalId) REFERENCES Principal_UnidadesOrganizacionais (Id)
);

CREATE VIEW Fiscal_RpsLotes_View AS
  SELECT l.Id, l.UnidadeOrganizacionalId, l.IdTag, l.Versao, l.NumeroLote, l.PrestadorCnpj, l.PrestadorInscricaoMunicipal,
         l.QuantidadeRps, l.ModoComunicacao, l.GeradoDataHora, l.ProcessadoDataHora, l.XmlMensagemRetorno, l.ProtocoloNumero,
         l.StatusRegistro, COALESCE(u.NomeFantasia, '') AS NomeFantasia
  FROM Fiscal_RpsLotes l LEFT JOIN Principal_UnidadesOrganizacionais u ON u.Id = l.UnidadeOrganizacionalId;

DELIMITER //
CREATE PROCEDURE Fiscal_RpsLotes_Get(IN p_Id CHAR(36))
BEGIN
  SELECT * FROM Fiscal_RpsLotes WHERE Id = p_Id;
END //

-- The batch number is the unit's next one; the tag names it.
CREATE PROCEDURE Fiscal_RpsLotes_Add(IN p_Id CHAR(36), IN p_UnidadeOrganizacionalId CHAR(36), IN p_Versao VARCHAR(10),
  IN p_PrestadorCnpj VARCHAR(18), IN p_PrestadorInscricaoMunicipal VARCHAR(15), IN p_QuantidadeRps INT,
  IN p_XmlEspelhoSolicitacao MEDIUMTEXT, IN p_XmlEspelhoResposta MEDIUMTEXT, IN p_ModoComunicacao CHAR(1), IN p_GeradoDataHora DATETIME,
  IN p_ProcessadoDataHora DATETIME, IN p_XmlMensagemRetorno MEDIUMTEXT, IN p_ProtocoloNumero VARCHAR(500), IN p_StatusRegistro CHAR(1),
  OUT p_NewNumeroLote INT, OUT p_NewIdTag VARCHAR(255))
BEGIN
  SELECT COALESCE(MAX(NumeroLote), 0) + 1 INTO p_NewNumeroLote FROM Fiscal_RpsLotes WHERE UnidadeOrganizacionalId = p_UnidadeOrganizacionalId;
  SET p_NewIdTag = CONCAT('Lote', p_NewNumeroLote);
  INSERT INTO Fiscal_RpsLotes (Id, UnidadeOrganizacionalId, IdTag, Versao, NumeroLote, PrestadorCnpj, PrestadorInscricaoMunicipal,
    QuantidadeRps, XmlEspelhoSolicitacao, XmlEspelhoResposta, ModoComunicacao, GeradoDataHora, ProcessadoDataHora, XmlMensagemRetorno,
    ProtocoloNumero, StatusRegistro)
  VALUES (p_Id, p_UnidadeOrganizacionalId, p_NewIdTag, p_Versao, p_NewNumeroLote, p_PrestadorCnpj, p_PrestadorInscricaoMunicipal,
    p_QuantidadeRps, COALESCE(p_XmlEspelhoSolicitacao, ''), COALESCE(p_XmlEspelhoResposta, ''), p_ModoComunicacao, p_GeradoDataHora,
    p_ProcessadoDataHora, COALESCE(p_XmlMensagemRetorno, ''), COALESCE(p_ProtocoloNumero, ''), p_StatusRegistro);
END //

CREATE PROCEDURE Fiscal_RpsLotes_Update(IN p_Id CHAR(36), IN p_UnidadeOrganizacionalId CHAR(36), IN p_IdTag VARCHAR(255),
  IN p_Versao VARCHAR(10), IN p_NumeroLote INT, IN p_PrestadorCnpj VARCHAR(18), IN p_PrestadorInscricaoMunicipal VARCHAR(15),
  IN p_QuantidadeRps INT, IN p_XmlEspelhoSolicitacao MEDIUMTEXT, IN p_XmlEspelhoResposta MEDIUMTEXT, IN p_ModoComunicacao CHAR(1),
  IN p_GeradoDataHora DATETIME, IN p_ProcessadoDataHora DATETIME, IN p_XmlMensagemRetorno MEDIUMTEXT, IN p_ProtocoloNumero VARCHAR(500),
  IN p_StatusRegistro CHAR(1))
BEGIN
  UPDATE Fiscal_RpsLotes SET UnidadeOrganizacionalId = p_UnidadeOrganizacionalId, IdTag = p_IdTag, Versao = p_Versao,
    NumeroLote = p_NumeroLote, PrestadorCnpj = p_PrestadorCnpj, PrestadorInscricaoMunicipal = p_PrestadorInscricaoMunicipal,
    QuantidadeRps = p_QuantidadeRps, XmlEspelhoSolicitacao = COALESCE(p_XmlEspelhoSolicitacao, ''),
    XmlEspelhoResposta = COALESCE(p_XmlEspelhoResposta, ''), ModoComunicacao = p_ModoComunicacao, GeradoDataHora = p_GeradoDataHora,
    ProcessadoDataHora = p_ProcessadoDataHora, XmlMensagemRetorno = COALESCE(p_XmlMensagemRetorno, ''),
    ProtocoloNumero = COALESCE(p_ProtocoloNumero, ''), StatusRegistro = p_StatusRegistro
  WHERE Id = p_Id;
END //

-- The batch's notes leave it.
CREATE PROCEDURE Fiscal_RpsLotes_Delete(IN p_Id CHAR(36))
BEGIN
  UPDATE Fiscal_Nfse SET RpsLoteId = NULL WHERE RpsLoteId = p_Id;
  DELETE FROM Fiscal_RpsLotes WHERE Id = p_Id;
END //

CREATE PROCEDURE Fiscal_RpsLotes_GetXmlEspelho(IN p_Id CHAR(36))
BEGIN
  SELECT Id, XmlEspelhoSolicitacao, XmlEspelhoResposta FROM Fiscal_RpsLotes WHERE Id = p_Id;
END //
DELIMITER ;
