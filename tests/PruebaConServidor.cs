using System;
using System.Net;
using System.Net.Sockets;
using AppServer;
using Xunit;

namespace KNmEtHEGBD.Tests
{
    /// <summary>
    /// Each test gets the stand-in application server of stubs/AppServer on a free port of 127.0.0.1, and a proxy
    /// logged in to it.
    /// </summary>
    public abstract class PruebaConServidor : IDisposable
    {
        protected readonly int Puerto = PuertoLibre();
        private Servidor servidor;
        protected readonly KNmEtHEG proxy;
        protected object ownerData = "";

        protected PruebaConServidor()
        {
            servidor = new Servidor(Puerto);
            servidor.Iniciar();
            proxy = Conectar();
        }

        protected KNmEtHEG Conectar()
        {
            KNmEtHEG nuevo = new KNmEtHEG();
            nuevo.Set_Appserver("127.0.0.1", Puerto.ToString());
            Assert.Equal(0, nuevo.ProgramLogin(new object[] { "ana", "secreto" }, out _, out _));
            return nuevo;
        }

        protected void Guardar(KNmEtHEG cliente, string proveedor, params object[] registros) =>
            cliente.AS_ApplyUpdates(proveedor, registros, 0, out _, ref ownerData);

        protected object Leer(string proveedor)
        {
            object parametros = "";
            return proxy.AS_GetRecords(proveedor, -1, out _, 0, "", ref parametros, ref ownerData);
        }

        /// <summary>
        /// Stops the server and starts a new one on the same port: every open session is lost.
        /// </summary>
        protected void Reiniciar()
        {
            servidor.Detener();
            servidor = new Servidor(Puerto);
            servidor.Iniciar();
        }

        public void Dispose() => servidor.Detener();

        public static int PuertoLibre()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            return puerto;
        }
    }
}
