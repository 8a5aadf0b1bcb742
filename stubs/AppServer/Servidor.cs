// Stand-in for the application server that KNmRreva talks to, which can't be had here. It serves
// the contract IAppServerService over net.tcp (.NET Message Framing with the binary session
// encoding, SecurityMode.None) with the public pieces of the WCF client packages.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using KNmRrevaBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class Servidor
    {
        private static readonly string Ns = typeof(IAppServerService).GetCustomAttribute<ServiceContractAttribute>().Namespace;

        private readonly TcpListener escucha;
        private readonly SqliteConnection conexion;
        private readonly TimeSpan inactividad;

        public int Puerto
        {
            get { return ((IPEndPoint)escucha.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Creates a fresh database from schema.sql and listens on 127.0.0.1:puerto (0: a free
        /// port). A session idle for longer than inactividad is closed, as a real server does.
        /// </summary>
        public Servidor(int puerto, TimeSpan inactividad)
        {
            this.inactividad = inactividad;
            conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            using (SqliteCommand comando = conexion.CreateCommand())
            {
                comando.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"));
                comando.ExecuteNonQuery();
            }
            escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            new Thread(Aceptar) { IsBackground = true }.Start();
        }

        private void Aceptar()
        {
            while (true)
            {
                TcpClient cliente = escucha.AcceptTcpClient();
                new Thread(() => Atender(cliente)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// One connection is one session: the preamble (Version, Mode, Via, Known Encoding) up to
        /// Preamble End, answered by Preamble Ack, then Sized Envelopes both ways until End.
        /// </summary>
        private void Atender(TcpClient cliente)
        {
            using (cliente)
            using (NetworkStream red = cliente.GetStream())
            {
                red.ReadTimeout = (int)inactividad.TotalMilliseconds;
                try
                {
                    int registro;
                    while ((registro = red.ReadByte()) != 0x0C)
                    {
                        switch (registro)
                        {
                            case 0x00: Leer(red, 2); break;
                            case 0x01: case 0x03: Leer(red, 1); break;
                            case 0x02: Leer(red, LeerTamano(red)); break;
                            default: return;
                        }
                    }
                    red.WriteByte(0x0B);
                    MessageEncoder codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                    BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                    Servicio servicio = new Servicio(conexion);
                    while (red.ReadByte() == 0x06)
                    {
                        Message peticion = codificador.ReadMessage(new ArraySegment<byte>(Leer(red, LeerTamano(red))), buffers);
                        ArraySegment<byte> salida = codificador.WriteMessage(Responder(servicio, peticion), int.MaxValue, buffers);
                        red.WriteByte(0x06);
                        for (uint tamano = (uint)salida.Count; ; tamano >>= 7)
                        {
                            red.WriteByte((byte)(tamano < 0x80 ? tamano : (tamano & 0x7F) | 0x80));
                            if (tamano < 0x80) break;
                        }
                        red.Write(salida.Array, salida.Offset, salida.Count);
                    }
                    red.WriteByte(0x07);
                }
                catch (Exception)
                {
                    // Idle for too long, the client went away or a request can't be read: the
                    // session ends.
                }
            }
        }

        private static byte[] Leer(Stream red, int cantidad)
        {
            byte[] datos = new byte[cantidad];
            red.ReadExactly(datos);
            return datos;
        }

        private static int LeerTamano(Stream red)
        {
            int tamano = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int octeto = red.ReadByte();
                tamano |= (octeto & 0x7F) << desplazamiento;
                if (octeto < 0x80) return tamano;
            }
        }

        /// <summary>
        /// The Action names the operation. Its in and ref parameters are read from the wrapper
        /// element, and the reply holds the result and then the out and ref parameters by name. An
        /// operation that throws answers a fault with its message, and the session goes on.
        /// </summary>
        private Message Responder(Servicio servicio, Message peticion)
        {
            MethodInfo metodo = Array.Find(typeof(IAppServerService).GetMethods(),
                m => m.GetCustomAttribute<OperationContractAttribute>().Action == peticion.Headers.Action);
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] argumentos = new object[parametros.Length];
            using (XmlDictionaryReader lector = peticion.GetReaderAtBodyContents())
            {
                lector.ReadStartElement(metodo.Name, Ns);
                for (int i = 0; i < parametros.Length; i++)
                {
                    if (!parametros[i].IsOut)
                    {
                        argumentos[i] = Serializador(parametros[i].ParameterType, parametros[i].Name).ReadObject(lector);
                    }
                }
            }
            Message respuesta;
            try
            {
                if (servicio.Usuario == null && metodo.Name != nameof(IAppServerService.ProgramLogin))
                {
                    throw new InvalidOperationException("Debe ingresar con su usuario antes de usar " + metodo.Name);
                }
                object resultado;
                lock (conexion)
                {
                    resultado = metodo.Invoke(servicio, argumentos);
                }
                respuesta = Message.CreateMessage(peticion.Version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Cuerpo(escritor =>
                {
                    escritor.WriteStartElement(metodo.Name + "Response", Ns);
                    if (metodo.ReturnType != typeof(void))
                    {
                        Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                    }
                    for (int i = 0; i < parametros.Length; i++)
                    {
                        if (parametros[i].ParameterType.IsByRef)
                        {
                            Serializador(parametros[i].ParameterType, parametros[i].Name).WriteObject(escritor, argumentos[i]);
                        }
                    }
                    escritor.WriteEndElement();
                }));
            }
            catch (Exception ex)
            {
                Exception causa = ex is TargetInvocationException ? ex.InnerException : ex;
                respuesta = Message.CreateMessage(peticion.Version, new FaultCode("Receiver"), causa.Message, null);
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }

        private static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, new[] { typeof(object[]) });
        }

        private class Cuerpo : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> escribir;

            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true)
            {
                this.escribir = escribir;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor)
            {
                escribir(escritor);
            }
        }
    }
}
