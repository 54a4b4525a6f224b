/*
 * Describes the XML shape of the order search reply for XmlSerializer: a return element with
 * status, message and a pedidos wrapper holding repeated item elements. Item is used at two
 * levels. An order item carries cod_pedido, payment, address, cnpj and its own nested itens. A
 * line item carries ean, sku, nome, quantity and prices. Each instance fills only the group
 * matching its level. Every value, numbers included, is read as a string.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MELREREN.Entity
{
    [Serializable]
    public class BuscarPedidosResponse
    {
        [XmlElement(ElementName = "return")]
        public Return Return { get; set; }
    }

    [Serializable]
    public class Return
    {
        [XmlElement(ElementName = "status")]
        public string Status { get; set; }

        [XmlElement(ElementName = "message")]
        public string Message { get; set; }

        [XmlElement(ElementName = "pedidos")]
        public Itens Pedidos { get; set; }
    }

    [Serializable]
    public class Itens
    {
        /// <summary>
        /// XmlElement on the list makes each item a direct repeated child of the wrapper, with no
        /// extra list element.
        /// </summary>
        [XmlElement(ElementName = "item")]
        public List<Item> Item { get; set; }
    }

    [Serializable]
    public class Item
    {
        [XmlElement(ElementName = "cod_pedido")]
        public string Cod_pedido { get; set; }

        [XmlElement(ElementName = "condicao")]
        public string Condicao { get; set; }

        [XmlElement(ElementName = "forma")]
        public string Forma { get; set; }

        [XmlElement(ElementName = "logradouro")]
        public string Logradouro { get; set; }

        [XmlElement(ElementName = "numero")]
        public string Numero { get; set; }

        [XmlElement(ElementName = "complemento")]
        public string Complemento { get; set; }

        [XmlElement(ElementName = "bairro")]
        public string Bairro { get; set; }

        [XmlElement(ElementName = "cep")]
        public string Cep { get; set; }

        [XmlElement(ElementName = "cidade")]
        public string Cidade { get; set; }

        [XmlElement(ElementName = "uf")]
        public string Uf { get; set; }

        [XmlElement(ElementName = "cnpj")]
        public string Cnpj { get; set; }

        /// <summary>
        /// An order's lines reuse the same Itens/Item types, so the structure nests one level:
        /// pedidos/item/itens/item.
        /// </summary>
        [XmlElement(ElementName = "itens")]
        public Itens Itens { get; set; }

        [XmlElement(ElementName = "ean")]
        public string Ean { get; set; }

        [XmlElement(ElementName = "sku")]
        public string Sku { get; set; }

        [XmlElement(ElementName = "nome")]
        public string Nome { get; set; }

        /// <summary>
        /// Quantity and both prices stay as text here, exactly as the reply writes them.
        /// </summary>
        [XmlElement(ElementName = "quantidade")]
        public string Quantidade { get; set; }

        [XmlElement(ElementName = "valor_unitario")]
        public string Valor_unitario { get; set; }

        [XmlElement(ElementName = "valor_total")]
        public string Valor_total { get; set; }
    }
}
