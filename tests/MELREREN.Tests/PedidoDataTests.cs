/*
 * Tests the order tables behind PedidoData and PedidoItemData through DataBaseAccess on SQL
 * Server, following an order's life in the database. It is inserted, approved and linked to an ERP
 * order, listed for billing once the ERP order is FATURADO with a fiscal note, billed, listed for
 * delivery, then finalized. Helpers open and close their own connections. Gravar inserts with no
 * transaction, so each row commits on its own. Other tests cover filters, status lists, note
 * sending, representative history and item refusal.
 */
using DataBaseAccessLib;
using MELREREN.Entity.Data;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

// The stored orders, against the SQL Server stand-in. Each test uses its own cod_pedido.
public class PedidoDataTests
{
    /// <summary>
    /// Each PedidoFaturadoNoErp call pre-increments this, so the first ERP order id is 501, then
    /// 502. Being static, it is shared by every test in the class.
    /// </summary>
    private static int proximoPedidoErp = 500;

    /// <summary>
    /// The fixed intake time lets tests compare the stored value exactly and filter by its day.
    /// Status defaults to NOVO.
    /// </summary>
    private static PedidoData Pedido(int cod, string cnpj = "11222333000181", string uf = "SP", string status = "NOVO")
    {
        return new PedidoData
        {
            Cod_pedido = cod,
            Forma_pagamento = "BOLETO",
            Condicao_pagamento = "30 DIAS",
            Cliente = new ClienteData { Cpf_cnpj = cnpj },
            Endereco = new EnderecosData { Entrega = new EnderecoData { Cep = "01310100", Logradouro = "Rua das Flores", Numero = "120", Bairro = "Centro", Cidade = "Sao Paulo", Estado = uf } },
            token = "t" + cod,
            pedidoDataCadastro = new DateTime(2026, 12, 10, 9, 30, 0),
            pedidoStatus = status
        };
    }

    /// <summary>
    /// Incluir sets pedido.pedidoId, and each item copies it before its own insert.
    /// </summary>
    private static PedidoData Gravar(PedidoData pedido, params PedidoItemData[] itens)
    {
        DataBaseAccess dba = new DataBaseAccess();
        Assert.True(dba.open());
        using (SqlCommand cmd = dba.Connection.CreateCommand())
        {
            pedido.Incluir(cmd);
            foreach (PedidoItemData item in itens)
            {
                item.pedidoId = pedido.pedidoId;
                item.IncluirDortetec(cmd);
            }
        }
        dba.close();
        return pedido;
    }

    private static DataTable Consultar(string sql, object origem = null)
    {
        DataBaseAccess dba = new DataBaseAccess();
        Assert.True(dba.open());
        try
        {
            return dba.getDataTable(sql, origem);
        }
        finally
        {
            dba.close();
        }
    }

    private static void Executar(string sql)
    {
        DataBaseAccess dba = new DataBaseAccess();
        Assert.True(dba.open());
        // On failure the assertion message is the driver's LastMessage.
        Assert.True(dba.executeNonQuery(sql, null), dba.LastMessage);
        dba.close();
    }

    // An approved order that the ERP has invoiced: ksPedido FATURADO, with its ksNotaFiscal.
    private static PedidoData PedidoFaturadoNoErp(int cod)
    {
        int erp = ++proximoPedidoErp;
        // The ERP order and its fiscal note share the integration number 'INT' + erp. For erp 501
        // that is INT501, with note NF501, which is what RetonaPedidosFaturar must report for this
        // order.
        Executar("INSERT INTO ksPedido (pedidoId, clienteId, estabelecimentoId, pedidoNumeroIntegracao, pedidoSituacao) VALUES (" + erp + ", 1, 3, 'INT" + erp + "', 'FATURADO');"
               + "INSERT INTO ksNotaFiscal (cod_estabel, serie, nr_nota_fis, nr_pedcli) VALUES ('3', '1', 'NF" + erp + "', 'INT" + erp + "')");
        PedidoData pedido = Gravar(Pedido(cod));
        pedido.pedidoAprovado = true;
        pedido.pedidoIdGerado = erp;
        // Approving with pedidoIdGerado set to the ERP id ties the stored order to the ERP rows
        // above.
        pedido.AlterarPedidoAprovacao();
        return pedido;
    }

    [Fact]
    public void IncluirGravaPedidoEItens()
    {
        PedidoData pedido = Gravar(Pedido(2001), new PedidoItemData { Ean = "7891000100103", Sku = "DIP500", Nome = "DIPIRONA", Quantidade = 10, Valor_unitario = 12.5f, Valor_total = 125f });

        Assert.True(pedido.pedidoId > 0);
        // @pedidoId is bound from the pedido just inserted.
        DataRow linha = Consultar("SELECT * FROM ksPedidoDortetec WHERE pedidoId = @pedidoId", pedido).Rows[0];
        Assert.Equal("11222333000181", linha["cnpj"]);
        Assert.Equal("Rua das Flores", linha["logradouro"]);
        Assert.Equal(new DateTime(2026, 12, 10, 9, 30, 0), linha["pedidoDataCadastro"]);
        // A field left unset is stored as NULL, not an empty string.
        Assert.Equal(DBNull.Value, linha["complemento"]);
        DataRow item = Consultar("SELECT * FROM ksPedidoItemDortetec WHERE pedidoId = @pedidoId", pedido).Rows[0];
        Assert.Equal("DIPIRONA", item["nome"]);
        // The column reads back as a double, so 125f is compared as 125.0.
        Assert.Equal(125.0, item["valor_total"]);
    }

    [Fact]
    public void IncluirPedidoRepetidoLancaExcecao()
    {
        Gravar(Pedido(2002));

        // A second insert with the same cod_pedido breaks a UNIQUE constraint, and the
        // SqlException reaches the caller.
        Assert.Contains("UNIQUE", Assert.Throws<SqlException>(() => Gravar(Pedido(2002))).Message);
    }

    [Fact]
    public void ValidaPedidoCadastrado()
    {
        Gravar(Pedido(2003));

        // One row for a stored cod_pedido and none for an unknown one.
        Assert.Equal(1, new PedidoData { Cod_pedido = 2003 }.ValidaPedidoCadastrado().Rows.Count);
        Assert.Equal(0, new PedidoData { Cod_pedido = 2999 }.ValidaPedidoCadastrado().Rows.Count);
    }

    [Fact]
    public void ListarFiltroPorClienteEstadoDataRazaoSocialEStatus()
    {
        Gravar(Pedido(2004, "44555666000102", "MG", "FILTRO"));
        Gravar(Pedido(2005, "11222333000181", "SP", "FILTRO"));
        // The status FILTRO is used only here, keeping the match set to these two orders. The date
        // range is one whole day, and it still includes the 09:30 intake. The razão social text is
        // only part of the stored name.
        var filtro = new PedidoData { Cliente = new ClienteData { clienteCnpj = "44555666000102" }, Endereco = new EnderecosData { Faturamento = new EnderecoData { Estado = "MG" } }, DataPedidoDe = new DateTime(2026, 12, 10), DataPedidoAte = new DateTime(2026, 12, 10), clienteRazaoSocial = "Bom Preco", pedidoStatus = "FILTRO" };

        DataTable achados = filtro.ListarFiltro();
        Assert.Equal(new object[] { 2004 }, achados.Rows.Cast<DataRow>().Select(r => r["cod_pedido"]));
        Assert.Equal("Drogaria Bom Preco S/A", achados.Rows[0]["clienteRazaoSocial"]);

        filtro.Endereco.Faturamento.Estado = "SP";
        // With the state changed to SP, order 2004 no longer matches.
        Assert.Equal(0, filtro.ListarFiltro().Rows.Count);
        filtro.DataPedidoDe = filtro.DataPedidoAte = new DateTime(2026, 12, 11);
        // A null Endereco must not throw. The next day's range alone excludes the order.
        filtro.Endereco = null;
        Assert.Equal(0, filtro.ListarFiltro().Rows.Count);
        // With only Cod_pedido set, the other filters are not applied.
        Assert.Equal(2005, new PedidoData { Cod_pedido = 2005 }.ListarFiltro().Rows[0]["cod_pedido"]);
    }

    [Fact]
    public void AlterarPedidoAprovacao()
    {
        PedidoData pedido = Gravar(Pedido(2006));
        pedido.pedidoAprovado = true;
        pedido.usuarioAprovacao = "ana";
        pedido.DataAprovacao = new DateTime(2026, 12, 10, 10, 0, 0);
        pedido.pedidoIdGerado = 9006;
        pedido.pedidoStatus = "APROVADO";

        // Returns true when the update succeeds. The following read checks each approval column.
        Assert.True(pedido.AlterarPedidoAprovacao());

        DataRow linha = new PedidoData { Cod_pedido = 2006 }.ListarFiltro().Rows[0];
        Assert.Equal(true, linha["pedidoAprovado"]);
        Assert.Equal("ana", linha["usuarioAprovacao"]);
        Assert.Equal(9006, linha["pedidoIdGerado"]);
        Assert.Equal("APROVADO", linha["pedidoStatus"]);
    }

    [Fact]
    public void PedidosAFaturarEntaoFaturarPedido()
    {
        PedidoData pedido = PedidoFaturadoNoErp(2007);
        // The approved order appears with the fiscal note number of its ERP order.
        Assert.Contains(new PedidoData().RetonaPedidosFaturar().Rows.Cast<DataRow>(), r => r["cod_pedido"].Equals(2007) && r["nr_nota_fis"].Equals("NF" + pedido.pedidoIdGerado));

        pedido.pedidoFaturado = true;
        pedido.pedidoFaturadoData = DateTime.Now;
        pedido.MsgRetornoIntegracao = "faturado";
        // Once billed, the order leaves the billing list.
        Assert.True(pedido.FaturarPedido());

        Assert.DoesNotContain(new PedidoData().RetonaPedidosFaturar().Rows.Cast<DataRow>(), r => r["cod_pedido"].Equals(2007));
    }

    [Fact]
    public void PedidosAEntregarEAFinalizarEntaoFinalizarPedido()
    {
        PedidoData pedido = PedidoFaturadoNoErp(2008);
        pedido.pedidoFaturado = true;
        // Billing first is what puts the order in the delivery lists. clienteIdERP C1001 belongs
        // to clienteId 1, used in PedidoFaturadoNoErp.
        pedido.FaturarPedido();
        Assert.Contains(new PedidoData().RetonaPedidosEntrega().Rows.Cast<DataRow>(), r => r["cod_pedido"].Equals(2008) && r["clienteIdERP"].Equals("C1001"));
        Assert.Contains(new PedidoData().RetonaDadosPedidos().Rows.Cast<DataRow>(), r => r["cod_pedido"].Equals(2008));

        pedido.pedidoFinalizado = true;
        pedido.pedidoFinalizadoData = DateTime.Now;
        // Finalizing removes the order from both the delivery list and the order data list.
        Assert.True(pedido.FinalizarPedido());

        Assert.DoesNotContain(new PedidoData().RetonaPedidosEntrega().Rows.Cast<DataRow>(), r => r["cod_pedido"].Equals(2008));
        Assert.DoesNotContain(new PedidoData().RetonaDadosPedidos().Rows.Cast<DataRow>(), r => r["cod_pedido"].Equals(2008));
    }

    [Fact]
    public void AtualizarMsgIntegracao()
    {
        PedidoData pedido = Gravar(Pedido(2009));
        pedido.MsgRetornoIntegracao = "Pedido 2009 aceito";

        Assert.True(pedido.AtualizarMsgIntegracao());

        // The message is read back from ksPedidoDortetec for this pedidoId.
        Assert.Equal("Pedido 2009 aceito", Consultar("SELECT MsgRetornoIntegracao FROM ksPedidoDortetec WHERE pedidoId = @pedidoId", pedido).Rows[0][0]);
    }

    [Fact]
    public void NotasAEnviarEntaoMarcaNotaEnviada()
    {
        // An unsent note (Enviado 0) must be listed for sending.
        Executar("INSERT INTO KsRetornoNotaDortetec (cod_estabel, serie, nr_nota_fis, Enviado, Chave) VALUES ('3', '1', '8801', 0, 'CH8801')");
        Assert.Contains(new PedidoData().RetonaPedidosEnviarNFPedidos().Rows.Cast<DataRow>(), r => r["Chave"].Equals("CH8801") && r["nr_nota_fis"].Equals("8801"));

        var nota = new PedidoData { Chave = "CH8801", Enviado = true, dataenvio = DateTime.Now, Retorno = "OK" };
        // The note is matched by Chave. Marking it sent removes it from the list.
        Assert.True(nota.MarcaNotaEnviada());

        Assert.DoesNotContain(new PedidoData().RetonaPedidosEnviarNFPedidos().Rows.Cast<DataRow>(), r => r["Chave"].Equals("CH8801"));
    }

    [Fact]
    public void RetonaStatusPedidos()
    {
        Gravar(Pedido(2010, status: "EM_ANALISE"));

        // Each stored status is listed with the same text as both id and description.
        Assert.Contains(new PedidoData().RetonaStatusPedidos().Rows.Cast<DataRow>(), r => r["StatusId"].Equals("EM_ANALISE") && r["StatusDescricao"].Equals("EM_ANALISE"));
    }

    [Fact]
    public void RetonaHistRepresentanteSoNaoEnviados()
    {
        // Only the row with Enviado 0 should be returned.
        Executar("INSERT INTO KsHistRepresentante (ClienteId, ClienteidERP, RepresentanteIdOld, RepresentanteId, Enviado) VALUES (1, 'C1001', 4, 5, 0);"
               + "INSERT INTO KsHistRepresentante (ClienteId, ClienteidERP, RepresentanteIdOld, RepresentanteId, Enviado) VALUES (2, 'C1002', 6, 7, 1)");

        DataTable hist = new PedidoData().RetonaHistRepresentante();

        Assert.Contains(hist.Rows.Cast<DataRow>(), r => r["ClienteidERP"].Equals("C1001") && r["RepresentanteId"].Equals(5));
        Assert.DoesNotContain(hist.Rows.Cast<DataRow>(), r => r["ClienteidERP"].Equals("C1002"));
    }

    [Fact]
    public void ListaritensPedidoComDadosDoCatalogo()
    {
        Gravar(Pedido(2011), new PedidoItemData { Ean = "7896004000015", Sku = "AMX500", Nome = "AMOXICILINA", Quantidade = 4, Valor_unitario = 34.9f, Valor_total = 139.6f },
                             new PedidoItemData { Ean = "7891000100103", Sku = "DIP500", Nome = "DIPIRONA", Quantidade = 1, Valor_unitario = 12.5f, Valor_total = 12.5f });

        DataTable itens = new PedidoItemData { pedidoId = 2011 }.ListaritensPedido();

        Assert.Equal(2, itens.Rows.Count);
        DataRow dipirona = itens.Rows.Cast<DataRow>().Single(r => r["ean"].Equals("7891000100103"));
        // Description, unit and family come from the product catalog, matched by ean.
        Assert.Equal("DIPIRONA 500MG CX 10", dipirona["itemDescricao"]);
        Assert.Equal("CX", dipirona["unidadeMedidaSigla"]);
        Assert.Equal("MEDICAMENTOS", dipirona["familiaComercialDescricao"]);
        Assert.Equal(0, dipirona["itemConv118"]);
    }

    [Fact]
    public void RecusarItem()
    {
        PedidoData pedido = Gravar(Pedido(2012), new PedidoItemData { Ean = "7891234567895", Quantidade = 6 }, new PedidoItemData { Ean = "7891000100103", Quantidade = 2 });

        // Only the item with the given ean in this order is marked refused.
        Assert.True(new PedidoItemData { pedidoId = pedido.pedidoId, Ean = "7891234567895", recusado = true, motivoRecusa = "sem estoque" }.RecusarItem());

        // Sorting ean descending puts 7891234567895 first, because its fifth digit 2 beats the 0
        // of 7891000100103.
        DataTable itens = Consultar("SELECT ean, recusado, motivoRecusa FROM ksPedidoItemDortetec WHERE pedidoId = @pedidoId ORDER BY ean DESC", pedido);
        Assert.Equal(true, itens.Rows[0]["recusado"]);
        Assert.Equal("sem estoque", itens.Rows[0]["motivoRecusa"]);
        // The other item's recusado stays NULL.
        Assert.Equal(DBNull.Value, itens.Rows[1]["recusado"]);
    }

    [Fact]
    public void OpenSemServidorDaFalsoComMensagem()
    {
        DataBaseAccess dba = new DataBaseAccess();
        // Port 1 with a 2-second timeout makes the connection fail fast. open reports this by
        // returning false and setting LastMessage rather than throwing.
        dba.Connection.ConnectionString = "Data Source=127.0.0.1,1;User ID=sa;Password=x;Connect Timeout=2";

        Assert.False(dba.open());
        Assert.False(string.IsNullOrEmpty(dba.LastMessage));
    }
}
