/*
 * Runs text SQL against one SQL Server connection built from the KSIntegracao connection string.
 * Every command is bound to the shared Connection. executeNonQuery needs that connection opened
 * first by open, while SqlDataAdapter.Fill opens and closes it itself when it is closed.
 * Parameters come from matching each @name in the SQL to a public property of that name on the
 * source object, converted through Util.GetDataValue. Failures in open and executeNonQuery return
 * false and leave the message in LastMessage, while getDataTable rethrows.
 */
using KSIntegracaoBridgeLib.Util;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DataBaseAccessLib
{
    public class DataBaseAccess
    {
        public SqlConnection Connection { get; set; }

        /// <summary>
        /// Keeps the last error text from open or executeNonQuery and is not cleared when a later
        /// call succeeds.
        /// </summary>
        public string LastMessage { get; set; }

        public DataBaseAccess()
        {
            Connection = new SqlConnection(ConfigurationManager.ConnectionStrings["KSIntegracao"].ConnectionString);
        }

        public bool open()
        {
            try
            {
                Connection.Open();
                return true;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
                return false;
            }
        }

        public void close()
        {
            Connection.Close();
        }

        public DataTable getDataTable(string sql, object source)
        {
            try
            {
                DataTable dt = new DataTable();
                using (SqlDataAdapter da = new SqlDataAdapter(CriarComando(sql, source)))
                {
                    da.Fill(dt);
                }
                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool executeNonQuery(string sql, object source)
        {
            try
            {
                CriarComando(sql, source).ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                LastMessage = ex.Message;
                return false;
            }
        }

        private SqlCommand CriarComando(string sql, object source)
        {
            SqlCommand _cmd = new SqlCommand() { CommandType = CommandType.Text, CommandText = sql, Connection = Connection };

            if (source != null)
            {
                // Each distinct name is bound once, so "a=@id OR b=@id" yields one @id parameter,
                // and a name with no matching property stays unbound.
                foreach (string nome in Regex.Matches(sql, @"@(\w+)").Cast<Match>().Select(m => m.Groups[1].Value).Distinct())
                {
                    PropertyInfo prop = source.GetType().GetProperty(nome);
                    if (prop != null)
                        _cmd.Parameters.AddWithValue("@" + nome, Util.GetDataValue(prop.GetValue(source, null)));
                }
            }
            return _cmd;
        }
    }
}
