// Stand-in for the application server: each session's answers are computed from its calls and the
// shared SQLite database of Program.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmIccorBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmIccorWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    class ServidorKNmIccor : IKNmIccorWCF
    {
        string usuario;
        object empresa;
        readonly Dictionary<string, object> parametros = new Dictionary<string, object>();

        void ValidarSesion()
        {
            if (usuario == null) throw new FaultException("Debe iniciar sesión");
        }

        /// <summary>
        /// Runs sql with valores in its ? placeholders and returns at most maximo rows (-1: all),
        /// each an object[] of its column values.
        /// </summary>
        static List<object[]> Consultar(string sql, IEnumerable<object> valores, int maximo = -1)
        {
            lock (Program.BaseDatos)
            using (var comando = Program.BaseDatos.CreateCommand())
            {
                comando.CommandText = sql;
                foreach (var valor in valores) comando.Parameters.Add(new SqliteParameter { Value = valor });
                var filas = new List<object[]>();
                using (var lector = comando.ExecuteReader())
                {
                    while ((maximo < 0 || filas.Count < maximo) && lector.Read())
                    {
                        var fila = new object[lector.FieldCount];
                        lector.GetValues(fila);
                        filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                    }
                }
                return filas;
            }
        }

        /// <summary>The first values, as many as sql has ? placeholders.</summary>
        static IEnumerable<object> ParaMarcadores(string sql, object[] valores)
        {
            return valores.Take(sql.Count(c => c == '?'));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (Equals(pDataIN[0], Program.Usuario) && Equals(pDataIN[1], Program.Clave))
            {
                usuario = Program.Usuario;
                pDataOUT = new object[] { usuario };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            try
            {
                pDataOUT = Consultar((string)pDataIN[0], pDataIN.Skip(1)).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            ValidarSesion();
            var sql = CommandText == "" ? "select * from " + ProviderName : CommandText;
            parametros[ProviderName] = Params;
            var filas = Consultar(sql, ParaMarcadores(sql, Params), Count);
            RecsOut = filas.Count;
            return filas.ToArray<object>();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            parametros[ProviderName] = Params;
            Consultar(CommandText, ParaMarcadores(CommandText, Params as object[] ?? new[] { Params }));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            ValidarSesion();
            object valores;
            return parametros.TryGetValue(ProviderName, out valores) ? valores : null;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ValidarSesion();
            var errores = new List<object>();
            ErrorCount = 0;
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    var marcadores = string.Join(", ", fila.Select(v => "?"));
                    Consultar("insert into " + ProviderName + " values (" + marcadores + ")", fila);
                }
                catch (SqliteException ex)
                {
                    errores.Add(ex.Message);
                    if (++ErrorCount > MaxErrors && MaxErrors >= 0) break;
                }
            }
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            return Consultar("select * from " + ProviderName + " where rowid = ?", new[] { Row }).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            var tablas = Consultar("select name from sqlite_master where type = 'table' order by name", new object[0]);
            return string.Join(",", tablas.Select(fila => fila[0]));
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            ValidarSesion();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            empresa = pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Consultar("insert into SALIDAS(PROGRAMA, USUARIO, EMPRESA, FECHA) values (?, ?, ?, ?)",
                new[] { pStCodProg, usuario, empresa, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pArrPrograma.Select(codigo =>
            {
                var filas = Consultar("select RUTA from PROGRAMAS where CODIGO = ?", new[] { codigo });
                return (object)(filas.Count == 0 ? "" : filas[0][0] + " " + pStParams);
            }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            lock (Program.BaseDatos)
            {
                Consultar("insert into RMT(DATOS) values (?)", new object[] { string.Join(",", pDataIN) });
                return Convert.ToInt32(Consultar("select last_insert_rowid()", new object[0])[0][0]);
            }
        }
    }
}
