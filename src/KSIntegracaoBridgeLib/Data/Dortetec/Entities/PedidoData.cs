/*
 * Persists and queries order headers received for integration in ksPedidoDortetec, along with
 * their approval, invoicing and completion flags, plus the note-return rows in
 * KsRetornoNotaDortetec. Incluir writes through a SqlCommand that the caller supplies and reads
 * the new identity back into pedidoId. The query and update methods each create their own
 * DataBaseAccess and close it in finally. The read methods pick rows by stage (approved but not
 * invoiced, invoiced but not finished, notes not yet sent), and the matching updates set the flag
 * that moves a row out of that list. Filters and update parameters come from this instance's
 * properties.
 */
using DataBaseAccessLib;
using KSIntegracaoBridgeLib.PedidosIntegracao;
using KSIntegracaoBridgeLib.Util;
using System;
using System.Data;
using System.Data.SqlClient;

namespace MELREREN.Entity.Data
{
    /// <summary>
    /// One order header. Besides the stored columns it carries the filter-only fields DataPedidoDe,
    /// DataPedidoAte and clienteRazaoSocial, which ListarFiltro reads and no write statement uses.
    /// </summary>
    [Serializable]
    public class PedidoData
    {
        /// <summary>
        /// Builds the SQLAutomator for table ksPedidoDortetec keyed on pedidoId. Within this class
        /// only MarcaNotaEnviada calls it, and only while sa is still null.
        /// </summary>
        private void CreateSA()
        {
            sa = new SQLAutomator(this, "ksPedidoDortetec", "pedidoId", null, null);
        }


        /// <summary>
        /// Identity of the header row. Incluir fills it from SCOPE_IDENTITY, and the order update
        /// methods use it in their WHERE clauses.
        /// </summary>
        public Int32 pedidoId { get; set; }

        /// <summary>
        /// Nullable, so a null value makes the lifted comparison Cod_pedido &gt; 0 false.
        /// ValidaPedidoCadastrado and ListarFiltro then add no cod_pedido condition, and 0 or a
        /// negative value behaves the same way.
        /// </summary>
        public Nullable<Int32> Cod_pedido { get; set; }

        public Int32 Pedido_parcial { get; set; }

        public Nullable<Int32> Pedido_compra_numero { get; set; }

        public String Data_hora_finalizacao { get; set; }

        public String Forma_pagamento { get; set; }

        public String Condicao_pagamento { get; set; }

        public decimal Valor_Desconto { get; set; }

        /// <summary>
        /// Incluir reads Cliente.Cpf_cnpj and needs Cliente to be non-null. ListarFiltro filters on
        /// Cliente.clienteCnpj instead and skips that filter when Cliente is null.
        /// </summary>
        public ClienteData Cliente { get; set; }

        /// <summary>
        /// Incluir stores the delivery address from Endereco.Entrega without a null check.
        /// ListarFiltro filters uf on Endereco.Faturamento.Estado and skips the filter when either
        /// object is null.
        /// </summary>
        public EnderecosData Endereco { get; set; }

        public PedidoItemData[] Itens { get; set; }

        public DateTime pedidoData { get; set; }

        /// <summary>
        /// Written by AlterarPedidoAprovacao. The stage queries return only rows whose stored
        /// pedidoAprovado is 1.
        /// </summary>
        public Boolean pedidoAprovado { get; set; }

        public String usuarioAprovacao { get; set; }

        public String token { get; set; }
        public DateTime DataAprovacao { get; set; }
        /// <summary>
        /// Id of the ksPedido row this header led to. The stage queries join ksPedido on it, and
        /// the finish, invoice and message updates require it to match together with pedidoId.
        /// </summary>
        public int pedidoIdGerado { get; set; }

        /// <summary>
        /// Stays NULL in the table until FinalizarPedido writes it. RetonaDadosPedidos accepts only
        /// NULL, while RetonaPedidosEntrega accepts both NULL and 0.
        /// </summary>
        public bool pedidoFinalizado { get; set; }
        public DateTime pedidoFinalizadoData { get; set; }

        /// <summary>
        /// Stays NULL until FaturarPedido writes it. RetonaPedidosFaturar takes only NULL rows and
        /// RetonaPedidosEntrega only rows equal to 1, so writing false removes a row from both
        /// lists.
        /// </summary>
        public bool pedidoFaturado { get; set; }
        public DateTime pedidoFaturadoData { get; set; }
        public bool pedidoEntregue { get; set; }
        public DateTime dataEntrega { get; set; }
        public string recebidoPor { get; set; }
        /// <summary>
        /// Enviado, dataenvio, Retorno and Chave map to KsRetornoNotaDortetec rather than the
        /// header table. MarcaNotaEnviada writes the first three to every row whose Chave equals
        /// Chave.
        /// </summary>
        public bool Enviado { get; set; }
        public DateTime dataenvio { get; set; }
        public string Retorno { get; set; }
        public string Chave { get; set; }
        public DateTime pedidoDataCadastro { get; set; }
        public DateTime DataBaixaPedido { get; set; }
        public string pedidoStatus { get; set; }
        public string clienteRazaoSocial { get; set; }
        /// <summary>
        /// Filter only. ListarFiltro adds the date range only when this is not DateTime.MinValue,
        /// and it then always takes DataPedidoAte, at 23:59:59 of that day, as the end.
        /// </summary>
        public DateTime DataPedidoDe { get; set; }
        public DateTime DataPedidoAte { get; set; }
        /// <summary>
        /// Written by FinalizarPedido, FaturarPedido and AtualizarMsgIntegracao; no query in this
        /// class reads it back.
        /// </summary>
        public string MsgRetornoIntegracao { get; set; }

        /// <summary>
        /// Runs on the caller's SqlCommand, so the connection and any transaction belong to the
        /// caller. CommandText and Parameters are both replaced, which lets the caller reuse the
        /// command afterwards, as PedidoItemData.IncluirDortetec does the same.
        /// </summary>
        public void Incluir(SqlCommand _comm)
        {
            try
            {
                // The INSERT and the SELECT run as one batch. SCOPE_IDENTITY returns the identity
                // created in this scope, so an insert made by a trigger does not change the value
                // read back.
                _comm.CommandText = @"                               
                                    INSERT INTO [dbo].[ksPedidoDortetec]
                                   ([cod_pedido]
                                   ,[cnpj]
                                   ,[forma]
                                   ,[condicao]
                                   ,[cep]
                                   ,[logradouro]
                                   ,[numero]
                                   ,[complemento]
                                   ,[bairro]
                                   ,[cidade]
                                   ,[uf]
                                   ,[pedidoIdGerado]
                                   ,[token]
                                   ,[pedidoDataCadastro]
                                   ,[pedidoStatus])
                                    VALUES
                                   (@cod_pedido
                                   ,@clienteCpf_cnpj
                                   ,@formaPagamento
                                   ,@condicaoPagamento
                                   ,@EndEntCep
                                   ,@EndEntLogradouro
                                   ,@EndEntNumero
                                   ,@EndEntComplemento
                                   ,@EndEntBairro
                                   ,@EndEntCidade
                                   ,@EndEntEstado
                                   ,@pedidoIdGerado
                                   ,@token
                                   ,@pedidoDataCadastro
                                   ,@pedidoStatus)
                        SELECT CAST(SCOPE_IDENTITY() AS INT)	
                                    ";
                // Clearing drops parameters left from an earlier use of the command, whose names
                // could otherwise repeat.
                _comm.Parameters.Clear();
                _comm.Parameters.AddWithValue("@cod_pedido", Util.GetDataValue(this.Cod_pedido)).DbType =
                DbType.Int32;

                _comm.Parameters.AddWithValue("@formaPagamento", Util.GetDataValue(this.Forma_pagamento)).DbType =
                DbType.String;

                _comm.Parameters.AddWithValue("@condicaoPagamento", Util.GetDataValue(this.Condicao_pagamento)).DbType =
                DbType.String;

                // Cliente and Endereco.Entrega are dereferenced directly. A null Cliente, Endereco
                // or Entrega therefore throws NullReferenceException before anything reaches the
                // database.
                _comm.Parameters.AddWithValue("@clienteCpf_cnpj", Util.GetDataValue(this.Cliente.Cpf_cnpj)).DbType =
                DbType.String;

                _comm.Parameters.AddWithValue("@EndEntCep", Util.GetDataValue(this.Endereco.Entrega.Cep)).DbType =
                DbType.String;

                _comm.Parameters.AddWithValue("@EndEntLogradouro", Util.GetDataValue(this.Endereco.Entrega.Logradouro)).DbType =
                DbType.String;

                _comm.Parameters.AddWithValue("@EndEntComplemento", Util.GetDataValue(this.Endereco.Entrega.Complemento)).DbType =
                DbType.String;

                _comm.Parameters.AddWithValue("@EndEntNumero", Util.GetDataValue(this.Endereco.Entrega.Numero)).DbType =
                DbType.String;

                _comm.Parameters.AddWithValue("@EndEntBairro", Util.GetDataValue(this.Endereco.Entrega.Bairro)).DbType =
                DbType.String;

                _comm.Parameters.AddWithValue("@EndEntCidade", Util.GetDataValue(this.Endereco.Entrega.Cidade)).DbType =
                DbType.String;

                _comm.Parameters.AddWithValue("@EndEntEstado", Util.GetDataValue(this.Endereco.Entrega.Estado)).DbType =
                DbType.String;

                _comm.Parameters.AddWithValue("@pedidoIdGerado", Util.GetDataValue(this.pedidoIdGerado)).DbType =
                DbType.Int32;

                _comm.Parameters.AddWithValue("@token", Util.GetDataValue(this.token)).DbType =
                DbType.String;

                _comm.Parameters.AddWithValue("@pedidoDataCadastro", Util.GetDataValue(this.pedidoDataCadastro)).DbType =
                DbType.DateTime;

                _comm.Parameters.AddWithValue("@pedidoStatus", Util.GetDataValue(this.pedidoStatus)).DbType =
                DbType.String;

                // ExecuteScalar returns the CAST identity, which ToString and int.Parse turn into
                // pedidoId; an identity of 42 becomes pedidoId 42. If the insert fails,
                // ExecuteScalar throws and pedidoId keeps its previous value.
                this.pedidoId = int.Parse(_comm.ExecuteScalar().ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }


        //ValidaPedidoCadastrado
        public DataTable ValidaPedidoCadastrado()
        {

            // Returns the headers with the given cod_pedido, or every header when Cod_pedido is
            // null or not positive.
            DataBaseAccess _dba = new DataBaseAccess();
            try
            {

                // open reports failure by returning false; its LastMessage becomes the exception
                // text, and finally still calls close.
                if (!_dba.open())
                    throw new Exception(_dba.LastMessage);


                // The code is spliced in as text, so Cod_pedido 1234 gives AND PA.cod_pedido
                // =1234. WHERE 1=1 lets this optional clause start with AND.
                string cmd = @"SELECT PA.pedidoId, 
       PA.cod_pedido, 
       PA.cnpj, 
       PA.forma, 
       PA.condicao, 
       PA.cep, 
       PA.logradouro, 
       PA.numero, 
       PA.complemento, 
       PA.bairro, 
       PA.cidade, 
       PA.uf, 
       PA.endereco_entrega, 
       PA.valor_total, 
       PA.token, 
       PA.pedidoAprovado, 
       PA.usuarioAprovacao, 
       PA.DataAprovacao, 
       PA.pedidoIdGerado, 
       PA.pedidoFaturado, 
       PA.pedidoFaturadoData, 
       PA.pedidoFinalizado, 
       PA.pedidoFinalizadoData
FROM ksPedidoDortetec PA WITH(NOLOCK)  WHERE 1=1 " + (Cod_pedido > 0 ? "AND PA.cod_pedido =" + Cod_pedido : string.Empty) + "  ";
                DataTable dt = _dba.getDataTable(cmd, this);
                return dt;
            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                // close runs on both success and failure, as it does in every method below that
                // uses DataBaseAccess.
                _dba.close();
            }
        }
        public DataTable ListarFiltro()
        {

            // Lists headers with the client name, newest pedidoId first, narrowed by each filter
            // property that is set. With no filter set it returns every header.
            DataBaseAccess _dba = new DataBaseAccess();
            try
            {

                if (!_dba.open())
                    throw new Exception(_dba.LastMessage);


                // The LEFT JOIN keeps headers whose cnpj has no kscliente row, with a null
                // clienteRazaoSocial. A name filter then excludes them, because LIKE on NULL is
                // not true.
                string cmd = @"SELECT PA.pedidoId, 
       PA.cod_pedido, 
       PA.cnpj, 
       PA.forma, 
       PA.condicao, 
       PA.cep, 
       PA.logradouro, 
       PA.numero, 
       PA.complemento, 
       PA.bairro, 
       PA.cidade, 
       PA.uf, 
       PA.endereco_entrega, 
       PA.valor_total, 
       PA.token, 
       PA.pedidoAprovado, 
       PA.usuarioAprovacao, 
       PA.DataAprovacao, 
       PA.pedidoIdGerado, 
       PA.pedidoFaturado, 
       PA.pedidoFaturadoData, 
       PA.pedidoFinalizado, 
       PA.pedidoFinalizadoData,
       PA.pedidoDataCadastro,
       PA.pedidoStatus,
	   CLI.clienteRazaoSocial
FROM ksPedidoDortetec PA WITH(NOLOCK) 
  LEFT JOIN kscliente cli ON PA.cnpj = cli.clienteCNPJ
                              WHERE 1=1   {0} {1} {2} {3} {4} {5} 
			  ORDER BY PA.pedidoId DESC 
                                ";


                // Each entry fills one placeholder in order and is empty when its property is
                // unset, so the six entries must stay aligned with {0} to {5}. Text values have
                // each single quote doubled, so a'b becomes a''b. A DataPedidoDe on day D with a
                // DataPedidoAte on day E gives the range D 00:00:00 to E 23:59:59.
                object[] filters = {
                                           (Cod_pedido>0)? "AND PA.cod_pedido=" + Cod_pedido : string.Empty,
                                           (Cliente !=null && !string.IsNullOrEmpty(Cliente.clienteCnpj))?" AND PA.cnpj='"+Cliente.clienteCnpj.Replace("'", "''")+"'":string.Empty,
                                           (Endereco !=null && Endereco.Faturamento != null && !string.IsNullOrEmpty(Endereco.Faturamento.Estado))?" AND PA.uf='"+Endereco.Faturamento.Estado.Replace("'", "''")+"'":string.Empty,
                                           (!DataPedidoDe.Equals(DateTime.MinValue))?"AND PA.pedidoDataCadastro BETWEEN '"+DataPedidoDe.ToString("yyyy-MM-dd 00:00:00")+"' AND '"+DataPedidoAte.ToString("yyyy-MM-dd 23:59:59")+"' ":string.Empty,
                                          (!string.IsNullOrEmpty(clienteRazaoSocial))?" AND cli.clienteRazaoSocial  like '%"+clienteRazaoSocial.Replace("'", "''")+"%'":string.Empty,
                                          (!string.IsNullOrEmpty(pedidoStatus))?" AND PA.pedidoStatus = '"+pedidoStatus.Replace("'", "''") +"'":string.Empty,
                                     
                              };

                // String.Format treats braces as placeholders, so any literal { or } added to the
                // SQL text would have to be doubled.
                cmd = String.Format(cmd, filters);

                DataTable dt = _dba.getDataTable(cmd, this);

                return dt;
            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                _dba.close();
            }
        }
        public DataTable RetonaDadosPedidos()
        {
            // Returns approved headers whose ksPedido situation is FATURADO and whose
            // pedidoFinalizado is still NULL. The INNER JOIN drops headers whose pedidoIdGerado
            // has no ksPedido row, and a row with pedidoFinalizado written as 0 is not returned.
            DataBaseAccess _dba = new DataBaseAccess();
            try
            {
                if (!_dba.open())
                    throw new Exception(_dba.LastMessage);

                string cmd = @"SELECT 
	                                PED.pedidoSituacao,
	                                PED.pedidoMotivoDescricao,
	                                PEDA.pedidoIdGerado,
	                                PEDA.pedidoId,
                                    PEDA.pedidoIdGerado,
                                    peda.cod_pedido
                                FROM ksPedidoDortetec PEDA  WITH(NOLOCK)
                                INNER JOIN ksPedido  PED ON (PED.pedidoId = PEDA.pedidoIdGerado)
                                WHERE pedidoAprovado =1 and  PEDA.pedidoFinalizado IS NULL  AND PED.pedidoSituacao='FATURADO'";


                DataTable dt = _dba.getDataTable(cmd, this);

                return dt;
            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                _dba.close();
            }
        }
        public DataTable RetonaStatusPedidos()
        {
            // Returns each distinct pedidoStatus once, with the same value in StatusId and
            // StatusDescricao. A NULL status also forms a single row, since DISTINCT groups NULLs
            // together.
            DataBaseAccess _dba = new DataBaseAccess();
            try
            {
                if (!_dba.open())
                    throw new Exception(_dba.LastMessage);

                string cmd = @"SELECT DISTINCT 
                                   pedidoStatus AS StatusId, 
                                   pedidoStatus AS StatusDescricao
                            FROM ksPedidoDortetec PEDA WITH(NOLOCK)";

                DataTable dt = _dba.getDataTable(cmd, this);

                return dt;
            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                _dba.close();
            }
        }
        public DataTable RetonaPedidosFaturar()
        {
            // Returns approved, not yet invoiced headers whose ksPedido is FATURADO and has a note
            // in ksNotaFiscal matched on nr_pedcli. A pedido with two notes yields two rows, and
            // one with no note is left out.
            DataBaseAccess _dba = new DataBaseAccess();
            try
            {
                if (!_dba.open())
                    throw new Exception(_dba.LastMessage);

                string cmd = @"SELECT     PED.pedidoSituacao, 
                                               PED.pedidoMotivoDescricao, 
		                                       PEDA.pedidoIdGerado, 
		                                       PEDA.pedidoId, 
                                               PEDA.cod_pedido,
		                                       PED.pedidoNumeroIntegracao, 
                                               NF.cod_estabel, 
                                               NF.serie, 
                                               NF.nr_nota_fis
                                    FROM         dbo.ksPedidoDortetec AS PEDA WITH (NOLOCK) 
					INNER JOIN dbo.ksPedido AS PED ON PED.pedidoId    = PEDA.pedidoIdGerado 					  
				    INNER JOIN dbo.ksNotaFiscal NF ON nf.nr_pedcli = PED.pedidoNumeroIntegracao
                                    WHERE  PEDA.pedidoAprovado = 1  AND  PEDA.pedidoFaturado is NULL  AND ped.pedidoSituacao='FATURADO'


					   ";

                DataTable dt = _dba.getDataTable(cmd, this);

                return dt;
            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                _dba.close();
            }
        }
        public DataTable RetonaPedidosEntrega()
        {
            // Returns the stage after invoicing: pedidoFaturado = 1 and pedidoFinalizado NULL or
            // 0, together with the note and the client's clienteIdERP. Every INNER JOIN must find
            // a match for the row to appear.
            DataBaseAccess _dba = new DataBaseAccess();
            try
            {
                if (!_dba.open())
                    throw new Exception(_dba.LastMessage);

                string cmd = @"SELECT PED.pedidoSituacao, 
       PED.pedidoMotivoDescricao, 
       PEDA.pedidoIdGerado, 
       PEDA.pedidoId, 
       PEDA.cod_pedido, 
       PED.pedidoNumeroIntegracao, 
       PED.estabelecimentoId, 
       kc.clienteIdERP, 
       PED.clienteId, 
       NF.cod_estabel, 
       NF.serie, 
       NF.nr_nota_fis
FROM dbo.ksPedidoDortetec AS PEDA WITH(NOLOCK)
     INNER JOIN dbo.ksPedido AS PED ON PED.pedidoId = PEDA.pedidoIdGerado
     INNER JOIN dbo.ksCliente kc ON PED.clienteId = kc.clienteId
     INNER JOIN dbo.ksNotaFiscal NF ON nf.nr_pedcli = PED.pedidoNumeroIntegracao
WHERE(PEDA.pedidoAprovado = 1)
     AND PEDA.pedidoFaturado = 1
     AND (PEDA.pedidoFinalizado IS NULL
          OR PEDA.pedidoFinalizado = 0)
     AND ped.pedidoSituacao = 'FATURADO'";

                DataTable dt = _dba.getDataTable(cmd, this);

                return dt;
            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                _dba.close();
            }
        }
        public DataTable RetonaPedidosEnviarNFPedidos()
        {
            // Returns the KsRetornoNotaDortetec rows still at Enviado = 0. A row leaves this list
            // once MarcaNotaEnviada writes a nonzero Enviado for its Chave.
            DataBaseAccess _dba = new DataBaseAccess();
            try
            {
                if (!_dba.open())
                    throw new Exception(_dba.LastMessage);

                string cmd = @"SELECT  
                               cod_estabel, 
                               serie, 
                               nr_nota_fis, 
                               Enviado, 
                               Retorno,
                               Chave
                        FROM KsRetornoNotaDortetec WITH(NOLOCK)
                        WHERE Enviado = 0";

                DataTable dt = _dba.getDataTable(cmd, this);

                return dt;
            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                _dba.close();
            }
        }
        public bool AlterarPedidoAprovacao()
        {
            // Writes the approval data, pedidoIdGerado and pedidoStatus for pedidoId over a
            // SqlConnection of its own. The DataBaseAccess supplies only the connection string and
            // is not opened here.
            DataBaseAccess _dba = new DataBaseAccess();
            SqlConnection _conn = null;
            SqlCommand _cmd = null;
            try
            {
                string cmd = @"UPDATE ksPedidoDortetec
                               SET 
                                pedidoAprovado =@pedidoAprovado
                                ,usuarioAprovacao =@usuarioAprovacao
                                ,DataAprovacao =@DataAprovacao
                                ,pedidoIdGerado=@pedidoIdGerado
                                ,pedidoStatus=@pedidoStatus
                              WHERE  pedidoId =@pedidoId";

                // The using block disposes the connection even if ExecuteNonQuery throws.
                using (_conn = new SqlConnection())
                {
                    _conn.ConnectionString = _dba.Connection.ConnectionString;
                    _cmd = new SqlCommand() { CommandType = CommandType.Text, CommandText = cmd, Connection = _conn };

                    _cmd.Parameters.Clear();

                    // This class's GetDataValue turns DateTime.MinValue and null into DBNull. A
                    // false pedidoAprovado or a 0 pedidoIdGerado is sent as false or 0, not as
                    // NULL.
                    _cmd.Parameters.AddWithValue("@pedidoAprovado", GetDataValue(this.pedidoAprovado)).DbType =
                    DbType.Boolean;

                    _cmd.Parameters.AddWithValue("@usuarioAprovacao", GetDataValue(this.usuarioAprovacao)).DbType =
                    DbType.String;

                    _cmd.Parameters.AddWithValue("@DataAprovacao", GetDataValue(this.DataAprovacao)).DbType =
                    DbType.DateTime;

                    _cmd.Parameters.AddWithValue("@pedidoIdGerado", GetDataValue(this.pedidoIdGerado)).DbType =
                    DbType.Int32;

                    _cmd.Parameters.AddWithValue("@pedidoId", GetDataValue(this.pedidoId)).DbType =
                    DbType.Int32;


                    _cmd.Parameters.AddWithValue("pedidoStatus", GetDataValue(this.pedidoStatus)).DbType =
                    DbType.String;

                    _conn.Open();
                    // The affected-row count is not read, so the method returns true even when no
                    // row has this pedidoId.
                    _cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                _dba.close();
            }
        }
        public bool FinalizarPedido()
        {
            // Marks the header finished and stores the integration message; the row must match
            // both pedidoId and pedidoIdGerado. The placeholders use this class's property names,
            // and this instance is passed to executeNonQuery along with the SQL.
            DataBaseAccess _dba = new DataBaseAccess();
            try
            {

                if (!_dba.open())
                    throw new Exception(_dba.LastMessage);

                string cmd = @"UPDATE  ksPedidoDortetec
                                   SET 
                                      pedidoFinalizado =@pedidoFinalizado
                                      ,pedidoFinalizadoData=@pedidoFinalizadoData,
                                      MsgRetornoIntegracao = @MsgRetornoIntegracao
                                 WHERE pedidoId=@pedidoId and pedidoIdGerado=@pedidoIdGerado";

                // A false result becomes an exception carrying LastMessage, so callers get either
                // true or an exception, never false.
                if (!_dba.executeNonQuery(cmd, this))
                    throw new Exception(_dba.LastMessage);

                return true;

            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                _dba.close();
            }
        }
        public bool FaturarPedido()
        {
            // Sets pedidoFaturado, its date and the message for the pedidoId and pedidoIdGerado
            // pair. Any non-NULL pedidoFaturado removes the row from RetonaPedidosFaturar, and
            // only 1 lets RetonaPedidosEntrega pick it up.
            DataBaseAccess _dba = new DataBaseAccess();
            try
            {

                if (!_dba.open())
                    throw new Exception(_dba.LastMessage);

                string cmd = @"UPDATE  ksPedidoDortetec
                                   SET 
                                      pedidoFaturado =@pedidoFaturado,
                                      pedidoFaturadoData =@pedidoFaturadoData,
                                      MsgRetornoIntegracao = @MsgRetornoIntegracao

                                WHERE pedidoId=@pedidoId and pedidoIdGerado=@pedidoIdGerado";

                if (!_dba.executeNonQuery(cmd, this))
                    throw new Exception(_dba.LastMessage);

                return true;

            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                _dba.close();
            }
        }
        public bool AtualizarMsgIntegracao()
        {
            // Updates only MsgRetornoIntegracao for the same pedidoId and pedidoIdGerado pair and
            // leaves all stage flags unchanged.
            DataBaseAccess _dba = new DataBaseAccess();
            try
            {

                if (!_dba.open())
                    throw new Exception(_dba.LastMessage);

                string cmd = @"UPDATE  ksPedidoDortetec
                                   SET                                       
                                      MsgRetornoIntegracao = @MsgRetornoIntegracao
                                WHERE pedidoId=@pedidoId and pedidoIdGerado=@pedidoIdGerado";

                if (!_dba.executeNonQuery(cmd, this))
                    throw new Exception(_dba.LastMessage);

                return true;

            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                _dba.close();
            }
        }

        /// <summary>
        /// Maps the two empty forms this class uses to DBNull: DateTime.MinValue for an unset
        /// DateTime, and null for a reference type or for an empty Nullable, which boxes to null.
        /// Other values pass through unchanged, so 0 stays 0 and false stays false.
        /// </summary>
        public static object GetDataValue(object value)
        {
            if (value is DateTime)
            {
                // The check goes through ToString and DateTime.Parse, so it ignores any precision
                // that ToString does not print. MinValue prints and parses back to MinValue.
                if (DateTime.Parse(value.ToString()).Equals(DateTime.MinValue))
                    return DBNull.Value;
            }
            else if (value == null)
            {
                return DBNull.Value;
            }

            return value;
        }


        public DataTable RetonaHistRepresentante()
        {
            // Reads KsHistRepresentante rows with Enviado = 0. It passes null instead of this to
            // getDataTable and uses no field of this instance.
            DataBaseAccess _dba = new DataBaseAccess();
            try
            {

                if (!_dba.open())
                    throw new Exception(_dba.LastMessage);


                string cmd = @"SELECT khr.ID, khr.ClienteId, khr.ClienteidERP, khr.RepresentanteIdOld, khr.RepresentanteId, khr.Medicoid, khr.Data, khr.Usuarioid, khr.Enviado FROM dbo.KsHistRepresentante khr WHERE Enviado=0 ";
                DataTable dt = _dba.getDataTable(cmd, null);

                return dt;
            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                _dba.close();
            }
        }
        public bool MarcaNotaEnviada()
        {
            // Records the send result for every KsRetornoNotaDortetec row whose Chave equals this
            // Chave, using Enviado, dataenvio and Retorno from this instance.
            DataBaseAccess _dba = new DataBaseAccess();
            try
            {

                if (!_dba.open())
                    throw new Exception(_dba.LastMessage);

                // sa is created on the first call and kept on the instance for later calls.
                if (sa == null)
                    CreateSA();


                string cmd = @"
                                UPDATE KsRetornoNotaDortetec
                                  SET 
                                      Enviado = @Enviado, 
                                      dataenvio = @dataenvio,
                                      Retorno    = @Retorno

                                WHERE Chave = @Chave
                                ";

                if (!_dba.executeNonQuery(cmd, this))
                    throw new Exception(_dba.LastMessage);

                return true;

            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                _dba.close();
            }
        }

        /// <summary>
        /// Null until CreateSA assigns it; within this class that happens only from
        /// MarcaNotaEnviada.
        /// </summary>
        public SQLAutomator sa = null;

    }
}
