-- Seed of the SQL Server stand-in: the URL of the Dortetec stand-in, and the ERP rows a local run needs.
INSERT INTO ksParametrosConfig (parametroKey, parametroValue) VALUES ('DORTETEC_SERVER', 'http://127.0.0.1:18088/server');

INSERT INTO ksCliente (clienteIdERP, clienteCNPJ, clienteRazaoSocial) VALUES ('C1001', '11222333000181', 'Farmacia Central Ltda');
INSERT INTO ksCliente (clienteIdERP, clienteCNPJ, clienteRazaoSocial) VALUES ('C1002', '44555666000102', 'Drogaria Bom Preco S/A');

INSERT INTO ksUnidadeMedida (unidadeMedidaSigla) VALUES ('CX');
INSERT INTO KsFamiliaComercial (familiaComercialDescricao) VALUES ('MEDICAMENTOS');
INSERT INTO ksFamiliaMaterial DEFAULT VALUES;
INSERT INTO ksFabricante DEFAULT VALUES;

INSERT INTO KsItem (itemDescricao, itemInfComplementar, codidentific, UnidadeMedidaId, familiaComercialId, familiaMaterialId, fabricanteId, itemControlado, itemConv118, itemIsentoIcms)
VALUES ('DIPIRONA 500MG CX 10', '7891000100103', 'DIP500', 1, 1, 1, 1, 0, NULL, 1);
INSERT INTO KsItem (itemDescricao, itemInfComplementar, codidentific, UnidadeMedidaId, familiaComercialId, familiaMaterialId, fabricanteId, itemControlado, itemConv118, itemIsentoIcms)
VALUES ('AMOXICILINA 500MG CX 21', '7896004000015', 'AMX500', 1, 1, 1, 1, 1, 1, NULL);
INSERT INTO KsItem (itemDescricao, itemInfComplementar, codidentific, UnidadeMedidaId, familiaComercialId, familiaMaterialId, fabricanteId, itemControlado, itemConv118, itemIsentoIcms)
VALUES ('PARACETAMOL 750MG CX 20', '7891234567895', 'PAR750', 1, 1, 1, 1, 0, 0, 0);
INSERT INTO ksItemIsentoFrete (itemId) VALUES (1);
