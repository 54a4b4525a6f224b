/*
 * SOAP Body root whose informarEstoque child carries a payload of any type T.
 */
using System.Xml.Serialization;

namespace MELREREN
{
    [XmlRoot(ElementName = "Body", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    public class ResponseBodyInformarEstoque<T>
    {
        /// <summary>
        /// This attribute still applies to the property after the comment.
        /// </summary>
        [XmlElement(ElementName = "informarEstoque", Namespace = "http://integracao.example/api/server")]

        // Agregação
        public T informarEstoque { get; set; }
    }
}
