/*
 * Serializable class holding two independent string properties, Cpf_cnpj and clienteCnpj.
 */
using System;

namespace MELREREN.Entity.Data
{
    [Serializable]
    public class ClienteData
    {
        public string Cpf_cnpj { get; set; }

        public string clienteCnpj { get; set; }
    }
}
