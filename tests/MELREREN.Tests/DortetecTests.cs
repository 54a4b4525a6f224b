/*
 * Integration tests of IntegraDortetec against a SOAP server whose address comes from the
 * DORTETEC_SERVER database parameter. Parallel runs are disabled at assembly level. The tests
 * change shared server state (accepted orders, registered NFs) and append to the same daily track
 * and log files. Each test gets a new class instance and therefore its own login token. Order
 * codes 1001 to 1004 are expected to exist on the server as new orders.
 */
using MELREREN;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// IntegraDortetec against the Dortetec stand-in, whose URL is read from the database.
public class DortetecTests
{
    /// <summary>
    /// Used by the tests for most calls. Several tests switch to a second instance to show that
    /// server state is not held per instance.
    /// </summary>
    private readonly IntegraDortetec dortetec = new IntegraDortetec();
    private readonly string token;

    public DortetecTests()
    {
        // Runs once per test because xUnit builds a new instance for each one. Each login yields a
        // different token.
        token = new IntegraDortetec().Logar("distribuidor@example.com", "dist2026").token;
    }

    private static string Nf(string chave, int numero)
    {
        // Builds the smallest NF XML the server reads. Nf("X", 123) gives <NFe><infNFe
        // Id="NFeX"><ide><nNF>123</nNF></ide></infNFe></NFe>, and the replies echo both the key
        // after "NFe" and the number.
        return "<NFe><infNFe Id=\"NFe" + chave + "\"><ide><nNF>" + numero + "</nNF></ide></infNFe></NFe>";
    }

    private static ItensEstoque Itens()
    {
        // Two stock lines, which is why the stock replies report "2 item(ns)".
        return new ItensEstoque { ItemEstoque = new List<ItemEstoque> { new ItemEstoque { Ean = "7891000100103", Lote = "L01", Quantidade = 40 }, new ItemEstoque { Ean = "7891234567895", Lote = "L07", Quantidade = 15 } } };
    }

    [Fact]
    public void LogarDaUmTokenESenhaErradaDaErro()
    {
        IntegraDortetecLogar login = new IntegraDortetec().Logar("distribuidor@example.com", "dist2026");
        Assert.Equal("OK", login.status);
        // A token is 32 lowercase hex characters, and the next assertion shows a new one on every
        // login.
        Assert.Matches("^[0-9a-f]{32}$", login.token);
        Assert.NotEqual(token, login.token);
        // After a login, SSL 3 must not be among the enabled security protocols.
        Assert.False(ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Ssl3));
        // This password contains XML-special and non-ASCII characters, so it checks escaping and
        // byte encoding of the request.
        Assert.Equal("OK", new IntegraDortetec().Logar("compras@example.com", "Ação&Cia<2026>").status);

        IntegraDortetecLogar errado = new IntegraDortetec().Logar("distribuidor@example.com", "errada");
        Assert.Equal("ERRO", errado.status);
        // A wrong password comes back as an HTTP 500. Logar turns it into status ERRO and keeps
        // the fault body in XMLResponse.
        Assert.Contains("500", errado.message);
        Assert.Contains("Login ou senha invalidos", errado.XMLResponse);
    }

    [Fact]
    public void BuscarPedidosDaClienteEnderecoEItensEmReais()
    {
        IntegraDortetecBuscarPedidos busca = dortetec.BuscarPedidos(token);

        Assert.Equal("OK", busca.status);
        // Single fails if order 1002 is missing or listed twice.
        var pedido = busca.ListPedidos.Single(p => p.Cod_pedido == 1002);
        Assert.Equal("44555666000102", pedido.Cliente.Cpf_cnpj);
        Assert.Equal("CARTAO", pedido.Forma_pagamento);
        Assert.Equal("A VISTA", pedido.Condicao_pagamento);
        Assert.Equal("Avenida Brasil", pedido.Endereco.Entrega.Logradouro);
        Assert.Equal("MG", pedido.Endereco.Entrega.Estado);
        Assert.Equal("30140-071", pedido.Endereco.Entrega.Cep);
        // Lines keep the order they have in the reply.
        Assert.Equal(new[] { "7891234567895", "7891000100103" }, pedido.Itens.Select(i => i.Ean));
        Assert.Equal(8.99f, pedido.Itens[0].Valor_unitario);
        // 6 × 8.99 = 53.94. This float is compared to two decimals because the converted value
        // need not be exact.
        Assert.Equal(53.94f, pedido.Itens[0].Valor_total.Value, 2);
        Assert.Equal(6f, pedido.Itens[0].Quantidade);
    }

    [Fact]
    public void TokenDesconhecidoDaErro()
    {
        IntegraDortetecBuscarPedidos busca = dortetec.BuscarPedidos("desconhecido");

        Assert.Equal("ERRO", busca.status);
        Assert.Equal("Token invalido ou expirado", busca.message);
        // On error ListPedidos is empty, not null, so callers can loop over it without a check.
        Assert.Empty(busca.ListPedidos);
    }

    [Fact]
    public void AceitarPedidoUmaVezSo()
    {
        var aceite = new IntegraDortetecAceitarPedido { token = token, CodPedido = 1003, Aceite = "S", NumeroPedidoDistribuidor = 77, PrazoEntrega = "2026-12-20" };

        IntegraDortetecAceitarPedido resposta = dortetec.AceitarPedido(aceite);
        Assert.Equal("OK", resposta.status);
        Assert.Equal("Pedido 1003 aceito: pedido do distribuidor 77, entrega prevista 2026-12-20", resposta.message);
        // An accepted order drops out of the search.
        Assert.DoesNotContain(dortetec.BuscarPedidos(token).ListPedidos, p => p.Cod_pedido == 1003);

        // A second acceptance from a new instance is refused as not found, so acceptance is
        // recorded on the server.
        IntegraDortetecAceitarPedido denovo = new IntegraDortetec().AceitarPedido(aceite);
        Assert.Equal("ERRO", denovo.status);
        Assert.Contains("1003 nao encontrado", denovo.message);

        // A refusal needs no distributor number or date, and its Motivo comes back intact with &
        // and accents.
        IntegraDortetecAceitarPedido recusa = new IntegraDortetec().AceitarPedido(new IntegraDortetecAceitarPedido { token = token, CodPedido = 1004, Aceite = "N", Motivo = "Preço & prazo não atendidos" });
        Assert.Equal("Pedido 1004 recusado: Preço & prazo não atendidos", recusa.message);
    }

    [Fact]
    public void FaturarPedidoGravaRequestSemTokenEResponseNoTrack()
    {
        // Order 1001 must be accepted before it can be billed. FaturarPedidoNaoAceitoDaErro shows
        // the reply for an order that is not accepted.
        dortetec.AceitarPedido(new IntegraDortetecAceitarPedido { token = token, CodPedido = 1001, Aceite = "S", NumeroPedidoDistribuidor = 12 });

        IntegraDortetecFaturarPedido fatura = dortetec.FaturarPedido(token, 1001, Nf("35261211222333000181550010000001231000001234", 123));

        Assert.Equal("OK", fatura.status);
        Assert.Equal("Pedido 1001 faturado com a NF 123 (chave 35261211222333000181550010000001231000001234)", fatura.message);
        // The track file is IntegraDortetec.TRACK with {0} replaced by today's date as dd-MM-yyyy.
        string track = File.ReadAllText(string.Format(IntegraDortetec.TRACK, DateTime.Now.ToString("dd-MM-yyyy")));
        Assert.Contains("PedidoParcial 1001 Request= ", track);
        // In the request written to the track file the token is replaced by ***, and the real
        // token appears nowhere in the file.
        Assert.Contains("<token xsi:type='xsd:string'>***</token>", track);
        Assert.DoesNotContain(token, track);
        // The response is written to the track file exactly as returned in XMLResponse.
        Assert.Contains("PedidoParcial 1001 Response= " + fatura.XMLResponse, track);
    }

    [Fact]
    public void FaturarPedidoNaoAceitoDaErro()
    {
        IntegraDortetecFaturarPedido fatura = dortetec.FaturarPedido(token, 1004, Nf("35261211222333000181550010000004441000004444", 444));

        Assert.Equal("ERRO", fatura.status);
        Assert.Equal("Pedido 1004 nao esta aceito", fatura.message);
    }

    [Fact]
    public void EntregarNF()
    {
        // NF 555 is registered first so the delivery call can find its key.
        dortetec.NFPedido(token, Nf("35261211222333000181550010000005551000005555", 555));

        IntegraDortetecEntregarNFResponse entrega = dortetec.EntregarNF(new IntegraDortetecEntregarNF { token = token, chave = "35261211222333000181550010000005551000005555", dataEntrega = new DateTime(2026, 12, 22) });
        Assert.Equal("OK", entrega.Status);
        Assert.Equal("NF 555 entregue em 2026-12-22", entrega.Message);

        // A key the server does not know makes the delivery call answer ERRO.
        IntegraDortetecEntregarNFResponse desconhecida = dortetec.EntregarNF(new IntegraDortetecEntregarNF { token = token, chave = "999", dataEntrega = DateTime.Today });
        Assert.Equal("ERRO", desconhecida.Status);
    }

    [Fact]
    public void InformarEstoque()
    {
        IntegraDortetecInformarEstoque estoque = dortetec.InformarEstoque(token, "11222333000181", Itens());

        Assert.Equal("OK", estoque.status);
        Assert.Equal("2 item(ns) de estoque registrado(s) para o CNPJ 11222333000181", estoque.message);
    }

    [Fact]
    public void InformarEstoquePeloRequestTipado()
    {
        // Same service call through the typed request overload, which returns the raw
        // InformarEstoqueResult.
        InformarEstoqueResult estoque = dortetec.InformarEstoque(new InformarEstoqueRequest { token = token, cnpj = "44555666000102", itens = Itens() });

        Assert.Equal("OK", estoque.status);
        Assert.Equal("2 item(ns) de estoque registrado(s) para o CNPJ 44555666000102", estoque.message);
    }

    [Fact]
    public void InformarNFDevolucao()
    {
        IntegraDortetecInformarNFDevolucao devolucao = dortetec.InformarNFDevolucao(token, Nf("35261211222333000181550010000006661000006666", 666));

        Assert.Equal("OK", devolucao.status);
        Assert.Equal("NF de devolucao 666 (chave 35261211222333000181550010000006661000006666) registrada", devolucao.message);
    }

    [Fact]
    public void CancelarNota()
    {
        // The NF must be registered before it can be cancelled. The cancel then needs both the key
        // and the matching number, so 301 for the same key fails.
        dortetec.NFPedido(token, Nf("35261211222333000181550010000003001000003000", 300));

        IntegraDortetecCancelarNF cancelada = dortetec.CancelarNota(token, "35261211222333000181550010000003001000003000", "300");
        Assert.Equal("OK", cancelada.status);
        Assert.Equal("NF 300 cancelada", cancelada.message);

        Assert.Equal("ERRO", new IntegraDortetec().CancelarNota(token, "35261211222333000181550010000003001000003000", "301").status);
    }

    [Fact]
    public void NFPedido()
    {
        IntegraDortetecNFPedido nf = dortetec.NFPedido(token, Nf("35261211222333000181550010000007771000007777", 777));

        Assert.Equal("OK", nf.status);
        Assert.Equal("NF 777 (chave 35261211222333000181550010000007771000007777) registrada", nf.message);
        Assert.Contains("NFPedidoResponse", nf.nf);
    }

    [Fact]
    public void GetParametroValue()
    {
        Assert.Equal("http://127.0.0.1:18088/server", IntegraDortetec.GetParametroValue("DORTETEC_SERVER"));
        // An unknown key yields an empty string rather than null.
        Assert.Equal(string.Empty, IntegraDortetec.GetParametroValue("NAO_EXISTE"));
    }

    [Fact]
    public void GravaAquivoAcrescentaAoTrack()
    {
        // The GUID makes the text unique, so content already in the day's file cannot satisfy the
        // assertion.
        string texto = "entrada " + Guid.NewGuid();

        dortetec.GravaAquivo(texto);

        string track = File.ReadAllText(string.Format(IntegraDortetec.TRACK, DateTime.Now.ToString("dd-MM-yyyy")));
        Assert.Contains("Json: [" + texto + "]", track);
    }

    [Fact]
    public void FileLogManagerGravaExcecaoNuncaLancada()
    {
        string texto = "falha " + Guid.NewGuid();

        // The exception is logged without being thrown. The day's LOGAMGEN file must hold its
        // message after "Erro Ocorrido: " and a CRLF.
        MELREREN.LOG.FileLogManager.CallLogWriter(new Exception(texto));

        Assert.Contains("Erro Ocorrido: \r\n" + texto, File.ReadAllText(string.Format(Util.LOGAMGEN, DateTime.Now.ToString("dd-MM-yyyy"))));
    }
}
