-- IBGE municipalities (FiscalLibrary.NotaFiscal.MunicipiosIBGE). Procedure parameters are named p_X for the
-- caller's @X (see stubs/SqlServer).
CREATE TABLE Fiscal_MunicipiosIBGE (
  Codigo INT NOT NULL PRIMARY KEY,
  Uf VARCHAR(2) NOT NULL,
  Municipio VARCHAR(72) NOT NULL,
  KEY IX_Fiscal_MunicipiosIBGE_Uf_Municipio (Uf, Municipio)
);

CREATE VIEW Fiscal_MunicipiosIBGEView AS
  SELECT Codigo, Municipio, Uf FROM Fiscal_MunicipiosIBGE;

DELIMITER //
-- By code, or (code 0) by UF and name; the name may arrive with its quotes doubled.
CREATE PROCEDURE Fiscal_MunicipioIBGE_Get(IN p_Codigo INT, IN p_Uf VARCHAR(2), IN p_Municipio VARCHAR(150))
BEGIN
  SELECT Codigo, Uf AS UF, Municipio FROM Fiscal_MunicipiosIBGE
  WHERE (p_Codigo <> 0 AND Codigo = p_Codigo)
     OR (p_Codigo = 0 AND Uf = p_Uf AND Municipio = REPLACE(p_Municipio, '''''', ''''))
  LIMIT 1;
END //

CREATE PROCEDURE Fiscal_MunicipiosIBGE_Add(IN p_Codigo INT, IN p_Municipio VARCHAR(72), IN p_Uf VARCHAR(2))
BEGIN
  INSERT INTO Fiscal_MunicipiosIBGE (Codigo, Municipio, Uf) VALUES (p_Codigo, p_Municipio, p_Uf);
END //

CREATE PROCEDURE Fiscal_MunicipiosIBGE_Update(IN p_Codigo INT, IN p_Municipio VARCHAR(72), IN p_Uf VARCHAR(2))
BEGIN
  UPDATE Fiscal_MunicipiosIBGE SET Municipio = p_Municipio, Uf = p_Uf WHERE Codigo = p_Codigo;
END //

CREATE PROCEDURE Fiscal_MunicipioIBGE_DeleteAll()
BEGIN
  DELETE FROM Fiscal_MunicipiosIBGE;
END //

CREATE PROCEDURE Fiscal_MunicipioIBGE_Delete(IN p_Codigo INT)
BEGIN
  DELETE FROM Fiscal_MunicipiosIBGE WHERE Codigo = p_Codigo;
END //

CREATE PROCEDURE Fiscal_MunicipioIBGE_GetList(IN p_Uf VARCHAR(2))
BEGIN
  SELECT Codigo, Municipio FROM Fiscal_MunicipiosIBGE WHERE Uf = p_Uf ORDER BY Municipio;
END //
DELIMITER ;
