// Stand-in for the application server: the net.tcp side (.NET Message Framing, duplex mode, binary session
// encoding) and the dispatch of each SOAP request to a Servicio, one instance per session.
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
using System.Threading.Tasks;
using System.Xml;
using KNmEtHEGBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class Servidor
    {
        private static readonly Type[] tiposConocidos = { typeof(object[]) };
        private static readonly string ns = typeof(IKNmEtHEGWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        private static readonly MessageEncoderFactory codificadores = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory();

        private readonly TcpListener escucha;
        private readonly List<TcpClient> conexiones = new List<TcpClient>();

        internal readonly Dictionary<string, List<object[]>> Tablas = new Dictionary<string, List<object[]>>();
        internal readonly Dictionary<string, object> Parametros = new Dictionary<string, object>();
        internal readonly SqliteConnection Base = new SqliteConnection("Data Source=:memory:");
        internal int Sesiones;

        public Servidor(int puerto)
        {
            escucha = new TcpListener(IPAddress.Loopback, puerto);
        }

        public void Iniciar()
        {
            Base.Open();
            escucha.Start();
            Task.Run(Aceptar);
        }

        /// <summary>
        /// Closes the listener and every open connection: the clients' sessions are lost.
        /// </summary>
        public void Detener()
        {
            escucha.Stop();
            lock (conexiones)
                conexiones.ForEach(c => c.Close());
            Base.Close();
        }

        private async Task Aceptar()
        {
            while (true)
            {
                TcpClient conexion;
                try { conexion = await escucha.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                lock (conexiones)
                    conexiones.Add(conexion);
                _ = Task.Run(() =>
                {
                    try { Atender(conexion.GetStream()); }
                    catch (Exception) { }
                    conexion.Close();
                });
            }
        }

        /// <summary>
        /// Each preamble opens a session on the connection; an end record (07) closes it, and the client may
        /// then open another one on the same connection.
        /// </summary>
        private void Atender(Stream red)
        {
            while (LeerPreambulo(red))
            {
                red.WriteByte(0x0B);
                Servicio servicio = new Servicio(this);
                MessageEncoder codificador = codificadores.CreateSessionEncoder();
                BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                int registro;
                while ((registro = red.ReadByte()) == 0x06)
                {
                    byte[] datos = new byte[LeerLongitud(red)];
                    red.ReadExactly(datos);
                    Message respuesta = Despachar(servicio, codificador.ReadMessage(new ArraySegment<byte>(datos), buffers));
                    ArraySegment<byte> salida = codificador.WriteMessage(respuesta, int.MaxValue, buffers);
                    red.WriteByte(0x06);
                    EscribirLongitud(red, salida.Count);
                    red.Write(salida.Array, salida.Offset, salida.Count);
                    buffers.ReturnBuffer(salida.Array);
                }
                if (registro != 0x07)
                    return;
                red.WriteByte(0x07);
            }
        }

        /// <summary>
        /// Reads the records up to the preamble end (0C): version, mode, via and known encoding.
        /// Returns false when the client closed the connection.
        /// </summary>
        private static bool LeerPreambulo(Stream red)
        {
            while (true)
            {
                switch (red.ReadByte())
                {
                    case -1: return false;
                    // The two version bytes are skipped unchecked, whereas a WCF net.tcp listener
                    // answers an unsupported version with a fault record.
                    case 0x00: red.ReadExactly(new byte[2]); break;
                    case 0x01:
                    // The mode and the encoding byte are read and dropped. Every session is
                    // handled as duplex with the binary session encoder, whatever the client
                    // announced, where WCF faults an unsupported mode or encoding.
                    case 0x03: red.ReadByte(); break;
                    // The via is discarded, so any address on the port reaches IKNmEtHEGWCF, where
                    // WCF would fault a via that has no endpoint.
                    case 0x02: red.ReadExactly(new byte[LeerLongitud(red)]); break;
                    case 0x0C: return true;
                    default: throw new InvalidDataException("Registro de preámbulo desconocido");
                }
            }
        }

        private static int LeerLongitud(Stream red)
        {
            int valor = 0;
            for (int desplazamiento = 0; ; desplazamiento += 7)
            {
                int b = red.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                valor |= (b & 0x7F) << desplazamiento;
                if (b < 0x80)
                    return valor;
            }
        }

        private static void EscribirLongitud(Stream red, int valor)
        {
            for (; valor >= 0x80; valor >>= 7)
                red.WriteByte((byte)(valor | 0x80));
            red.WriteByte((byte)valor);
        }

        private Message Despachar(Servicio servicio, Message pedido)
        {
            MessageVersion version = pedido.Version;
            MethodInfo operacion = typeof(IKNmEtHEGWCF).GetMethods()
                .First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == pedido.Headers.Action);
            ParameterInfo[] parametros = operacion.GetParameters();
            object[] argumentos = new object[parametros.Length];
            Message respuesta;
            try
            {
                using (XmlDictionaryReader cuerpo = pedido.GetReaderAtBodyContents())
                {
                    cuerpo.ReadStartElement(operacion.Name, ns);
                    while (cuerpo.IsStartElement())
                    {
                        int i = Array.FindIndex(parametros, p => p.Name == cuerpo.LocalName);
                        argumentos[i] = Serializador(Tipo(parametros[i]), parametros[i].Name).ReadObject(cuerpo);
                    }
                }
                Console.WriteLine(operacion.Name + "(" + string.Join(", ", argumentos.Select(Texto)) + ")");
                if (operacion.Name != nameof(IKNmEtHEGWCF.ProgramLogin) && servicio.Usuario == null)
                    throw new InvalidOperationException("La sesión no ha ingresado con ProgramLogin");
                object resultado = operacion.Invoke(servicio, argumentos);
                respuesta = Message.CreateMessage(version, operacion.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Cuerpo(escritor =>
                {
                    escritor.WriteStartElement(operacion.Name + "Response", ns);
                    if (operacion.ReturnType != typeof(void))
                        Serializador(operacion.ReturnType, operacion.Name + "Result").WriteObject(escritor, resultado);
                    for (int i = 0; i < parametros.Length; i++)
                        if (parametros[i].ParameterType.IsByRef)
                            Serializador(Tipo(parametros[i]), parametros[i].Name).WriteObject(escritor, argumentos[i]);
                    escritor.WriteEndElement();
                }));
            }
            catch (Exception e)
            {
                string razon = (e as TargetInvocationException)?.InnerException.Message ?? e.Message;
                Console.WriteLine(operacion.Name + " falla: " + razon);
                respuesta = Message.CreateMessage(version, FaultCode.CreateSenderFaultCode(null), razon, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        private static Type Tipo(ParameterInfo parametro) =>
            parametro.ParameterType.IsByRef ? parametro.ParameterType.GetElementType() : parametro.ParameterType;

        private static DataContractSerializer Serializador(Type tipo, string nombre) =>
            new DataContractSerializer(tipo, nombre, ns, tiposConocidos);

        private static string Texto(object valor) =>
            valor is object[] lista ? "[" + string.Join(", ", lista.Select(Texto)) + "]" : valor?.ToString() ?? "null";

        private class Cuerpo(Action<XmlDictionaryWriter> escribir) : BodyWriter(true)
        {
            protected override void OnWriteBodyContents(XmlDictionaryWriter escritor) => escribir(escritor);
        }
    }
}
