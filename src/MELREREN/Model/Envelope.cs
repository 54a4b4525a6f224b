/*
 * Maps a SOAP envelope for XML deserialization; its Body holds a buscarPedidosResponse or an
 * informarEstoqueResponse element.
 */
using System;
using System.Xml.Serialization;

namespace MELREREN
{

    [Serializable]
    [XmlRoot(ElementName = "Body")]
    public class Body
    {
        [XmlElement(ElementName = "buscarPedidosResponse")]
        public Entity.BuscarPedidosResponse BuscarPedidosResponse { get; set; }

        [XmlElement(ElementName = "informarEstoqueResponse")]
        public InformarEstoqueResponse InformarEstoqueResponse { get; set; }
    }

    /// <summary>
    /// Without XmlRoot, the root element name defaults to "Envelope".
    /// </summary>
    [Serializable]
    public class Envelope
    {
        public Body Body { get; set; }
    }
}
