-- Tabelas da integracao Dortetec e as tabelas do ERP que ela le.

CREATE TABLE ksParametrosConfig (
    parametroKey NVARCHAR(100) NOT NULL PRIMARY KEY,
    parametroValue NVARCHAR(500) NULL
);

CREATE TABLE ksPedidoDortetec (
    pedidoId INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    cod_pedido INT NULL UNIQUE,
    cnpj NVARCHAR(20) NULL,
    forma NVARCHAR(50) NULL,
    condicao NVARCHAR(50) NULL,
    cep NVARCHAR(10) NULL,
    logradouro NVARCHAR(200) NULL,
    numero NVARCHAR(20) NULL,
    complemento NVARCHAR(100) NULL,
    bairro NVARCHAR(100) NULL,
    cidade NVARCHAR(100) NULL,
    uf NVARCHAR(2) NULL,
    endereco_entrega NVARCHAR(500) NULL,
    valor_total FLOAT NULL,
    token NVARCHAR(100) NULL,
    pedidoAprovado BIT NULL,
    usuarioAprovacao NVARCHAR(100) NULL,
    DataAprovacao DATETIME NULL,
    pedidoIdGerado INT NULL,
    pedidoFaturado BIT NULL,
    pedidoFaturadoData DATETIME NULL,
    pedidoFinalizado BIT NULL,
    pedidoFinalizadoData DATETIME NULL,
    pedidoDataCadastro DATETIME NULL,
    pedidoStatus NVARCHAR(50) NULL,
    MsgRetornoIntegracao NVARCHAR(MAX) NULL
);

CREATE TABLE ksPedidoItemDortetec (
    pedidoItemId INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    pedidoId INT NOT NULL,
    ean NVARCHAR(20) NULL,
    sku NVARCHAR(50) NULL,
    nome NVARCHAR(200) NULL,
    quantidade FLOAT NULL,
    valor_unitario FLOAT NULL,
    valor_total FLOAT NULL,
    recusado BIT NULL,
    motivoRecusa NVARCHAR(500) NULL
);

CREATE TABLE KsRetornoNotaDortetec (
    cod_estabel NVARCHAR(10) NULL,
    serie NVARCHAR(10) NULL,
    nr_nota_fis NVARCHAR(20) NULL,
    Enviado BIT NOT NULL DEFAULT 0,
    dataenvio DATETIME NULL,
    Retorno NVARCHAR(MAX) NULL,
    Chave NVARCHAR(44) NOT NULL PRIMARY KEY
);

CREATE TABLE ksCliente (
    clienteId INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    clienteIdERP NVARCHAR(20) NULL,
    clienteCNPJ NVARCHAR(20) NULL,
    clienteRazaoSocial NVARCHAR(200) NULL
);

CREATE TABLE ksPedido (
    pedidoId INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    clienteId INT NULL,
    estabelecimentoId INT NULL,
    pedidoNumeroIntegracao NVARCHAR(50) NULL,
    pedidoSituacao NVARCHAR(50) NULL,
    pedidoMotivoDescricao NVARCHAR(500) NULL
);

CREATE TABLE ksNotaFiscal (
    cod_estabel NVARCHAR(10) NOT NULL,
    serie NVARCHAR(10) NOT NULL,
    nr_nota_fis NVARCHAR(20) NOT NULL,
    nr_pedcli NVARCHAR(50) NULL,
    PRIMARY KEY (cod_estabel, serie, nr_nota_fis)
);

CREATE TABLE ksUnidadeMedida (
    unidadeMedidaId INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    unidadeMedidaSigla NVARCHAR(10) NULL
);

CREATE TABLE KsFamiliaComercial (
    familiaComercialId INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    familiaComercialDescricao NVARCHAR(100) NULL
);

CREATE TABLE ksFamiliaMaterial (
    familiaMaterialId INT IDENTITY(1,1) NOT NULL PRIMARY KEY
);

CREATE TABLE ksFabricante (
    fabricanteId INT IDENTITY(1,1) NOT NULL PRIMARY KEY
);

CREATE TABLE KsItem (
    itemId INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    itemDescricao NVARCHAR(200) NULL,
    itemInfComplementar NVARCHAR(50) NULL,
    codidentific NVARCHAR(50) NULL,
    UnidadeMedidaId INT NULL,
    familiaComercialId INT NULL,
    familiaMaterialId INT NULL,
    fabricanteId INT NULL,
    itemControlado BIT NULL,
    itemConv118 BIT NULL,
    itemIsentoIcms BIT NULL
);

CREATE TABLE ksItemIsentoFrete (
    itemId INT NOT NULL PRIMARY KEY
);

CREATE TABLE KsHistRepresentante (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ClienteId INT NULL,
    ClienteidERP NVARCHAR(20) NULL,
    RepresentanteIdOld INT NULL,
    RepresentanteId INT NULL,
    Medicoid INT NULL,
    Data DATETIME NULL,
    Usuarioid INT NULL,
    Enviado BIT NOT NULL DEFAULT 0
);
