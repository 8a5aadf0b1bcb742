/*
 * Checks KNmRreva with nothing listening, before and after login, after Dispose and after the
 * server closes an idle session. The idle tests give the server a one-second timeout and wait 1.5
 * seconds before each call, so the session is already gone when the call is made.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using KNmRrevaBD;
using Xunit;

namespace KNmRrevaBD.Tests
{
    public class ConexionTests
    {
        [Fact]
        public void SinServidorElLoginDevuelveCeroYLaLlamadaSiguienteFalla()
        {
            // Port 0 gets a free port from the system, and stopping at once leaves it with nothing
            // listening, so connecting fails.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            KNmRreva cliente = new KNmRreva();
            cliente.Set_Appserver("127.0.0.1:" + puerto, "AppServer");

            int salida = cliente.ProgramLogin(new object[] { "ADMIN", "clave" }, out object datos, out string error);

            // Login still gives 0 when the channel fails, so only the error text shows the
            // failure; the next call is the one that throws.
            Assert.Equal(0, salida);
            Assert.StartsWith("Could not connect to net.tcp://127.0.0.1:" + puerto, error);
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }

        [Fact]
        public void ElLoginDaLosDatosDelUsuarioYSinLoginElServidorRechaza()
        {
            KNmRreva cliente = Prueba.Cliente(entrar: false);

            // The server refuses every operation but ProgramLogin while no user is logged in, and
            // its fault arrives here as a COMException.
            COMException antes = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Contains("Debe ingresar", antes.Message);
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ADMIN", "mala" }, out _, out string error));
            Assert.Equal("Usuario o clave no válidos", error);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ADMIN", "admin123" }, out object datos, out _));
            Assert.Equal(new object[] { "ADMIN", "A" }, datos);
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            KNmRreva cliente = Prueba.Cliente();

            cliente.Dispose();

            COMException ex = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.Contains("Disposed", ex.Message);
        }

        [Fact]
        public void TrasLaInactividadLasLlamadasQueReintentanEntranDeNuevo()
        {
            // Every read on the server gives up after one second, so each call below, made 1.5
            // seconds after the one before, meets a closed session and still must not throw.
            KNmRreva cliente = Prueba.Cliente(segundosInactivo: 1);
            object parametros = DBNull.Value;
            object propietario = null;
            // The row has no COD_EMPR, yet with MaxErrors 0 the test expects it to be applied with
            // no error.
            object delta = new object[] { new object[] { "COD_EMPL", "NOM_EMPL" }, new object[] { 9, "Nueva" } };
            Action[] llamadas =
            {
                () => cliente.AS_GetRecords("EMPLEADOS", -1, out _, 0, null, ref parametros, ref propietario),
                () => Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("EMPLEADOS", delta, 0, out _, ref propietario)),
                () => cliente.AS_DataRequest("EMPLEADOS", DBNull.Value),
                () => cliente.AS_GetProviderNames(),
                () => cliente.AS_GetParams("EMPLEADOS", ref propietario),
                () => cliente.AS_RowRequest("EMPLEADOS", new object[] { 1 }, 0, ref propietario),
                () => Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _)),
            };
            foreach (Action llamada in llamadas)
            {
                Thread.Sleep(1500);
                llamada();
            }
        }

        [Fact]
        public void TrasLaInactividadLasLlamadasSinReintentoFallan()
        {
            object parametros = 1;
            object propietario = null;
            COMException Tras(Action<KNmRreva> llamada)
            {
                KNmRreva cliente = Prueba.Cliente(segundosInactivo: 1);
                // A fresh client for each call, so each call is the first one after the timeout
                // has passed.
                Thread.Sleep(1500);
                return Assert.Throws<COMException>(() => llamada(cliente));
            }

            Assert.Contains("El tiempo de inactividad ha sido superado", Tras(c => c.Generic(new object[] { "EMPLEADOS_EMPRESA", "01" }, out _)).Message);
            Assert.Contains("El tiempo de inactividad ha sido superado", Tras(c => c.BuscarFechaServidor()).Message);
            COMException ejecutar = Tras(c => c.AS_Execute("EMPLEADOS", "DELETE FROM EMPLEADOS WHERE COD_EMPL = @p1", ref parametros, ref propietario));
            // AS_Execute fails too, but not with the inactivity message that the other two give.
            Assert.DoesNotContain("inactividad", ejecutar.Message);
        }
    }
}
