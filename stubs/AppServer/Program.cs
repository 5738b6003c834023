// Stand-in for the application server: serves the contract IKNmEtHEGWCF over net.tcp on 127.0.0.1.
using System;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Servidor servidor = new Servidor(int.Parse(args[0]));
            servidor.Iniciar();
            Console.WriteLine("Servidor de aplicaciones en net.tcp://127.0.0.1:" + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
