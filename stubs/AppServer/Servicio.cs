// Stand-in for the application server: the operations of IKNmEtHEGWCF for one session. Providers are named
// tables of records held by the Servidor; EjecutarSQL runs on the Servidor's in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KNmEtHEGBD.ServiceReference;
using Microsoft.Data.Sqlite;

namespace AppServer
{
    public class Servicio : IKNmEtHEGWCF
    {
        private readonly Servidor servidor;
        internal string Usuario;
        internal object Empresa;

        public Servicio(Servidor servidor)
        {
            this.servidor = servidor;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            string usuario = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string clave = pDataIN.Length > 1 ? pDataIN[1] as string : null;
            pStError = string.IsNullOrEmpty(usuario) ? "Falta el usuario" : string.IsNullOrEmpty(clave) ? "Falta la clave" : "";
            if (pStError != "")
                return 1;
            Usuario = usuario;
            lock (servidor)
                pDataOUT = new object[] { usuario, ++servidor.Sesiones };
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (servidor.Tablas)
            {
                if (!servidor.Tablas.TryGetValue(ProviderName, out List<object[]> tabla))
                    servidor.Tablas[ProviderName] = tabla = new List<object[]>();
                tabla.AddRange(((object[])Delta).Cast<object[]>());
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] registros;
            lock (servidor.Tablas)
            {
                if (!servidor.Tablas.TryGetValue(ProviderName, out List<object[]> tabla))
                    throw new KeyNotFoundException("No existe el proveedor " + ProviderName);
                registros = (Count < 0 ? tabla : tabla.Take(Count)).ToArray<object>();
            }
            RecsOut = registros.Length;
            return registros;
        }

        public object AS_DataRequest(string ProviderName, object[] Data) => Data;

        /// <summary>
        /// The contract gives this operation no known types, so the names go back as one comma-separated string.
        /// </summary>
        public object AS_GetProviderNames()
        {
            lock (servidor.Tablas)
                return string.Join(",", servidor.Tablas.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (servidor.Parametros)
                return servidor.Parametros.GetValueOrDefault(ProviderName) ?? new object[0];
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (servidor.Tablas)
                return servidor.Tablas.GetValueOrDefault(ProviderName)?.FirstOrDefault(r => Equals(r[0], ((object[])Row)[0]));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (servidor.Parametros)
                servidor.Parametros[ProviderName] = Params;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor() => DateTime.Now;

        public void ActualizarSalidas(string pStCodProg) { }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)Path.GetFullPath((string)p)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN) => pDataIN.Length;

        public void AsignaEmpresa(object[] pDataIN)
        {
            Empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            lock (servidor.Base)
            {
                using SqliteCommand comando = servidor.Base.CreateCommand();
                comando.CommandText = (string)pDataIN[0];
                for (int i = 1; i < pDataIN.Length; i++)
                    comando.Parameters.AddWithValue("@p" + i, pDataIN[i] ?? DBNull.Value);
                try
                {
                    using SqliteDataReader lector = comando.ExecuteReader();
                    List<object> filas = new List<object>();
                    while (lector.Read())
                        filas.Add(Enumerable.Range(0, lector.FieldCount).Select(c => lector.IsDBNull(c) ? null : lector.GetValue(c)).ToArray());
                    pDataOUT = lector.FieldCount > 0 ? filas.ToArray() : new object[] { lector.RecordsAffected };
                    return 0;
                }
                catch (SqliteException e)
                {
                    pStError = e.Message;
                    return 1;
                }
            }
        }
    }
}
