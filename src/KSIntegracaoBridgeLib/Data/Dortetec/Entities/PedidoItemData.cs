/*
 * Stores and reads the item lines of orders received for integration, in ksPedidoItemDortetec.
 * IncluirDortetec writes one line through the caller's SqlCommand, keyed by the inherited
 * pedidoId. ListaritensPedido reads lines back with catalogue data from KsItem and related tables,
 * and RecusarItem marks a line refused by pedidoId and ean.
 */
using DataBaseAccessLib;
using KRAFTSALES.DATAENTITIES.Entidades;
using KSIntegracaoBridgeLib.Util;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace MELREREN.Entity.Data
{
    [Serializable]
    public class PedidoItemData : PedidoItem
    {
        /// <summary>
        /// Links the line to the catalogue: ListaritensPedido joins KsItem where
        /// itemInfComplementar equals it, and RecusarItem uses it with pedidoId to find the line.
        /// </summary>
        public string Ean { get; set; }
        public string Sku { get; set; }
        public string Nome { get; set; }
        public string Lote { get; set; }
        public Nullable<float> Quantidade { get; set; }
        public Nullable<float> Valor_unitario { get; set; }
        public Nullable<float> Valor_total { get; set; }
        /// <summary>
        /// Not written by IncluirDortetec; RecusarItem sets it together with motivoRecusa.
        /// </summary>
        public Boolean recusado { get; set; }
        public string motivoRecusa { get; set; }

        /// <summary>
        /// Replaces the caller's command text and parameters with an INSERT of one line. pedidoId
        /// must already hold the header's pedidoId read back by PedidoData.Incluir, because
        /// ListaritensPedido joins the line to its header on that column.
        /// </summary>
        public void IncluirDortetec(SqlCommand _comm)
        {

            try
            {
                _comm.CommandText = @"                               
                       
                                INSERT INTO [dbo].[ksPedidoItemDortetec]
                               ([pedidoId]
                               ,[ean]
                               ,[sku]
                               ,[nome]
                               ,[quantidade]
                               ,[valor_unitario]
                               ,[valor_total])
                                VALUES
                               (@pedidoId
                               ,@ean
                               ,@sku
                               ,@nome
                               ,@quantidade
                               ,@valor_unitario
                               ,@valor_total)";
                _comm.Parameters.Clear();

                _comm.Parameters.AddWithValue("@pedidoId", this.pedidoId).DbType =
                DbType.Int32;

                _comm.Parameters.AddWithValue("@ean", Util.GetDataValue(this.Ean)).DbType =
                DbType.String;

                _comm.Parameters.AddWithValue("@sku", Util.GetDataValue(this.Sku)).DbType =
                DbType.String;

                _comm.Parameters.AddWithValue("@nome", Util.GetDataValue(this.Nome)).DbType =
                DbType.String;

                // Quantidade and both values are float? but are sent as Double. A value such as
                // 0.1f therefore reaches SQL as its float approximation, slightly above 0.1,
                // rather than exactly 0.1.
                _comm.Parameters.AddWithValue("@quantidade", Util.GetDataValue(this.Quantidade)).DbType =
                DbType.Double;

                _comm.Parameters.AddWithValue("@valor_unitario", Util.GetDataValue(this.Valor_unitario)).DbType =
                DbType.Double;

                _comm.Parameters.AddWithValue("@valor_total", Util.GetDataValue(this.Valor_total)).DbType =
                DbType.Double;

                _comm.ExecuteNonQuery();


            }
            catch (Exception ex)
            {
                throw ex;
            }

        }



        public DataTable ListaritensPedido()
        {

            // Here pedidoId is matched against the header's cod_pedido, not its pedidoId, so 1234
            // gives AND pA.cod_pedido = '1234'. With pedidoId 0 or less the filter is dropped and
            // the lines of all orders are returned.
            DataBaseAccess _dba = new DataBaseAccess();
            try
            {
                if (!_dba.open())
                    throw new Exception(_dba.LastMessage);

                // The INNER JOINs drop any line whose ean has no KsItem, or whose item lacks a
                // unit, commercial family, material family or manufacturer row. gravado and
                // informado are constant 'true' strings, and ISNULL turns missing flags into 0.
                string cmd = String.Format(@"
                                            SELECT 
I.itemId,
I.itemDescricao,
pedI.ean,
pedI.nome,
pedI.pedidoId,
pedI.quantidade,
pedI.sku,
pedI.valor_total,
pedI.valor_unitario,
UM.unidadeMedidaSigla, 
FCM.familiaComercialDescricao, 
I.itemControlado, 
I.itemInfComplementar,
I.codidentific,
'true' AS gravado, 
'true' AS informado, 
FMT.familiaMaterialId,
FBT.fabricanteId,
ISNULL(I.itemConv118,0) AS itemConv118,
ISNULL(I.itemIsentoIcms,0) AS itemIsentoIcms
from ksPedidoItemDortetec pedI WITH (NOLOCK)
inner join KsItem I on (I.itemInfComplementar =pedI.ean)
INNER JOIN ksUnidadeMedida UM WITH (NOLOCK) on (UM.unidadeMedidaId = I.UnidadeMedidaId)
INNER JOIN KsFamiliaComercial FCM WITH (NOLOCK) ON FCM.familiaComercialId = I.familiaComercialId 
INNER JOIN ksFamiliaMaterial FMT WITH (NOLOCK) ON FMT.familiaMaterialId = I.familiaMaterialId 
INNER JOIN ksFabricante FBT WITH (NOLOCK) ON FBT.fabricanteId = I.fabricanteId 
join ksPedidoDortetec pA (nolock) on pA.pedidoId = pedI.pedidoId
LEFT JOIN ksItemIsentoFrete AS IIF WITH (NOLOCK) ON	(IIF.itemId	=	I.itemid) WHERE 1 =1 {0} ", (this.pedidoId > 0 ? "AND pA.cod_pedido = '" + this.pedidoId.ToString() + "'" : string.Empty));

                DataTable dt = _dba.getDataTable(cmd, this);

                return dt;
            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                _dba.close();
            }
        }
        public bool RecusarItem()
        {
            // Updates every line of order pedidoId that has this Ean. The placeholders @recusado,
            // @motivoRecusa, @pedidoId and @Ean share the property names, and this instance goes
            // to executeNonQuery with the SQL; the method returns true or throws.
            DataBaseAccess _dba = new DataBaseAccess();
            try
            {

                if (!_dba.open())
                    throw new Exception(_dba.LastMessage);

                string cmd = @"
                    UPDATE ksPedidoItemDortetec
                       SET
                          recusado= @recusado,
                          motivoRecusa=@motivoRecusa
                     WHERE  pedidoId =@pedidoId AND ean =@Ean";

                if (!_dba.executeNonQuery(cmd, this))
                    throw new Exception(_dba.LastMessage);

                return true;

            }
            catch (Exception ex)
            {
                throw ex;

            }
            finally
            {
                _dba.close();
            }
        }
    }
}
