/*
 * Checks that ProgramLogin on a free port with no listener does not throw. It returns 0, sets its
 * output to 0 and names the unreachable port in the error text.
 */
using KNmEtHEGBD;
using Xunit;

namespace KNmEtHEGBD.Tests
{
    public class ProgramLoginSinServidorTests
    {
        [Fact]
        public void ProgramLogin_SinServidor_DevuelveCeroYElErrorDeComunicacion()
        {
            int puerto = PruebaConServidor.PuertoLibre();
            KNmEtHEG proxy = new KNmEtHEG();
            proxy.Set_Appserver("127.0.0.1", puerto.ToString());

            int codigo = proxy.ProgramLogin(new object[] { "ana", "secreto" }, out object salida, out string error);

            Assert.Equal(0, codigo);
            Assert.Equal(0, salida);
            Assert.Contains(puerto.ToString(), error);
        }
    }
}
