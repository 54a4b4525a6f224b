/*
 * Runs one intake pass against the remote order service through IntegraDortetec: log in, fetch the
 * new orders, store each one with its items in the local database, then accept it. The token from
 * Logar is passed to every later call and stored on each new order. The exit code is 1 when the
 * login status is not "OK", and 0 otherwise unless an exception escapes. A failed search still
 * returns 0, because its order list comes back empty and the loop does nothing.
 */
using DataBaseAccessLib;
using MELREREN;
using MELREREN.Entity.Data;
using System;
using System.Data;
using System.Data.SqlClient;

namespace KSIntegracaoExemplo
{
    // O papel do programa chamador: loga na Dortetec, busca os pedidos novos, grava cada um com seus itens e o aceita.
    // Uso: mono KSIntegracaoExemplo.exe <login> <senha>
    class Program
    {
        static int Main(string[] args)
        {
            IntegraDortetec dortetec = new IntegraDortetec();

            // Needs two arguments, login then password; with fewer, indexing args throws before
            // any call.
            IntegraDortetecLogar login = dortetec.Logar(args[0], args[1]);
            Console.WriteLine("Logar: {0} {1}", login.status, login.message);
            if (login.status != "OK")
                return 1;

            IntegraDortetecBuscarPedidos busca = dortetec.BuscarPedidos(login.token);
            Console.WriteLine("BuscarPedidos: {0} {1}", busca.status, busca.message);

            foreach (PedidoData pedido in busca.ListPedidos)
            {
                // Um pedido ja gravado que a Dortetec ainda lista como novo nao foi aceito: aceita agora.
                DataTable cadastrado = pedido.ValidaPedidoCadastrado();
                // ValidaPedidoCadastrado returns the stored rows for this Cod_pedido. A non-empty
                // table means an earlier run inserted the order, and its pedidoId is reused below
                // as the distributor order number.
                if (cadastrado.Rows.Count > 0)
                {
                    pedido.pedidoId = Convert.ToInt32(cadastrado.Rows[0]["pedidoId"]);
                    Console.WriteLine("Pedido {0}: ja gravado", pedido.Cod_pedido);
                }
                else
                {
                    // These are the fields the insert needs that the search result does not carry:
                    // the session token, the intake time and the initial status NOVO.
                    pedido.token = login.token;
                    pedido.pedidoDataCadastro = DateTime.Now;
                    pedido.pedidoStatus = "NOVO";

                    DataBaseAccess _dba = new DataBaseAccess();
                    if (!_dba.open())
                        throw new Exception(_dba.LastMessage);
                    try
                    {
                        // One command, and so one transaction, is shared by the order insert and
                        // every item insert.
                        using (SqlCommand _cmd = _dba.Connection.CreateCommand())
                        {
                            // O pedido e seus itens numa transacao: se um item falha, close() desfaz o pedido.
                            _cmd.Transaction = _dba.Connection.BeginTransaction();
                            // Incluir fills pedido.pedidoId with the new key, and the item loop
                            // copies it, so this call must come before the items.
                            pedido.Incluir(_cmd);
                            Console.WriteLine("Pedido {0} (CNPJ {1}, {2}/{3}): gravado com pedidoId {4}", pedido.Cod_pedido, pedido.Cliente.Cpf_cnpj, pedido.Endereco.Entrega.Cidade, pedido.Endereco.Entrega.Estado, pedido.pedidoId);

                            foreach (PedidoItemData item in pedido.Itens)
                            {
                                item.pedidoId = pedido.pedidoId;
                                item.IncluirDortetec(_cmd);
                                Console.WriteLine("  item {0} {1}: {2} x R$ {3:0.00} = R$ {4:0.00}", item.Ean, item.Nome, item.Quantidade, item.Valor_unitario, item.Valor_total);
                            }
                            _cmd.Transaction.Commit();
                        }
                    }
                    finally
                    {
                        _dba.close();
                    }
                }

                // Acceptance runs for both new and earlier stored orders. NumeroPedidoDistribuidor
                // is the local pedidoId, and PrazoEntrega is today plus five days as yyyy-MM-dd.
                // The reply is only printed, so a refused acceptance leaves the order stored for
                // the next run to accept again.
                IntegraDortetecAceitarPedido aceite = dortetec.AceitarPedido(new IntegraDortetecAceitarPedido()
                {
                    token = login.token,
                    CodPedido = pedido.Cod_pedido.Value,
                    Aceite = "S",
                    NumeroPedidoDistribuidor = pedido.pedidoId,
                    PrazoEntrega = DateTime.Today.AddDays(5).ToString("yyyy-MM-dd")
                });
                Console.WriteLine("AceitarPedido {0}: {1} {2}", pedido.Cod_pedido, aceite.status, aceite.message);
            }

            return 0;
        }
    }
}
