// Start of the stand-in for the application server that KNmRreva talks to, which can't be had here.
using System;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        /// <summary>
        /// dotnet run --project stubs/AppServer -- &lt;port&gt; [&lt;idle seconds&gt;]: serves on 127.0.0.1
        /// until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            int inactivo = args.Length > 1 ? int.Parse(args[1]) : 600;
            Servidor servidor = new Servidor(int.Parse(args[0]), TimeSpan.FromSeconds(inactivo));
            Console.WriteLine("AppServer en net.tcp://127.0.0.1:" + servidor.Puerto + "/AppServer");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
