using System;
using AppServer;
using Xunit;

namespace KNmRrevaBD.Tests
{
    internal static class Prueba
    {
        /// <summary>
        /// Starts the stand-in in-process on a free port with a fresh database and joins a
        /// KNmRreva to it as the library joins it, logged in as a seeded user when entrar is true.
        /// </summary>
        public static KNmRreva Cliente(bool entrar = true, int segundosInactivo = 600)
        {
            Servidor servidor = new Servidor(0, TimeSpan.FromSeconds(segundosInactivo));
            KNmRreva cliente = new KNmRreva();
            cliente.Set_Appserver("127.0.0.1:" + servidor.Puerto, "AppServer");
            if (entrar)
            {
                Assert.Equal(0, cliente.ProgramLogin(new object[] { "ADMIN", "admin123" }, out _, out _));
            }
            return cliente;
        }

        public static object[] Fila(object paquete, int numero)
        {
            return (object[])((object[])paquete)[numero];
        }
    }
}
