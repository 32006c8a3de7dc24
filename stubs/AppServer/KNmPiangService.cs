// Stand-in for the app server's IKNmPiangWCF service, which cannot be had here: provider records
// are strings kept in memory, and every answer is computed from the input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmPiangBD.ServiceReference;

namespace AppServer
{
    // Mono sends a FaultException's own message only when exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmPiangService : IKNmPiangWCF
    {
        // Shared by all sessions, so a session opened again still finds them.
        private static readonly Dictionary<string, List<string>> Registros = new Dictionary<string, List<string>>();
        private static readonly List<int> Lotes = new List<int>();

        private string usuario;
        private string empresa = "";
        private readonly List<string> salidas = new List<string>();

        public static void Main(string[] args)
        {
            string direccion = "net.tcp://localhost:" + (args.Length > 0 ? args[0] : "8733") + "/IKNmPiangWCF";
            ServiceHost host = new ServiceHost(typeof(KNmPiangService));
            host.AddServiceEndpoint(typeof(IKNmPiangWCF), new NetTcpBinding(SecurityMode.None), direccion);
            host.Open();
            Console.WriteLine("Escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Sesion()
        {
            if (usuario == null)
                throw new FaultException("Sesión sin ingreso");
        }

        private List<string> Proveedor(string nombre)
        {
            Sesion();
            List<string> registros;
            if (!Registros.TryGetValue(nombre ?? "", out registros))
                throw new FaultException("Proveedor desconocido: " + nombre);
            return registros;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string nombre = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            pDataOUT = null;
            pStError = "";
            if (nombre == "")
            {
                pStError = "Usuario vacío";
                return 1;
            }
            usuario = nombre;
            pDataOUT = new object[] { nombre };
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            lock (Registros)
            {
                if (!Registros.ContainsKey(ProviderName))
                    Registros[ProviderName] = new List<string>();
                Registros[ProviderName].Add(Convert.ToString(Delta));
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (Registros)
            {
                IEnumerable<string> hallados = Proveedor(ProviderName).Where(r => r.Contains(CommandText));
                List<string> leidos = (Count < 0 ? hallados : hallados.Take(Count)).ToList();
                RecsOut = leidos.Count;
                return string.Join("\n", leidos);
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            lock (Registros)
                return string.Join(",", Registros.Keys.OrderBy(n => n, StringComparer.Ordinal));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Registros)
                return Proveedor(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            lock (Registros)
            {
                List<string> registros = Proveedor(ProviderName);
                int fila = Convert.ToInt32(Row);
                if (fila < 0 || fila >= registros.Count)
                    throw new FaultException("Fila fuera de rango: " + fila);
                return registros[fila];
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Registros)
                Params = Proveedor(ProviderName).RemoveAll(r => r.Contains(CommandText ?? ""));
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("Código de programa vacío");
            salidas.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            string sentencia = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            pDataOUT = null;
            pStError = "";
            if (sentencia == "")
            {
                pStError = "Sentencia vacía";
                return 1;
            }
            pDataOUT = new object[] { empresa, sentencia };
            return 0;
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Sesion();
            pStError = "";
            lock (Lotes)
            {
                Lotes.Add(pDataIn.Length);
                pDataOut = new object[] { Lotes.Count };
            }
            return 0;
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Sesion();
            int lote = pDataIn.Length > 0 ? Convert.ToInt32(pDataIn[0]) : 0;
            pDataOut = null;
            pStError = "";
            lock (Lotes)
            {
                if (lote < 1 || lote > Lotes.Count)
                {
                    pStError = "Lote desconocido: " + lote;
                    return 1;
                }
                pDataOut = new object[] { lote, Lotes[lote - 1] };
            }
            return 0;
        }
    }
}
