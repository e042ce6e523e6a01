/*
 * Checks how KNmIccor reports failures and how it behaves when the server process is killed and
 * started again. A call without login must surface the server's fault text as a COMException.
 * After a restart, EjecutarSQL and AS_GetRecords must work again on clients logged in before it,
 * while AS_Execute and Generic must throw. Every test shares the one fixture server, so a test
 * that changes the password must restore it.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmIccorBD.Tests
{
    /// <summary>Fault mapping, reconnect and its absence, across a restart of the stand-in server.</summary>
    [Collection("Servidor")]
    public class ReglasTests
    {
        readonly ServidorFixture servidor;
        public ReglasTests(ServidorFixture servidor) { this.servidor = servidor; }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuMensaje()
        {
            // No ProgramLogin here, so the server's session check fails and its fault text must
            // arrive unchanged as the exception message.
            using var iccor = new KNmIccor();
            iccor.Set_Appserver("127.0.0.1", servidor.Puerto);
            var ex = Assert.Throws<COMException>(() => iccor.EjecutarSQL(new object[] { "select 1" }, out _, out _));
            Assert.Equal("Debe iniciar sesión", ex.Message);
        }

        [Fact]
        public void TrasReiniciar_EjecutarSQLYAS_GetRecordsReconectan()
        {
            using var sql = servidor.Conectar();
            using var registros = servidor.Conectar();
            // Killing the process ends both sessions and the in-memory database, so the calls
            // below run against a server that knows neither client.
            servidor.Reiniciar();

            // "select 1" needs no table, so it runs on the emptied database; SQLite gives integers
            // as long, hence 1L.
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "select 1" }, out var filas, out _));
            Assert.Equal(new object[] { new object[] { 1L } }, filas);
            object parametros = DBNull.Value, propio = null;
            Assert.Equal(new object[] { new object[] { 2L } },
                registros.AS_GetRecords("", -1, out _, 0, "select 2", ref parametros, ref propio));
        }

        [Fact]
        public void TrasReiniciar_ElLoginRechazadoLlegaComoCOMException()
        {
            var iccor = servidor.Conectar();
            // The new server accepts only "otra", so logging in again with ServidorFixture.Clave
            // is refused. That refusal must come out as a COMException, unlike ProgramLogin, which
            // reports a bad password through its return code.
            servidor.Reiniciar("otra");
            try
            {
                var ex = Assert.Throws<COMException>(() => iccor.EjecutarSQL(new object[] { "select 1" }, out _, out _));
                Assert.Equal("Usuario o clave no válidos", ex.Message);
            }
            finally
            {
                // Later tests log in with ServidorFixture.Clave, so the original password is
                // restored even when an assertion above fails.
                servidor.Reiniciar();
            }
        }

        [Fact]
        public void TrasReiniciar_AS_ExecuteYGenericNoReconectan()
        {
            var ejecutar = servidor.Conectar();
            var generico = servidor.Conectar();
            servidor.Reiniciar();

            object parametros = "", propio = null;
            Assert.Throws<COMException>(() => ejecutar.AS_Execute("", "select 1", ref parametros, ref propio));
            var ex = Assert.Throws<COMException>(() => generico.Generic(new object[] { 1L }, out _));
            // Only the end of the message is checked; the server's own texts do not include it.
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
        }
    }
}
