/*
 * Runs one client session against the server named by the command-line arguments. It sets the
 * address and logs in. It stores two rows under the provider CLIENTES and reads them back. It then
 * creates, fills and queries a table through EjecutarSQL, and asks for the server's time.
 */
using System;
using System.Linq;
using KNmEtHEGBD;

// Does a COM client's part: creates KNmEtHEG and calls it through IAppServerProxy and Midas.IAppServer.
// dotnet run --project example -- <host> <port> <user> <password>
KNmEtHEG proxy = new KNmEtHEG();
IAppServerProxy servidor = proxy;
Midas.IAppServer datos = proxy;

servidor.Set_Appserver(args[0], args[1]);
int codigo = servidor.ProgramLogin(new object[] { args[2], args[3] }, out object salida, out string error);
Console.WriteLine($"ProgramLogin: {codigo} {Texto(salida)} {error}");
// Only code 1 stops here. ProgramLogin also returns 0 with a non-empty error when no server
// answers, so the error printed above is what shows a failed connection.
if (codigo == 1)
    return;

object ownerData = "";
datos.AS_ApplyUpdates("CLIENTES", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out int errores, ref ownerData);
Console.WriteLine($"AS_ApplyUpdates: {errores} errores");
object parametros = DBNull.Value;
object registros = datos.AS_GetRecords("CLIENTES", -1, out int cuantos, 0, "", ref parametros, ref ownerData);
Console.WriteLine($"AS_GetRecords: {cuantos} {Texto(registros)}");

servidor.EjecutarSQL(new object[] { "CREATE TABLE ciudades (nombre TEXT)" }, out salida, out error);
servidor.EjecutarSQL(new object[] { "INSERT INTO ciudades VALUES (@p1)", "Bogotá" }, out salida, out error);
codigo = servidor.EjecutarSQL(new object[] { "SELECT nombre FROM ciudades" }, out salida, out error);
Console.WriteLine($"EjecutarSQL: {codigo} {Texto(salida)} {error}");
Console.WriteLine($"BuscarFechaServidor: {servidor.BuscarFechaServidor()}");
proxy.Dispose();

// Prints nested object arrays recursively, so an array of two rows shows as [[1, Ana], [2, Luis]].
static string Texto(object valor) =>
    valor is object[] lista ? "[" + string.Join(", ", lista.Select(Texto)) + "]" : valor?.ToString() ?? "null";
