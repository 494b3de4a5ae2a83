-- Operation natures and special tax regimes (lookups), and the GalroNix NFS-e component's parameters.
CREATE TABLE Fiscal_NaturezaOperacao (
  Codigo INT NOT NULL,
  Municipio VARCHAR(50) NOT NULL DEFAULT '',
  Descricao VARCHAR(300) NOT NULL,
  PRIMARY KEY (Codigo, Municipio)
);

-- Generic natures (codes below 51, as Talberia.DefinicoesNFSe.Operacao), then those of the municipalities whose
-- NFS-e standard has its own (Esteio and Passo Fundo, Serra). {0} is the municipality's name.
INSERT INTO Fiscal_NaturezaOperacao (Codigo, Municipio, Descricao) VALUES
  (1, '', 'Tributação no município de {0}'),
  (2, '', 'Tributação fora do município de {0}'),
  (3, '', 'Isenção'),
  (4, '', 'Imune'),
  (5, '', 'Tributada pelo prestador e exigibilidade suspensa por decisão judicial'),
  (6, '', 'Exigibilidade suspensa por procedimento administrativo'),
  (7, '', 'Não incidência'),
  (8, '', 'Exigibilidade suspensa - várias alíquotas'),
  (9, '', 'Exigibilidade suspensa - várias alíquotas - não incidência'),
  (10, '', 'Exigibilidade suspensa - várias alíquotas com redução da base de cálculo - alíquota normal'),
  (11, '', 'Exigibilidade suspensa - várias alíquotas com redução da base de cálculo - alíquota normal - não incidência'),
  (12, '', 'Exigibilidade suspensa - várias alíquotas com isenção - alíquota normal'),
  (51, 'Esteio', 'Tributado em {0}'), (52, 'Esteio', 'Tributado fora de {0}'), (58, 'Esteio', 'ISS não tributável em {0}'),
  (59, 'Esteio', 'Simples Nacional fora de {0}'), (61, 'Esteio', 'Tributado em {0} com retenção'), (62, 'Esteio', 'Tributado fora de {0} com retenção'),
  (63, 'Esteio', 'Simples Nacional em {0}'), (64, 'Esteio', 'Isento em {0}'), (68, 'Esteio', 'Imune em {0}'),
  (69, 'Esteio', 'Simples Nacional com retenção em {0}'), (71, 'Esteio', 'Exportação'), (78, 'Esteio', 'Não tributável - exportação'),
  (51, 'PassoFundo', 'Tributado em {0}'), (52, 'PassoFundo', 'Tributado fora de {0}'), (53, 'PassoFundo', 'Simples Nacional em {0}'),
  (54, 'PassoFundo', 'Simples Nacional fora de {0}'), (55, 'PassoFundo', 'Isento em {0}'), (56, 'PassoFundo', 'Imune em {0}'),
  (57, 'PassoFundo', 'Suspenso por decisão judicial em {0}'), (58, 'PassoFundo', 'ISS não tributável em {0}'),
  (61, 'PassoFundo', 'Tributado em {0} com retenção'), (62, 'PassoFundo', 'Tributado fora de {0} com retenção'),
  (63, 'PassoFundo', 'Simples Nacional com retenção em {0}'), (64, 'PassoFundo', 'Isento com retenção em {0}'),
  (65, 'PassoFundo', 'Imune com retenção em {0}'), (66, 'PassoFundo', 'Suspenso com retenção em {0}'),
  (67, 'PassoFundo', 'Exportação'), (71, 'PassoFundo', 'Tributado por substituição em {0}'), (72, 'PassoFundo', 'Tributado por substituição fora de {0}'),
  (511, 'Serra', 'Tributado em {0}'), (512, 'Serra', 'Tributado em {0} com retenção'), (521, 'Serra', 'Simples Nacional em {0}'),
  (540, 'Serra', 'Tributado fora de {0}'), (611, 'Serra', 'Isento em {0}'), (612, 'Serra', 'Imune em {0}'),
  (615, 'Serra', 'Suspenso por decisão judicial em {0}'), (621, 'Serra', 'Simples Nacional com retenção em {0}'),
  (711, 'Serra', 'Simples Nacional fora de {0}'), (811, 'Serra', 'Exportação');

CREATE TABLE Fiscal_RegimeEspecialTributacao (
  Codigo TINYINT UNSIGNED NOT NULL PRIMARY KEY,
  Descricao VARCHAR(300) NOT NULL
);

INSERT INTO Fiscal_RegimeEspecialTributacao (Codigo, Descricao) VALUES
  (1, 'Microempresa municipal'), (2, 'Estimativa'), (3, 'Sociedade de profissionais'), (4, 'Cooperativa'),
  (5, 'Microempresário individual (MEI)'), (6, 'Microempresário e empresa de pequeno porte (ME EPP)');

CREATE TABLE Nfse_NfseConfig (
  Id CHAR(36) NOT NULL PRIMARY KEY,
  UnidadeOrganizacionalId CHAR(36) NULL,
  NomeCertificado VARCHAR(200) NULL,
  ArquivoLocais VARCHAR(300) NULL,
  ArquivoServidoresHom VARCHAR(300) NULL,
  ArquivoServidoresProd VARCHAR(300) NULL,
  TipoCertificado VARCHAR(50) NULL,
  DiretorioEsquemas VARCHAR(300) NULL,
  DiretorioTemplates VARCHAR(300) NULL,
  DiretorioLog VARCHAR(300) NULL,
  DiretorioXmlImpressao VARCHAR(300) NULL,
  Ambiente INT NULL,
  Repositorio VARCHAR(300) NULL,
  ValidarEsquema INT NULL,
  MappingFileName VARCHAR(300) NULL,
  DiretorioScripts VARCHAR(300) NULL,
  BrasaoCidade VARCHAR(300) NULL,
  LogotipoEmitente VARCHAR(300) NULL,
  TituloImpressao VARCHAR(200) NULL,
  SecretariaResponsavel VARCHAR(200) NULL,
  SubtituloRPS VARCHAR(200) NULL,
  SubtituloNfse VARCHAR(200) NULL,
  DiretorioPadrao VARCHAR(300) NULL,
  CONSTRAINT FK_Nfse_NfseConfig_Principal_UnidadesOrganizacionais FOREIGN KEY (UnidadeOrganizacionalId) REFERENCES Principal_UnidadesOrganizacionais (Id)
);

CREATE VIEW Fiscal_ParametrosGalroNix_View AS SELECT * FROM Nfse_NfseConfig;

DELIMITER //
CREATE PROCEDURE Fiscal_NaturezaOperacao_GetListValue()
BEGIN
  SELECT Codigo, Municipio, Descricao FROM Fiscal_NaturezaOperacao ORDER BY Codigo, Municipio;
END //

-- One row per code: the generic one first.
CREATE PROCEDURE Fiscal_NaturezaOperacao_Get(IN p_Codigo INT)
BEGIN
  SELECT Codigo, Descricao FROM Fiscal_NaturezaOperacao WHERE Codigo = p_Codigo ORDER BY Municipio LIMIT 1;
END //

CREATE PROCEDURE Fiscal_RegimeEspecialTributacao_GetListValue()
BEGIN
  SELECT Codigo, Descricao FROM Fiscal_RegimeEspecialTributacao ORDER BY Codigo;
END //

CREATE PROCEDURE Fiscal_ParametrosGalroNix_Get(IN p_Id CHAR(36))
BEGIN
  SELECT * FROM Nfse_NfseConfig WHERE Id = p_Id;
END //

CREATE PROCEDURE Fiscal_ParametrosGalroNix_Add(IN p_Id CHAR(36), IN p_UnidadeOrganizacionalId CHAR(36), IN p_NomeCertificado VARCHAR(200),
  IN p_ArquivoLocais VARCHAR(300), IN p_ArquivoServidoresHom VARCHAR(300), IN p_ArquivoServidoresProd VARCHAR(300),
  IN p_TipoCertificado VARCHAR(50), IN p_DiretorioEsquemas VARCHAR(300), IN p_DiretorioTemplates VARCHAR(300), IN p_DiretorioLog VARCHAR(300),
  IN p_DiretorioXmlImpressao VARCHAR(300), IN p_Ambiente INT, IN p_Repositorio VARCHAR(300), IN p_ValidarEsquema INT,
  IN p_MappingFileName VARCHAR(300), IN p_DiretorioScripts VARCHAR(300), IN p_BrasaoCidade VARCHAR(300), IN p_LogotipoEmitente VARCHAR(300),
  IN p_TituloImpressao VARCHAR(200), IN p_SecretariaResponsavel VARCHAR(200), IN p_SubtituloRPS VARCHAR(200), IN p_SubtituloNfse VARCHAR(200),
  IN p_DiretorioPadrao VARCHAR(300))
BEGIN
  INSERT INTO Nfse_NfseConfig VALUES (p_Id, p_UnidadeOrganizacionalId, p_NomeCertificado, p_ArquivoLocais, p_ArquivoServidoresHom,
    p_ArquivoServidoresProd, p_TipoCertificado, p_DiretorioEsquemas, p_DiretorioTemplates, p_DiretorioLog, p_DiretorioXmlImpressao,
    p_Ambiente, p_Repositorio, p_ValidarEsquema, p_MappingFileName, p_DiretorioScripts, p_BrasaoCidade, p_LogotipoEmitente,
    p_TituloImpressao, p_SecretariaResponsavel, p_SubtituloRPS, p_SubtituloNfse, p_DiretorioPadrao);
END //

CREATE PROCEDURE Fiscal_ParametrosGalroNix_Update(IN p_Id CHAR(36), IN p_UnidadeOrganizacionalId CHAR(36), IN p_NomeCertificado VARCHAR(200),
  IN p_ArquivoLocais VARCHAR(300), IN p_ArquivoServidoresHom VARCHAR(300), IN p_ArquivoServidoresProd VARCHAR(300),
  IN p_TipoCertificado VARCHAR(50), IN p_DiretorioEsquemas VARCHAR(300), IN p_DiretorioTemplates VARCHAR(300), IN p_DiretorioLog VARCHAR(300),
  IN p_DiretorioXmlImpressao VARCHAR(300), IN p_Ambiente INT, IN p_Repositorio VARCHAR(300), IN p_ValidarEsquema INT,
  IN p_MappingFileName VARCHAR(300), IN p_DiretorioScripts VARCHAR(300), IN p_BrasaoCidade VARCHAR(300), IN p_LogotipoEmitente VARCHAR(300),
  IN p_TituloImpressao VARCHAR(200), IN p_SecretariaResponsavel VARCHAR(200), IN p_SubtituloRPS VARCHAR(200), IN p_SubtituloNfse VARCHAR(200),
  IN p_DiretorioPadrao VARCHAR(300))
BEGIN
  UPDATE Nfse_NfseConfig SET UnidadeOrganizacionalId = p_UnidadeOrganizacionalId, NomeCertificado = p_NomeCertificado,
    ArquivoLocais = p_ArquivoLocais, ArquivoServidoresHom = p_ArquivoServidoresHom, ArquivoServidoresProd = p_ArquivoServidoresProd,
    TipoCertificado = p_TipoCertificado, DiretorioEsquemas = p_DiretorioEsquemas, DiretorioTemplates = p_DiretorioTemplates,
    DiretorioLog = p_DiretorioLog, DiretorioXmlImpressao = p_DiretorioXmlImpressao, Ambiente = p_Ambiente, Repositorio = p_Repositorio,
    ValidarEsquema = p_ValidarEsquema, MappingFileName = p_MappingFileName, DiretorioScripts = p_DiretorioScripts,
    BrasaoCidade = p_BrasaoCidade, LogotipoEmitente = p_LogotipoEmitente, TituloImpressao = p_TituloImpressao,
    SecretariaResponsavel = p_SecretariaResponsavel, SubtituloRPS = p_SubtituloRPS, SubtituloNfse = p_SubtituloNfse,
    DiretorioPadrao = p_DiretorioPadrao
  WHERE Id = p_Id;
END //

CREATE PROCEDURE Fiscal_ParametrosGalroNix_Delete(IN p_Id CHAR(36))
BEGIN
  DELETE FROM Nfse_NfseConfig WHERE Id = p_Id;
END //
DELIMITER ;
