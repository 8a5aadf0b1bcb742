using System;
using KNmRrevaBD;

namespace Ejemplo
{
    /// <summary>
    /// Does what a desktop program does with KNmRreva: dotnet run --project example --
    /// &lt;host:port&gt; &lt;user&gt; &lt;password&gt;
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmRreva cliente = new KNmRreva();
            cliente.Set_Appserver(args[0], "AppServer");
            // ProgramLogin also returns 0 when the channel fails, with the connection's error text
            // and no user data.
            if (cliente.ProgramLogin(new object[] { args[1], args[2] }, out object datos, out string error) != 0 || !(datos is object[] usuario))
            {
                Console.WriteLine(error);
                return 1;
            }
            Console.WriteLine("Usuario: " + string.Join(", ", usuario));
            Console.WriteLine("Fecha del servidor: " + cliente.BuscarFechaServidor());

            Midas.IAppServer servidor = cliente;
            Console.WriteLine("Proveedores: " + servidor.AS_GetProviderNames());
            object parametros = DBNull.Value;
            object propietario = null;
            object[] paquete = (object[])servidor.AS_GetRecords("EMPLEADOS", -1, out int registros, 0, null, ref parametros, ref propietario);
            Console.WriteLine("EMPLEADOS (" + registros + " registros):");
            foreach (object[] fila in paquete)
            {
                Console.WriteLine("  " + string.Join(" | ", fila));
            }
            cliente.Dispose();
            return 0;
        }
    }
}
