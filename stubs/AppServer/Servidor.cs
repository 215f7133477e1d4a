// Stand-in for the Kactus application server: a plain console program that serves IAppServerService
// (src/WCF/Service_Reference.cs) on net.tcp, as NetTcpBinding with security None speaks it ([MC-NMF] framing,
// binary session encoding), and answers each call from what it is sent. It prints one line a call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using KNmAumGEBD.ServiceReference;

namespace AppServer
{
    public class Servidor : IDisposable
    {
        const string Ns = "http://kactus";
        readonly TcpListener listener;
        readonly List<TcpClient> conexiones = new List<TcpClient>();
        internal readonly Dictionary<string, List<object>> Filas = new Dictionary<string, List<object>>();
        internal readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();

        public int Puerto { get; private set; }

        public Servidor(int puerto)
        {
            listener = new TcpListener(IPAddress.Loopback, puerto);
            listener.Start();
            Puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(Aceptar);
        }

        public static void Main(string[] args)
        {
            using (var servidor = new Servidor(int.Parse(args[0])))
            {
                Console.WriteLine("Servidor de aplicaciones escuchando en net.tcp://127.0.0.1:" + servidor.Puerto + "/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        async Task Aceptar()
        {
            try
            {
                while (true)
                {
                    var cliente = await listener.AcceptTcpClientAsync();
                    lock (conexiones)
                        conexiones.Add(cliente);
                    _ = Task.Run(() => Atender(cliente));
                }
            }
            catch (Exception)
            {
                // el servidor se detuvo
            }
        }

        void Atender(TcpClient cliente)
        {
            var servicio = new Servicio(this);
            var codificador = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            var buffers = BufferManager.CreateBufferManager(1 << 20, 1 << 20);
            try
            {
                var flujo = cliente.GetStream();
                while (true)
                {
                    switch (flujo.ReadByte())
                    {
                        case 0x00:
                            flujo.ReadExactly(new byte[2]);
                            break;
                        case 0x01:
                        case 0x03:
                            flujo.ReadByte();
                            break;
                        case 0x02:
                            // The via is read and dropped, so any service path on this port
                            // reaches the same service; a WCF listener answers a via it does not
                            // host with a fault record.
                            flujo.ReadExactly(new byte[LeerTamano(flujo)]);
                            break;
                        case 0x0C:
                            flujo.WriteByte(0x0B);
                            break;
                        case 0x06:
                            int tamano = LeerTamano(flujo);
                            var entrada = buffers.TakeBuffer(tamano);
                            flujo.ReadExactly(entrada, 0, tamano);
                            var peticion = codificador.ReadMessage(new ArraySegment<byte>(entrada, 0, tamano), buffers);
                            var salida = codificador.WriteMessage(Despachar(servicio, peticion), int.MaxValue, buffers);
                            flujo.WriteByte(0x06);
                            EscribirTamano(flujo, salida.Count);
                            flujo.Write(salida.Array, salida.Offset, salida.Count);
                            break;
                        case 0x07:
                            flujo.WriteByte(0x07);
                            return;
                        default:
                            return;
                    }
                }
            }
            catch (Exception)
            {
                // la conexion se cerro
            }
            finally
            {
                cliente.Close();
                lock (conexiones)
                    conexiones.Remove(cliente);
            }
        }

        static Message Despachar(Servicio servicio, Message peticion)
        {
            // If no operation declares the request's action, First throws and the connection ends
            // with no reply, where a WCF service answers with an action-not-supported fault.
            var metodo = typeof(IAppServerService).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == peticion.Headers.Action);
            var parametros = metodo.GetParameters();
            var entradas = parametros.Where(p => !p.IsOut).ToArray();
            var args = new object[parametros.Length];
            var lector = peticion.GetReaderAtBodyContents();
            lector.ReadStartElement(metodo.Name, Ns);
            foreach (var p in entradas)
                args[p.Position] = Serializador(p.ParameterType, p.Name).ReadObject(lector);
            Console.WriteLine(metodo.Name + "(" + string.Join(", ", entradas.Select(p => p.Name + "=" + Texto(args[p.Position]))) + ")");

            Message respuesta;
            // Only a FaultException thrown by the operation becomes a fault reply; any other
            // exception ends the connection with no reply, where a WCF service still sends a fault
            // message.
            try
            {
                var resultado = metodo.Invoke(servicio, args);
                respuesta = Message.CreateMessage(peticion.Version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Cuerpo(escritor =>
                {
                    escritor.WriteStartElement(metodo.Name + "Response", Ns);
                    if (metodo.ReturnType != typeof(void))
                        Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(escritor, resultado);
                    foreach (var p in parametros.Where(p => p.ParameterType.IsByRef))
                        Serializador(p.ParameterType, p.Name).WriteObject(escritor, args[p.Position]);
                    escritor.WriteEndElement();
                }));
            }
            catch (TargetInvocationException ex) when (ex.InnerException is FaultException)
            {
                var falla = (FaultException)ex.InnerException;
                respuesta = Message.CreateMessage(peticion.Version, falla.Code, falla.Message, falla.Action);
            }
            respuesta.Headers.RelatesTo = peticion.Headers.MessageId;
            return respuesta;
        }

        static DataContractSerializer Serializador(Type tipo, string nombre)
        {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, new[] { typeof(object[]) });
        }

        static string Texto(object valor)
        {
            if (valor is object[])
                return "[" + string.Join(", ", ((object[])valor).Select(Texto)) + "]";
            return valor == null ? "null" : valor.ToString();
        }

        static int LeerTamano(Stream flujo)
        {
            int tamano = 0, desplazamiento = 0, b;
            do
            {
                b = flujo.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                tamano |= (b & 0x7F) << desplazamiento;
                desplazamiento += 7;
            } while ((b & 0x80) != 0);
            return tamano;
        }

        static void EscribirTamano(Stream flujo, int tamano)
        {
            for (; tamano >= 0x80; tamano >>= 7)
                flujo.WriteByte((byte)(tamano | 0x80));
            flujo.WriteByte((byte)tamano);
        }

        public void Dispose()
        {
            listener.Stop();
            lock (conexiones)
            {
                foreach (var cliente in conexiones)
                    cliente.Close();
                conexiones.Clear();
            }
        }

        class Cuerpo : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> escribir;

            public Cuerpo(Action<XmlDictionaryWriter> escribir) : base(true)
            {
                this.escribir = escribir;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                escribir(writer);
            }
        }
    }
}
