// Stand-in for the application server that KNmRreva talks to, which can't be had here: the
// operations of IAppServerService for one session, on the server's SQLite database.
using System;
using System.Collections.Generic;
using System.Linq;
using KNmRrevaBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// Values that the caller sends go into SQL as parameters @p1, @p2, … in order. A packet is an
    /// object[] whose first item is an object[] of column names, followed by one object[] per row.
    /// Providers are the database's tables, and a row's key is its table's first column.
    /// </summary>
    public class Servicio : IAppServerService
    {
        private readonly SqliteConnection conexion;
        private readonly Dictionary<string, object> parametros = new Dictionary<string, object>();
        private object empresa;

        /// <summary>
        /// Null until ProgramLogin succeeds.
        /// </summary>
        public object Usuario { get; private set; }

        public Servicio(SqliteConnection conexion)
        {
            this.conexion = conexion;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            object[] paquete = Paquete("SELECT COD_USUA, TIP_USUA FROM USUARIOS WHERE COD_USUA = @p1 AND CLAVE_USUA = @p2", pDataIN);
            if (paquete.Length == 1)
            {
                pDataOUT = null;
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            pDataOUT = (object[])paquete[1];
            pStError = "";
            Usuario = pDataOUT[0];
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            if (Primero("SELECT COD_EMPR FROM EMPRESAS WHERE COD_EMPR = @p1", pDataIN[0]) == null)
            {
                throw new InvalidOperationException("La empresa " + pDataIN[0] + " no existe");
            }
            empresa = pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ruta(pStCodProg);
            Primero("INSERT INTO SALIDAS (COD_USUA, COD_PROG, FEC_SALI) VALUES (@p1, @p2, @p3)", Usuario, pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, codigo => (object)string.Join(" ", Ruta(codigo), pStParams, pStTipUsua, pStCodUsua));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            if (empresa == null)
            {
                throw new InvalidOperationException("No hay una empresa asignada");
            }
            return Convert.ToInt32(Primero("INSERT INTO RMT (COD_USUA, COD_EMPR, DATOS, FEC_GENE) VALUES (@p1, @p2, @p3, @p4); SELECT last_insert_rowid()",
                Usuario, empresa, string.Join("|", pDataIN), DateTime.Now));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Paquete((string)pDataIN[0], pDataIN.Skip(1));
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = null;
                pStError = ex.Message;
                return 1;
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            string sql = (string)Primero("SELECT SQL_SENT FROM SENTENCIAS WHERE NOM_SENT = @p1", pDataIN[0]);
            if (sql == null)
            {
                throw new InvalidOperationException("La sentencia " + pDataIN[0] + " no existe");
            }
            pDataOUT = Paquete(sql, pDataIN.Skip(1));
            return pDataOUT.Length - 1;
        }

        /// <summary>
        /// The names travel as one string, because the contract gives this operation no known
        /// types and an array cannot travel.
        /// </summary>
        public object AS_GetProviderNames()
        {
            return string.Join(",", Proveedores());
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string tabla = Tabla(ProviderName, out _);
            parametros[ProviderName] = Params;
            object[] paquete = Paquete(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + tabla : CommandText, Params);
            if (Count >= 0 && paquete.Length > Count + 1)
            {
                paquete = paquete.Take(Count + 1).ToArray();
            }
            RecsOut = paquete.Length - 1;
            return paquete;
        }

        /// <summary>
        /// Each row of the delta is inserted, or replaces the row with its key, in one transaction.
        /// When more rows fail than MaxErrors (-1: no limit) nothing is kept.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string tabla = Tabla(ProviderName, out string clave);
            object[] delta = (object[])Delta;
            string[] columnas = ((object[])delta[0]).Select(columna => Comillas((string)columna)).ToArray();
            int posicionClave = Array.IndexOf(columnas, clave);
            string sql = "INSERT OR REPLACE INTO " + tabla + " (" + string.Join(", ", columnas) + ") VALUES ("
                + string.Join(", ", columnas.Select((columna, i) => "@p" + (i + 1))) + ")";
            List<object> errores = new List<object>();
            Primero("BEGIN");
            foreach (object[] fila in delta.Skip(1))
            {
                try
                {
                    Primero(sql, fila);
                }
                catch (SqliteException ex)
                {
                    errores.Add(new object[] { posicionClave < 0 ? null : fila[posicionClave], ex.Message });
                }
            }
            ErrorCount = errores.Count;
            Primero(MaxErrors < 0 || ErrorCount <= MaxErrors ? "COMMIT" : "ROLLBACK");
            return ErrorCount == 0 ? null : errores.ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Tabla(ProviderName, out _);
            return parametros.TryGetValue(ProviderName, out object usados) ? usados : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string tabla = Tabla(ProviderName, out string clave);
            return Paquete("SELECT * FROM " + tabla + " WHERE " + clave + " = @p1", new[] { ((object[])Row)[0] });
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string tabla = Tabla(ProviderName, out string clave);
            return Paquete("SELECT * FROM " + tabla + " WHERE " + clave + " IN ("
                + string.Join(", ", Data.Select((valor, i) => "@p" + (i + 1))) + ")", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Tabla(ProviderName, out _);
            parametros[ProviderName] = Params;
            Paquete(CommandText, Params as object[] ?? new[] { Params });
        }

        private string[] Proveedores()
        {
            return Paquete("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null)
                .Skip(1).Select(fila => (string)((object[])fila)[0]).ToArray();
        }

        /// <summary>
        /// Gives the provider's table and its key column, both quoted; a provider that is no table
        /// faults.
        /// </summary>
        private string Tabla(string proveedor, out string clave)
        {
            if (!Proveedores().Contains(proveedor))
            {
                throw new InvalidOperationException("El proveedor " + proveedor + " no existe");
            }
            clave = Comillas((string)((object[])Paquete("SELECT * FROM " + Comillas(proveedor) + " LIMIT 0", null)[0])[0]);
            return Comillas(proveedor);
        }

        private static string Comillas(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        private string Ruta(object codigo)
        {
            string ruta = (string)Primero("SELECT PATH_PROG FROM PROGRAMAS WHERE COD_PROG = @p1", codigo);
            if (ruta == null)
            {
                throw new InvalidOperationException("El programa " + codigo + " no existe");
            }
            return ruta;
        }

        /// <summary>
        /// The first value of the first row, or null when there is none.
        /// </summary>
        private object Primero(string sql, params object[] valores)
        {
            object[] paquete = Paquete(sql, valores);
            return paquete.Length > 1 ? ((object[])paquete[1])[0] : null;
        }

        private object[] Paquete(string sql, IEnumerable<object> valores)
        {
            using (SqliteCommand comando = conexion.CreateCommand())
            {
                comando.CommandText = sql;
                int numero = 0;
                foreach (object valor in valores ?? Enumerable.Empty<object>())
                {
                    comando.Parameters.AddWithValue("@p" + ++numero, valor ?? DBNull.Value);
                }
                using (SqliteDataReader lector = comando.ExecuteReader())
                {
                    List<object> paquete = new List<object> { Enumerable.Range(0, lector.FieldCount).Select(i => (object)lector.GetName(i)).ToArray() };
                    while (lector.Read())
                    {
                        object[] fila = new object[lector.FieldCount];
                        lector.GetValues(fila);
                        paquete.Add(Array.ConvertAll(fila, valor => valor is DBNull ? null : valor));
                    }
                    return paquete.ToArray();
                }
            }
        }
    }
}
