/*
 * Plain data holders for an address: one class keeps contact and postal fields as strings, and
 * another pairs two of them, Faturamento and Entrega. Nothing here validates or formats values, so
 * unset fields stay null.
 */
using KSIntegracaoBridgeLib.Util;
using System;

namespace MELREREN.Entity.Data
{
    public class EnderecoData
    {

        public String Responsavel { get; set; }
        public String Telefone1 { get; set; }
        public String Telefone2 { get; set; }
        public String Cep { get; set; }
        public String Logradouro { get; set; }
        public String Numero { get; set; }
        public String Complemento { get; set; }
        public String Bairro { get; set; }

        public String Cidade { get; set; }

        public String Estado { get; set; }
    }



    [Serializable]
    public class EnderecosData
    {
        /// <summary>
        /// Public fields rather than properties; null until assigned.
        /// </summary>
        public EnderecoData Faturamento;

        public EnderecoData Entrega;
    }
}
