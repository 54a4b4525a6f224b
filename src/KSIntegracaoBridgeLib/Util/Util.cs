/*
 * Static helper that passes a value through to PedidoData.GetDataValue and returns its result
 * unchanged.
 */
using MELREREN.Entity.Data;

namespace KSIntegracaoBridgeLib.Util
{
    public class Util
    {
        public static object GetDataValue(object value)
        {
            return PedidoData.GetDataValue(value);
        }
    }
}
