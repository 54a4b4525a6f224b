/*
 * Wraps an InformarEstoqueRequest in an informarEstoque class for XML serialization.
 */
using System.Xml.Serialization;

namespace MELREREN
{
    public class informarEstoque
    {
        public InformarEstoqueRequest informarEstoqueRequest { get; set; }
    }

}
