using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KNmRrevaBD;
using Xunit;

namespace KNmRrevaBD.Tests
{
    public class ConexionTests
    {
        [Fact]
        public void SinServidorElLoginDevuelveCeroYLaLlamadaSiguienteFalla()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            KNmRreva cliente = new KNmRreva();
            cliente.Set_Appserver("127.0.0.1:" + puerto, "AppServer");

            int salida = cliente.ProgramLogin(new object[] { "ADMIN", "clave" }, out object datos, out string error);

            Assert.Equal(0, salida);
            Assert.StartsWith("Could not connect to net.tcp://127.0.0.1:" + puerto, error);
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
