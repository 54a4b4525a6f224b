/*
 * Reads the configuration row for one key from ksParametrosConfig. Set parametroKey, then call
 * ListarFiltro, which opens its own connection, returns the key and value columns and closes the
 * connection on every path. An unknown key yields an empty table.
 */
using DataBaseAccessLib;
using System;
using System.Data;

namespace MELREREN.Entity.Data
{
    public class ParametrosConfig
    {
        public string parametroKey { get; set; }

        public DataTable ListarFiltro()
        {
            DataBaseAccess _dba = new DataBaseAccess();
            try
            {
                if (!_dba.open())
                    throw new Exception(_dba.LastMessage);

                string cmd = @"SELECT parametroKey, parametroValue FROM ksParametrosConfig WITH(NOLOCK) WHERE parametroKey = @parametroKey";

                // The @parametroKey placeholder is filled from this object's parametroKey
                // property.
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
    }
}
