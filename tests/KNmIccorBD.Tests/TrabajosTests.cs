/*
 * Exercises one KNmIccor method per test against the fixture's server and checks both the returned
 * values and the resulting table contents, read back through EjecutarSQL. The database is shared
 * by every session and lasts until a restart, so each test creates tables under its own names. Sql
 * wraps EjecutarSQL and asserts that it succeeded. TablaLenta makes inserts slow and the client
 * impatient, so a test can show that a call that timed out still changed the table only once.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmIccorBD;
using Xunit;

namespace KNmIccorBD.Tests
{
    /// <summary>One test a job of KNmIccor, through the stand-in application server.</summary>
    [Collection("Servidor")]
    public class TrabajosTests
    {
        readonly ServidorFixture servidor;
        public TrabajosTests(ServidorFixture servidor) { this.servidor = servidor; }

        /// <summary>Runs sql with valores in its ? placeholders and returns the rows.</summary>
        static object[] Sql(KNmIccor iccor, string sql, params object[] valores)
        {
            // The server binds every element after the first to the placeholders. For example,
            // Sql(iccor, "insert into SQL1 values (?, ?)", 1L, "uno") sends {"insert ...", 1L,
            // "uno"}.
            Assert.Equal(0, iccor.EjecutarSQL(new object[] { sql }.Concat(valores).ToArray(), out var filas, out var error));
            Assert.Equal("", error);
            return (object[])filas;
        }

        /// <summary>
        /// Creates the table nombre(A), whose every insert keeps the server busy for some seconds,
        /// and makes iccor's channel give up on a call after one second.
        /// </summary>
        static void TablaLenta(KNmIccor iccor, string nombre)
        {
            Sql(iccor, $"create table {nombre}(A)");
            Sql(iccor, $"create table {nombre}_N(X)");
            // The recursive query fills the helper table with the numbers 1 to 400.
            Sql(iccor, $"insert into {nombre}_N with recursive c(x) as (select 1 union all select x + 1 from c where x < 400) select x from c");
            // The trigger cross-joins three copies of that table, 400 × 400 × 400 = 64,000,000
            // combinations. Every X is at least 1, so no sum is 0, yet SQLite still has to test
            // them all.
            Sql(iccor, $"create trigger {nombre}_DEMORA after insert on {nombre} begin " +
                $"select count(*) from {nombre}_N a, {nombre}_N b, {nombre}_N c where a.X + b.X + c.X = 0; end");
            // Reads KNmIccor's private field "com" by reflection. The name must match that field,
            // or GetValue gets null.
            var canal = (IContextChannel)typeof(KNmIccor).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(iccor);
            canal.OperationTimeout = TimeSpan.FromSeconds(1);
        }

        [Fact]
        public void ProgramLogin_AceptaLaClaveYRechazaOtra()
        {
            using var iccor = new KNmIccor();
            iccor.Set_Appserver("127.0.0.1", servidor.Puerto);
            // A wrong password is answered with code 1 and the server's message, not with an
            // exception. The same object can then log in with the right password.
            Assert.Equal(1, iccor.ProgramLogin(new object[] { ServidorFixture.Usuario, "otra" }, out _, out var error));
            Assert.Equal("Usuario o clave no válidos", error);
            Assert.Equal(0, iccor.ProgramLogin(new object[] { ServidorFixture.Usuario, ServidorFixture.Clave }, out var datos, out _));
            Assert.Equal(new object[] { ServidorFixture.Usuario }, datos);
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOElError()
        {
            using var iccor = servidor.Conectar();
            Sql(iccor, "create table SQL1(A, B)");
            Sql(iccor, "insert into SQL1 values (?, ?)", 1L, "uno");
            Assert.Equal(new object[] { new object[] { 1L, "uno" } }, Sql(iccor, "select * from SQL1"));

            // SQLite errors are caught by the server and come back as code 1, no rows and SQLite's
            // message, not as an exception.
            Assert.Equal(1, iccor.EjecutarSQL(new object[] { "select * from NINGUNA" }, out var filas, out var error));
            Assert.Empty((object[])filas);
            Assert.Contains("no such table: NINGUNA", error);

            // A statement that outlasts the client's timeout is reported, not sent again.
            TablaLenta(iccor, "SQL_LENTA");
            Assert.Throws<COMException>(() => iccor.EjecutarSQL(new object[] { "insert into SQL_LENTA values (1)" }, out _, out _));
            // Exactly one row shows the insert was carried out once even though the client gave up
            // on it.
            Assert.Single(Sql(iccor, "select * from SQL_LENTA"));
        }

        [Fact]
        public void AS_GetRecords_LimitaFilasYNormalizaParams()
        {
            using var iccor = servidor.Conectar();
            Sql(iccor, "create table REC(A, B)");
            Sql(iccor, "insert into REC values (1, 'a'), (2, 'b'), (3, 'c')");
            object propio = null;

            object parametros = DBNull.Value;
            // The server reads the whole table only when CommandText arrives as "", so getting
            // rows back means the null was sent as empty. Count 2 stops the reader after two of
            // the three rows.
            var filas = (object[])iccor.AS_GetRecords("REC", 2, out var cuantas, 0, null, ref parametros, ref propio);
            Assert.Equal(2, cuantas);
            Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" } }, filas);
            // DBNull.Value Params is expected back as "", and the server kept {""}. "select * from
            // REC" has no ?, so no value is bound.
            Assert.Equal("", parametros);
            Assert.Equal(new object[] { "" }, iccor.AS_GetParams("REC", ref propio));

            parametros = 3L;
            filas = (object[])iccor.AS_GetRecords("REC", -1, out cuantas, 0, "select B from REC where A = ?", ref parametros, ref propio);
            Assert.Equal(new object[] { new object[] { "c" } }, filas);
            // A single value is stored as a one-element array.
            Assert.Equal(new object[] { 3L }, iccor.AS_GetParams("REC", ref propio));

            parametros = new object[] { 1L, 3L };
            filas = (object[])iccor.AS_GetRecords("REC", -1, out cuantas, 0, "select B from REC where A in (?, ?)", ref parametros, ref propio);
            Assert.Equal(2, cuantas);
            Assert.Equal(new object[] { 1L, 3L }, iccor.AS_GetParams("REC", ref propio));
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertaElDeltaYCuentaErrores()
        {
            using var iccor = servidor.Conectar();
            Sql(iccor, "create table DELTA(A, B)");
            object propio = null;
            var delta = new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" } };
            // The server returns null when no row failed, and the client is expected to hand that
            // back as DBNull.Value.
            Assert.Equal(DBNull.Value, iccor.AS_ApplyUpdates("DELTA", delta, -1, out var errores, ref propio));
            Assert.Equal(0, errores);
            Assert.Equal(delta, Sql(iccor, "select * from DELTA"));

            delta = new object[] { new object[] { 3L, "c", "de más" }, new object[] { 4L, "d" } };
            // The first row has three values for two columns, so its insert fails. MaxErrors -1
            // sets no limit, so the server goes on and inserts the second row, leaving 2 + 1 = 3
            // rows.
            var mensajes = (object[])iccor.AS_ApplyUpdates("DELTA", delta, -1, out errores, ref propio);
            Assert.Equal(1, errores);
            Assert.Single(mensajes);
            Assert.Equal(3, Sql(iccor, "select * from DELTA").Length);

            // A delta that outlasts the client's timeout is reported, not applied again.
            TablaLenta(iccor, "DELTA_LENTA");
            Assert.Throws<COMException>(() => iccor.AS_ApplyUpdates("DELTA_LENTA", new object[] { new object[] { 1L } }, -1, out errores, ref propio));
            Assert.Single(Sql(iccor, "select * from DELTA_LENTA"));
        }

        [Fact]
        public void AS_Execute_CambiaLaTabla()
        {
            using var iccor = servidor.Conectar();
            Sql(iccor, "create table EXE(A)");
            object parametros = "valor", propio = null;
            // The server wraps a value that is not an array into one element, which fills the
            // single ?.
            iccor.AS_Execute("EXE", "insert into EXE values (?)", ref parametros, ref propio);
            Assert.Equal(new object[] { new object[] { "valor" } }, Sql(iccor, "select * from EXE"));
        }

        [Fact]
        public void AS_GetParams_DevuelveLosUltimosDelProveedor()
        {
            using var iccor = servidor.Conectar();
            object parametros = new object[] { 7L }, propio = null;
            // Nothing is stored for a provider until a call names it; the server keeps the last
            // Params per provider for this session.
            Assert.Null(iccor.AS_GetParams("PAR", ref propio));
            iccor.AS_Execute("PAR", "select ?", ref parametros, ref propio);
            Assert.Equal(new object[] { 7L }, iccor.AS_GetParams("PAR", ref propio));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFilaDelRowid()
        {
            using var iccor = servidor.Conectar();
            Sql(iccor, "create table FILA(A)");
            Sql(iccor, "insert into FILA values ('uno'), ('dos')");
            object propio = null;
            // Row 2L is matched against SQLite's rowid, which is 2 for 'dos', the second row
            // inserted.
            Assert.Equal(new object[] { "dos" }, iccor.AS_RowRequest("FILA", 2L, 0, ref propio));
        }

        [Fact]
        public void AS_DataRequest_EnviaDBNullComoCadenaVacia()
        {
            using var iccor = servidor.Conectar();
            // The server echoes Data unchanged, so {""} is what the client sent for DBNull.Value.
            Assert.Equal(new object[] { "" }, iccor.AS_DataRequest("DATOS", DBNull.Value));
        }

        [Fact]
        public void AS_GetProviderNames_NombraLasTablas()
        {
            using var iccor = servidor.Conectar();
            Sql(iccor, "create table PROVEEDOR(A)");
            var nombres = ((string)iccor.AS_GetProviderNames()).Split(',');
            Assert.Contains("PROVEEDOR", nombres);
            // SALIDAS is one of the tables the server creates at start, so it is listed even
            // though this test did not create it.
            Assert.Contains("SALIDAS", nombres);
        }

        [Fact]
        public void Generic_DevuelveLoEnviado()
        {
            using var iccor = servidor.Conectar();
            Assert.Equal(2, iccor.Generic(new object[] { 1L, "a" }, out var datos));
            Assert.Equal(new object[] { 1L, "a" }, datos);
            // DBNull.Value goes out as the one-element array {""}, so the count is 1.
            Assert.Equal(1, iccor.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHoraDelServidor()
        {
            using var iccor = servidor.Conectar();
            // Server and tests run on the same machine, so one minute each way is enough slack.
            Assert.InRange(iccor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RegistraUsuarioYEmpresa()
        {
            using var iccor = servidor.Conectar();
            iccor.AsignaEmpresa(new object[] { "E01" });
            // ActualizarSalidas stores the user and the company set by AsignaEmpresa in this
            // session. FECHA is left out of the comparison because it holds the server's current
            // time.
            iccor.ActualizarSalidas("PRG1");
            Assert.Equal(new object[] { new object[] { "PRG1", ServidorFixture.Usuario, "E01" } },
                Sql(iccor, "select PROGRAMA, USUARIO, EMPRESA from SALIDAS where PROGRAMA = ?", "PRG1"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveRutasEnOrden()
        {
            using var iccor = servidor.Conectar();
            Sql(iccor, "insert into PROGRAMAS values ('PA', '/pa'), ('PB', '/pb')");
            iccor.BuscarPathProgramaArreglo(new object[] { "PB", "PX", "PA" }, "-p", "", "", out var rutas);
            // Codes are looked up in PROGRAMAS, which the server creates at start, and answered in
            // input order. A code found gives its path, a space and pStParams; an unknown code
            // such as PX gives "".
            Assert.Equal(new object[] { "/pb -p", "", "/pa -p" }, rutas);
        }

        [Fact]
        public void GenerarRMT_NumeraConsecutivo()
        {
            using var iccor = servidor.Conectar();
            var primero = iccor.GenerarRMT(new object[] { "a", 1L });
            var segundo = iccor.GenerarRMT(new object[] { "b" });
            Assert.Equal(primero + 1, segundo);
            // RMT.ID is an INTEGER PRIMARY KEY, so the two inserts get consecutive rowids. The
            // values are joined with commas, so {"a", 1L} is stored as "a,1".
            Assert.Equal(new object[] { new object[] { "a,1" }, new object[] { "b" } },
                Sql(iccor, "select DATOS from RMT where ID in (?, ?) order by ID", (long)primero, (long)segundo));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            using var iccor = servidor.Conectar();
            iccor.Dispose();
            // After Dispose, calls are expected to throw a COMException. The using then disposes
            // the object a second time, which must not throw.
            Assert.Throws<COMException>(() => iccor.BuscarFechaServidor());
        }
    }
}
