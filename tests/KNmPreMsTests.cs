using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KNmPreMsBD;
using Xunit;

namespace KNmPreMsBD.Tests
{
    /// <summary>
    /// Drives KNmPreMs as the COM client does, against the stand-in app server opened in-process on
    /// a free loopback port. The server's console lines show what reached it.
    /// </summary>
    public class KNmPreMsTests : IDisposable
    {
        private readonly int puerto;
        private readonly StringWriter consola = new StringWriter();
        private readonly TextWriter original = Console.Out;
        private ServiceHost host;

        public KNmPreMsTests()
        {
            // Binding to port 0 lets the OS choose a free port; the listener is stopped so the
            // service host can bind that same port.
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            // This is redirected before the host opens, so that every Anota line from the server
            // lands in consola for Assert.Contains.
            Console.SetOut(consola);
            host = AppServer.Program.AbrirHost(puerto);
        }

        public void Dispose()
        {
            host.Abort();
            Console.SetOut(original);
        }

        private KNmPreMs Conectar()
        {
            KNmPreMs app = new KNmPreMs();
            app.Set_Appserver("localhost", puerto.ToString());
            return app;
        }

        private KNmPreMs Ingresar()
        {
            KNmPreMs app = Conectar();
            object datos;
            string error;
            Assert.Equal(0, app.ProgramLogin(new object[] { "ana" }, out datos, out error));
            return app;
        }

        [Fact]
        public void ProgramLogin_DevuelveLosDatosElErrorOLaFallaDeComunicacion()
        {
            object datos;
            string error;
            KNmPreMs app = Conectar();
            Assert.Equal(0, app.ProgramLogin(new object[] { "ana" }, out datos, out error));
            Assert.Equal("ana", ((object[])datos)[0]);
            Assert.Equal(1, Conectar().ProgramLogin(new object[] { "" }, out datos, out error));
            Assert.Equal("El usuario es requerido", error);

            // With the server gone, ProgramLogin still returns 0 and reports the communication
            // failure through the error text instead of throwing.
            host.Abort();
            Assert.Equal(0, app.ProgramLogin(new object[] { "ana" }, out datos, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Programas_LleganAlServidorYDevuelvenSuResultado()
        {
            KNmPreMs app = Ingresar();
            object datos;
            string error;
            // DBNull.Value as input reaches the server as a one-element array holding an empty
            // string, which Generic echoes back with length 1.
            Assert.Equal(1, app.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, (object[])datos);
            Assert.True(Math.Abs((DateTime.Now - app.BuscarFechaServidor()).TotalMinutes) < 1);
            app.AsignaEmpresa(new object[] { "EMP1" });
            Assert.Equal(0, app.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { "EMP1", "SELECT 1" }, (object[])datos);
            app.ActualizarSalidas("PRG1");
            Assert.Contains("ActualizarSalidas(\"PRG1\")", consola.ToString());
            app.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "x", "A", "ana", out datos);
            Assert.Equal(new object[] { "P1/x/A/ana", "P2/x/A/ana" }, (object[])datos);
            Assert.Equal(2, app.GenerarRMT(new object[] { "a", "b" }));
        }

        [Fact]
        public void Proveedores_GuardanYDevuelvenElPaquete()
        {
            KNmPreMs app = Ingresar();
            byte[] paquete = Encoding.UTF8.GetBytes("paquete");
            object owner = "dueño", parametros = "p1";
            int cuenta;
            // The server returns null here, and the client hands it back as DBNull.Value.
            Assert.Equal(DBNull.Value, app.AS_ApplyUpdates("dsp1", paquete, 0, out cuenta, ref owner));
            Assert.Equal(paquete, app.AS_GetRecords("dsp1", -1, out cuenta, 0, null, ref parametros, ref owner));
            Assert.Equal(1, cuenta);
            // The ref Params comes back as an empty string even though the server never changes
            // it.
            Assert.Equal("", parametros);
            parametros = DBNull.Value;
            Assert.Null(app.AS_GetRecords("dsp2", -1, out cuenta, 0, "", ref parametros, ref owner));
            // The server log shows the conversions: a single object Params arrives wrapped in an
            // array, DBNull arrives as an empty-string element, and a null CommandText arrives as
            // an empty string.
            Assert.Contains("AS_GetRecords(\"dsp1\", -1, 0, \"\", [\"p1\"], \"dueño\")", consola.ToString());
            Assert.Contains("AS_GetRecords(\"dsp2\", -1, 0, \"\", [\"\"], \"dueño\")", consola.ToString());
            Assert.Contains("dsp1", ((string)app.AS_GetProviderNames()).Split(','));
            Assert.Equal(1, app.AS_DataRequest("dsp1", DBNull.Value));

            parametros = "exec";
            app.AS_Execute("dsp1", "", ref parametros, ref owner);
            Assert.Equal("exec", app.AS_GetParams("dsp1", ref owner));
            Assert.Equal(paquete, app.AS_RowRequest("dsp1", paquete, 0, ref owner));
        }

        [Fact]
        public void CaidaDelServidor_ReconectaIngresaYReintentaUnaVez()
        {
            KNmPreMs app = Ingresar();
            object datos, owner = null, parametros = "p";
            string error;
            int cuenta;
            // After each restart the new server session has no user, so the calls below pass only
            // if the client reconnects and logs in again before retrying.
            Reiniciar();
            Assert.Equal(0, app.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Reiniciar();
            app.AS_GetRecords("dsp1", -1, out cuenta, 0, "", ref parametros, ref owner);
            Assert.Equal("", parametros);
            Reiniciar();
            // The test expects this third failure, on Generic, to surface as a COMException.
            Assert.Throws<COMException>(() => app.Generic(new object[] { "x" }, out datos));
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuTexto()
        {
            // A fresh client that never logged in hits the server's session check, and the fault
            // text comes through in the exception message.
            COMException ex = Assert.Throws<COMException>(() => Conectar().GenerarRMT(new object[] { "a" }));
            Assert.Contains("llame a ProgramLogin antes de GenerarRMT", ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KNmPreMs app = Ingresar();
            app.Dispose();
            Assert.Throws<COMException>(() => app.GenerarRMT(new object[] { "a" }));
        }

        private void Reiniciar()
        {
            host.Abort();
            host = AppServer.Program.AbrirHost(puerto);
        }
    }
}
