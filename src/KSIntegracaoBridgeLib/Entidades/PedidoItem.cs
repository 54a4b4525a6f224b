/*
 * Serializable class carrying a single integer property, pedidoId.
 */
using System;

namespace KRAFTSALES.DATAENTITIES.Entidades
{
    [Serializable]
    public class PedidoItem
    {
        public int pedidoId { get; set; }
    }
}
