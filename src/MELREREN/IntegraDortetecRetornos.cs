/*
 * Result holders for the calls made through IntegraDortetec, most with a status of "OK" or "ERRO"
 * and a message. IntegraDortetecLogar also returns the token that every later call needs.
 * XMLRequest/XMLResponse keep the raw SOAP text, and on a failed login the response holds the
 * server's fault text. IntegraDortetecAceitarPedido serves as both request and result.
 * IntegraDortetecEntregarNF and its Response type split request from reply, with capitalised
 * Status/Message.
 */
using MELREREN.Entity.Data;
using System;
using System.Collections.Generic;

namespace MELREREN
{
    [Serializable]
    public class IntegraDortetecLogar
    {
        public string token { get; set; }
        public string status { get; set; }
        public string message { get; set; }
        public string XMLRequest { get; set; }
        public string XMLResponse { get; set; }
    }

    [Serializable]
    public class IntegraDortetecBuscarPedidos
    {
        public string status { get; set; }
        public string message { get; set; }
        public List<PedidoData> ListPedidos { get; set; }
    }

    [Serializable]
    public class IntegraDortetecAceitarPedido
    {
        public string token { get; set; }
        /// <summary>
        /// Set by the caller: the service's order code and, for an acceptance, the local order id
        /// sent back as NumeroPedidoDistribuidor.
        /// </summary>
        public int CodPedido { get; set; }
        /// <summary>
        /// "S" accepts and "N" refuses. A refusal carries Motivo, which the server echoes in its
        /// message.
        /// </summary>
        public string Aceite { get; set; }
        public int NumeroPedidoDistribuidor { get; set; }
        /// <summary>
        /// Sent as yyyy-MM-dd text, as the callers format it.
        /// </summary>
        public string PrazoEntrega { get; set; }
        public string Motivo { get; set; }
        /// <summary>
        /// Filled from the reply on the same object that carried the request.
        /// </summary>
        public string status { get; set; }
        public string message { get; set; }
    }

    [Serializable]
    public class IntegraDortetecFaturarPedido
    {
        public string status { get; set; }
        public string message { get; set; }
        public string XMLRequest { get; set; }
        public string XMLResponse { get; set; }
    }

    [Serializable]
    public class IntegraDortetecInformarEstoque
    {
        public string status { get; set; }
        public string message { get; set; }
    }

    [Serializable]
    public class IntegraDortetecInformarNFDevolucao
    {
        public string status { get; set; }
        public string message { get; set; }
    }

    [Serializable]
    public class IntegraDortetecCancelarNF
    {
        public string status { get; set; }
        public string message { get; set; }
    }

    [Serializable]
    public class IntegraDortetecNFPedido
    {
        public string status { get; set; }
        public string message { get; set; }
        /// <summary>
        /// Holds the reply XML of the NF call, which contains an NFPedidoResponse element.
        /// </summary>
        public string nf { get; set; }
    }

    [Serializable]
    public class IntegraDortetecEntregarNF
    {
        public string token { get; set; }
        /// <summary>
        /// The NF access key. An unknown key makes the delivery call answer ERRO.
        /// </summary>
        public string chave { get; set; }
        public DateTime dataEntrega { get; set; }
    }

    [Serializable]
    public class IntegraDortetecEntregarNFResponse
    {
        public string Status { get; set; }
        public string Message { get; set; }
    }
}
