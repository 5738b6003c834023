/*
 * Runs each operation of KNmEtHEG against a server reached through the inherited proxy, Puerto and
 * ownerData. Guardar and Leer seed and read back provider records around the calls being checked.
 * Each test asserts the code, output values and error text the operation hands back. Some tests
 * need a set order of calls: AS_Execute before AS_GetParams, CREATE TABLE before the INSERT and
 * SELECT, and Dispose before the call that must fail.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmEtHEGBD.Tests
{
    /// <summary>
    /// One test for each operation of KNmEtHEG, through Set_Appserver and ProgramLogin to the stand-in server.
    /// </summary>
    public class OperacionesTests : PruebaConServidor
    {
        [Fact]
        public void ProgramLogin_DevuelveElUsuarioYLaSesion()
        {
            // Builds a separate KNmEtHEG instead of using proxy, so Set_Appserver has to run
            // before ProgramLogin, and the port is passed as text.
            KNmEtHEG otro = new KNmEtHEG();
            otro.Set_Appserver("127.0.0.1", Puerto.ToString());

            // A good login expects code 0, an output array of the user name and 2, and an empty
            // error string.
            int codigo = otro.ProgramLogin(new object[] { "luis", "clave" }, out object salida, out string error);

            Assert.Equal(0, codigo);
            Assert.Equal(new object[] { "luis", 2 }, salida);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_GetProviderNames_DevuelveLosProveedores()
        {
            Guardar(proxy, "CLIENTES", new object[] { 1 }, new object[] { 2 });
            Guardar(proxy, "CIUDADES", new object[] { 3 }, new object[] { 4 });

            // Provider names come back as one comma-separated string with no spaces, in the order
            // they were saved.
            Assert.Equal("CLIENTES,CIUDADES", proxy.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords_DevuelveLosPrimerosRegistros()
        {
            Guardar(proxy, "CLIENTES", new object[] { 1, "Ana" }, new object[] { 2, "Luis" }, new object[] { 3, "Eva" });
            object parametros = new object[] { "x" };

            // Asks for 2 of the three saved records, so only Ana and Luis come back and cuantos is
            // 2. The ref parametros argument is replaced by an empty string.
            object registros = proxy.AS_GetRecords("CLIENTES", 2, out int cuantos, 0, null, ref parametros, ref ownerData);

            Assert.Equal(2, cuantos);
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, registros);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaLosRegistrosYDevuelveDBNull()
        {
            // Nothing is saved before the call, so the two rows Leer returns afterwards come from
            // AS_ApplyUpdates alone.
            object resultado = proxy.AS_ApplyUpdates("CLIENTES", new object[] { new object[] { 1 }, new object[] { 2 } }, 0, out int errores, ref ownerData);

            Assert.Equal(DBNull.Value, resultado);
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { new object[] { 1 }, new object[] { 2 } }, Leer("CLIENTES"));
        }

        [Fact]
        public void AS_DataRequest_DevuelveLaRespuestaDelServidor()
        {
            Assert.Equal(new object[] { 1, "a" }, proxy.AS_DataRequest("CLIENTES", new object[] { 1, "a" }));
        }

        [Fact]
        public void AS_GetParams_DevuelveLosParametrosDeAS_Execute()
        {
            object parametros = new object[] { 10, "b" };
            // AS_GetParams takes no parameters argument, so this test depends on AS_Execute
            // running first on the same provider.
            proxy.AS_Execute("CLIENTES", "", ref parametros, ref ownerData);

            Assert.Equal(new object[] { 10, "b" }, proxy.AS_GetParams("CLIENTES", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_DevuelveElRegistroDeLaMismaClave()
        {
            Guardar(proxy, "CLIENTES", new object[] { 1, "Ana" }, new object[] { 2, "Luis" });

            // The key {2} picks the saved row whose first value is 2.
            Assert.Equal(new object[] { 2, "Luis" }, proxy.AS_RowRequest("CLIENTES", new object[] { 2 }, 0, ref ownerData));
        }

        [Fact]
        public void Generic_DevuelveElCodigoYLosDatosDelServidor()
        {
            Assert.Equal(0, proxy.Generic(new object[] { "a", 1 }, out object salida));
            Assert.Equal(new object[] { "a", 1 }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            // A one-minute window on each side lets the server clock and the test clock differ
            // slightly.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            // Passes as long as no exception is thrown, because no return value is checked.
            proxy.ActualizarSalidas("NM001");
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLaRutaDeCadaPrograma()
        {
            // The expected paths come from Path.GetFullPath, so each name resolves against the
            // test process's current directory.
            proxy.BuscarPathProgramaArreglo(new object[] { "nomina.exe", "personal.exe" }, "", "A", "ana", out object rutas);

            Assert.Equal(new object[] { Path.GetFullPath("nomina.exe"), Path.GetFullPath("personal.exe") }, rutas);
        }

        [Fact]
        public void GenerarRMT_DevuelveElCodigoDelServidor()
        {
            Assert.Equal(3, proxy.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_LlegaAlServidor()
        {
            proxy.AsignaEmpresa(new object[] { "01" });
        }

        [Fact]
        public void EjecutarSQL_EjecutaConParametrosYDevuelveFilasOError()
        {
            // Creates the table the later statements need and discards its outputs.
            proxy.EjecutarSQL(new object[] { "CREATE TABLE ciudades (nombre TEXT, poblacion INTEGER)" }, out _, out _);
            // @p1 and @p2 take the array elements after the SQL text, in order. Two rows are
            // inserted, so the expected output {2} is the affected-row count.
            int codigo = proxy.EjecutarSQL(new object[] { "INSERT INTO ciudades VALUES (@p1, @p2), (@p2, @p1)", "Cali", 2 }, out object salida, out string error);
            Assert.Equal(0, codigo);
            Assert.Equal(new object[] { 2 }, salida);

            // SELECT results come back as an array of rows, and each row is an array of column
            // values.
            proxy.EjecutarSQL(new object[] { "SELECT nombre FROM ciudades WHERE poblacion = @p1", 2L }, out salida, out _);
            Assert.Equal(new object[] { new object[] { "Cali" } }, salida);

            // A missing table gives code 1 and an error message that names the table.
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "SELECT * FROM paises" }, out _, out error));
            Assert.Contains("paises", error);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            proxy.Dispose();

            // After Dispose, the failure reaches the caller as a COMException whose message names
            // ObjectDisposedException.
            COMException e = Assert.Throws<COMException>(() => proxy.Generic(new object[] { "a" }, out _));
            Assert.Contains(nameof(ObjectDisposedException), e.Message);
        }
    }
}
