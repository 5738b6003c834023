/*
 * Checks the rules the operations share: server faults arrive as COMException without ending the
 * session, arguments are converted to arrays or empty strings, and a lost session is either
 * recovered with the same login or reported. Reiniciar ends the session between calls so the next
 * operation meets it lost.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmEtHEGBD.Tests
{
    /// <summary>
    /// The rules the operations rest on: faults, argument and result conversions, and the lost session.
    /// </summary>
    public class ReglasTests : PruebaConServidor
    {
        /// <summary>
        /// This is the message expected from operations that do not reconnect after the session is
        /// lost.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado";

        [Fact]
        public void UnaFallaDelServidor_LlegaComoCOMExceptionYLaSesionSigue()
        {
            // The server's fault text becomes the exact exception message. The Generic call that
            // follows still returns 0, which shows the proxy remains usable.
            COMException e = Assert.Throws<COMException>(() => Leer("NO_EXISTE"));

            Assert.Equal("No existe el proveedor NO_EXISTE", e.Message);
            Assert.Equal(0, proxy.Generic(new object[] { "a" }, out _));
        }

        [Fact]
        public void LosArgumentos_SeConviertenAlContrato()
        {
            Guardar(proxy, "CLIENTES", new object[] { 1 }, new object[] { 2 });
            // Both DBNull and a plain string are accepted as parametros. A count of -1 returns
            // every record, so cuantos is 2.
            foreach (object valor in new object[] { DBNull.Value, "x" })
            {
                object parametros = valor;
                proxy.AS_GetRecords("CLIENTES", -1, out int cuantos, 0, "", ref parametros, ref ownerData);
                Assert.Equal(2, cuantos);
                Assert.Equal("", parametros);
            }

            // DBNull passed as data is sent as a one-element array holding an empty string.
            proxy.Generic(DBNull.Value, out object salida);
            Assert.Equal(new object[] { "" }, salida);
            Assert.Equal(new object[] { "" }, proxy.AS_DataRequest("CLIENTES", DBNull.Value));

            // Unlike parametros, a non-array string is rejected here, and in EjecutarSQL, with a
            // COMException.
            Assert.Throws<COMException>(() => proxy.AS_DataRequest("CLIENTES", "x"));
            Assert.Throws<COMException>(() => proxy.EjecutarSQL("SELECT 1", out _, out _));
        }

        [Fact]
        public void UnaSesionPerdida_SeRecuperaConElMismoLogin()
        {
            Reiniciar();
            Guardar(Conectar(), "CLIENTES", new object[] { 1 }, new object[] { 2 });
            Assert.Equal(new object[] { new object[] { 1 }, new object[] { 2 } }, Leer("CLIENTES"));

            Reiniciar();
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("CIUDADES", new object[] { new object[] { 3 }, new object[] { 4 } }, 0, out _, ref ownerData));

            Reiniciar();
            Guardar(Conectar(), "PAISES", new object[] { 5 }, new object[] { 6 });
            // Only PAISES is expected, so providers saved before the last Reiniciar are no longer
            // listed.
            Assert.Equal("PAISES", proxy.AS_GetProviderNames());

            Reiniciar();
            // After reconnecting, the sum of the two parameters comes back as the long 5L.
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "SELECT @p1 + @p2", 2, 3 }, out object salida, out _));
            Assert.Equal(new object[] { new object[] { 5L } }, salida);
        }

        [Fact]
        public void UnaSesionPerdida_NoSeRecuperaEnGenericBuscarFechaServidorNiAS_Execute()
        {
            Reiniciar();

            Assert.Contains(Inactividad, Assert.Throws<COMException>(() => proxy.Generic(new object[] { "a" }, out _)).Message);
            Assert.Contains(Inactividad, Assert.Throws<COMException>(() => proxy.BuscarFechaServidor()).Message);
            object parametros = new object[] { 1 };
            Assert.Throws<COMException>(() => proxy.AS_Execute("CLIENTES", "", ref parametros, ref ownerData));
        }

        [Fact]
        public void UnLoginRechazadoAlReconectar_LlegaComoCOMExceptionConElErrorDelServidor()
        {
            // An empty password is rejected with code 1. After Reiniciar, reconnecting reuses that
            // login, and the server's error becomes the COMException message.
            Assert.Equal(1, proxy.ProgramLogin(new object[] { "ana", "" }, out _, out _));
            Reiniciar();

            Assert.Equal("Falta la clave", Assert.Throws<COMException>(() => proxy.AS_GetProviderNames()).Message);
        }
    }
}
