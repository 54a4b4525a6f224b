/*
 * Request and reply shapes for reporting stock. The request sends token, cnpj and an itens wrapper
 * whose list serializes as repeated item elements with ean, lote and quantidade.
 * EnvelopeInformarEstoque roots the XML as a SOAP Envelope in the SOAP 1.1 envelope namespace,
 * with a Body of ResponseBodyInformarEstoque<informarEstoque>. The reply's return element carries
 * status and message.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MELREREN
{
    /// <summary>
    /// Without XmlElement attributes, these properties serialize under their own names: token, cnpj
    /// and itens.
    /// </summary>
    public class InformarEstoqueRequest
    {
        public string token { get; set; }

        public string cnpj { get; set; }

        public ItensEstoque itens { get; set; }
    }

    public class ItensEstoque
    {
        [XmlElement(ElementName = "item")]
        public List<ItemEstoque> ItemEstoque { get; set; }
    }

    public class ItemEstoque
    {
        [XmlElement(ElementName = "ean")]
        public string Ean { get; set; }

        [XmlElement(ElementName = "lote")]
        public string Lote { get; set; }

        /// <summary>
        /// Stock quantity is an int, unlike the text quantities in the order reply.
        /// </summary>
        [XmlElement(ElementName = "quantidade")]
        public int Quantidade { get; set; }
    }

    [XmlRoot(ElementName = "Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    public class EnvelopeInformarEstoque
    {
        [XmlElement(ElementName = "Body")]
        public ResponseBodyInformarEstoque<informarEstoque> body { get; set; }
    }

    public class InformarEstoqueResponse
    {
        [XmlElement(ElementName = "return")]
        public InformarEstoqueResult InformarEstoqueResult { get; set; }
    }

    public class InformarEstoqueResult
    {
        [XmlElement(ElementName = "status")]
        public string status { get; set; }

        [XmlElement(ElementName = "message")]
        public string message { get; set; }
    }
}
