/*
 * Starts the test application server as a mono process once for the whole "Servidor" collection,
 * with the user and password below. It listens on a loopback port that the system reported free.
 * The constructor locates the server's exe by walking up from the test output folder to the folder
 * holding KNmIccorBD.slnx. Reiniciar kills the process and starts a new one, and Conectar hands
 * out clients already logged in.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using KNmIccorBD;
using Xunit;

namespace KNmIccorBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server of stubs/KNmIccorWCF under mono on a free port of this
    /// machine, for every test of the collection.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        /// <summary>
        /// Passed to the server on its command line; it accepts a login only when both values
        /// match.
        /// </summary>
        public const string Usuario = "admin", Clave = "secreto";
        public readonly string Puerto;
        readonly string exe;
        Process servidor;

        public ServidorFixture()
        {
            // Port 0 makes the system choose a free port. The listener is stopped at once so the
            // server can bind that port.
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            Puerto = ((IPEndPoint)escucha.LocalEndpoint).Port.ToString();
            escucha.Stop();
            var salida = new DirectoryInfo(AppContext.BaseDirectory);
            var raiz = salida;
            while (!File.Exists(Path.Combine(raiz.FullName, "KNmIccorBD.slnx"))) raiz = raiz.Parent;
            // salida.Parent.Name is the folder above the test output folder. With output in
            // bin/Debug/<framework>, for example, the server is taken from
            // stubs/KNmIccorWCF/bin/Debug/net48.
            exe = Path.Combine(raiz.FullName, "stubs", "KNmIccorWCF", "bin", salida.Parent.Name, "net48", "KNmIccorWCF.exe");
            Iniciar(Clave);
        }

        void Iniciar(string clave)
        {
            servidor = new Process
            {
                StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" {Puerto} {Usuario} {clave}") { RedirectStandardOutput = true }
            };
            var listo = new ManualResetEventSlim();
            // The server prints its "Escuchando" line only after its host is open, so it can take
            // connections once this event fires. e.Data is null when the output stream closes.
            servidor.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("Escuchando")) listo.Set(); };
            servidor.Start();
            servidor.BeginOutputReadLine();
            if (!listo.Wait(TimeSpan.FromSeconds(30))) throw new InvalidOperationException("The stand-in server did not start: " + exe);
        }

        /// <summary>Stops the server and starts it again, with an empty database and this password.</summary>
        public void Reiniciar(string clave = Clave)
        {
            // Only the process holds the database, so every restart begins with just the tables
            // the server creates at start.
            Dispose();
            Iniciar(clave);
        }

        /// <summary>A KNmIccor logged in as the desktop client does it.</summary>
        public KNmIccor Conectar()
        {
            var iccor = new KNmIccor();
            iccor.Set_Appserver("127.0.0.1", Puerto);
            // A failed login fails the calling test here instead of at a later call.
            Assert.Equal(0, iccor.ProgramLogin(new object[] { Usuario, Clave }, out _, out _));
            return iccor;
        }

        public void Dispose()
        {
            servidor.Kill();
            // Waiting for the exit lets the old process release the port before Iniciar starts the
            // next one on the same port.
            servidor.WaitForExit();
        }
    }

    /// <summary>
    /// xUnit gives one ServidorFixture to every class marked [Collection("Servidor")] and does not
    /// run those classes in parallel. This matters because Reiniciar affects every open session.
    /// </summary>
    [CollectionDefinition("Servidor")]
    public class ServidorCollection : ICollectionFixture<ServidorFixture> { }
}
