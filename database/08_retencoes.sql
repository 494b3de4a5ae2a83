-- Retention bases: the notes of the day whose IR a note accumulates (FiscalLibrary.NotaFiscal.Retencoes, RetencoesIRRF).
CREATE TABLE Nfse_BaseRetencoes (
  Id CHAR(36) NOT NULL PRIMARY KEY,
  NfseId CHAR(36) NOT NULL,
  NfseBaseId CHAR(36) NOT NULL,
  UNIQUE KEY IX_Nfse_BaseRetencoes_NfseId_NfseBaseId (NfseId, NfseBaseId),
  CONSTRAINT FK_Nfse_BaseRetencoes_Fiscal_Nfse FOREIGN KEY (NfseBaseId) REFERENCES Fiscal_Nfse (Id)
);

CREATE VIEW Fiscal_BaseRetencoes_View AS
  SELECT br.Id, br.NfseId, br.NfseBaseId, b.NfseNumero AS BaseNfseNumero, b.RpsSerie AS BaseRpsSerie, b.RpsNumero AS BaseRpsNumero,
         b.ValorServicos, b.ValorLiquidoNfse, b.ValorPis, b.ValorCofins, b.ValorCsll, b.ValorIr, b.PrestadorCnpj
  FROM Nfse_BaseRetencoes br JOIN Fiscal_Nfse b ON b.Id = br.NfseBaseId;

DELIMITER //
CREATE PROCEDURE Fiscal_BaseRetencoes_Get(IN p_Id CHAR(36))
BEGIN
  SELECT Id, NfseId, NfseBaseId FROM Nfse_BaseRetencoes WHERE Id = p_Id;
END //

CREATE PROCEDURE Fiscal_BaseRetencoes_Add(IN p_Id CHAR(36), IN p_NfseId CHAR(36), IN p_NfseBaseId CHAR(36))
BEGIN
  INSERT INTO Nfse_BaseRetencoes (Id, NfseId, NfseBaseId) VALUES (p_Id, p_NfseId, p_NfseBaseId);
END //

CREATE PROCEDURE Fiscal_BaseRetencoes_Update(IN p_Id CHAR(36), IN p_NfseId CHAR(36), IN p_NfseBaseId CHAR(36))
BEGIN
  UPDATE Nfse_BaseRetencoes SET NfseId = p_NfseId, NfseBaseId = p_NfseBaseId WHERE Id = p_Id;
END //

CREATE PROCEDURE Fiscal_BaseRetencoes_Delete(IN p_Id CHAR(36))
BEGIN
  DELETE FROM Nfse_BaseRetencoes WHERE Id = p_Id;
END //

CREATE PROCEDURE Fiscal_BaseRetencoes_DeleteAll(IN p_NfseId CHAR(36))
BEGIN
  DELETE FROM Nfse_BaseRetencoes WHERE NfseId = p_NfseId;
END //

-- The other notes issued the same day by the same issuer (CNPJ root) to the same taker (CNPJ root),
-- not cancelled nor rejected.
CREATE PROCEDURE Fiscal_Nfse_GetRetencoesIrrf(IN p_NfseId CHAR(36), IN p_prestadorCnpj VARCHAR(18), IN p_tomadorCnpj VARCHAR(18),
  IN p_DataReferencia DATETIME)
BEGIN
  SELECT Id, RpsNumero, ValorServicos, ValorIr, RpsDataEmissao, DataVencimento, StatusRegistro, RpsImpresso
  FROM Fiscal_Nfse
  WHERE Id <> p_NfseId AND LEFT(PrestadorCnpj, 10) = p_prestadorCnpj AND LEFT(TomadorCpfCnpj, 10) = p_tomadorCnpj
    AND RpsDataEmissao >= DATE(p_DataReferencia) AND RpsDataEmissao < DATE(p_DataReferencia) + INTERVAL 1 DAY
    AND StatusRegistro NOT IN ('C', 'R')
  ORDER BY RpsNumero;
END //
DELIMITER ;
