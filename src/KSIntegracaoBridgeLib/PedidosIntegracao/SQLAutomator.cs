/*
 * Holds an entity object, a table name, a key name and arrays of field names to include and
 * exclude, all set once by the constructor. The values are stored as given, with no null checks,
 * so the arrays are shared by reference with the caller.
 */
namespace KSIntegracaoBridgeLib.PedidosIntegracao
{
    public class SQLAutomator
    {
        private object entidade;
        private string tabela;
        private string chave;
        private string[] camposIncluir;
        private string[] camposExcluir;

        public SQLAutomator(object entidade, string tabela, string chave, string[] camposIncluir, string[] camposExcluir)
        {
            this.entidade = entidade;
            this.tabela = tabela;
            this.chave = chave;
            this.camposIncluir = camposIncluir;
            this.camposExcluir = camposExcluir;
        }
    }
}
