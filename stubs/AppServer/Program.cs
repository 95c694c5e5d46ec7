// Stand-in for the app server behind IKNmPreMsWCF: a whole business application server with its
// own database, which can't be had here. It runs no SQL and has no security or configuration; its
// answers are computed from the input of each call, so that the library's own code runs end to end.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text;
using KNmPreMsBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// One instance per session, as the contract requires: the session keeps its user, company and
    /// exits. The provider packets are shared by all sessions.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmPreMsWCF : IKNmPreMsWCF
    {
        private static readonly ConcurrentDictionary<string, object> paquetes = new ConcurrentDictionary<string, object>();
        private static readonly ConcurrentDictionary<string, object> parametros = new ConcurrentDictionary<string, object>();
        private string usuario;
        private object empresa;
        private List<string> salidas = new List<string>();

        #region Sesion

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Anota("ProgramLogin", (object)pDataIN);
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
            {
                pDataOUT = null;
                pStError = "El usuario es requerido";
                return 1;
            }
            usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuario, DateTime.Now };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Anota("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Recibe("AsignaEmpresa", (object)pDataIN);
            empresa = pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Recibe("ActualizarSalidas", pStCodProg);
            salidas.Add(pStCodProg);
        }

        #endregion

        #region Programas

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Recibe("EjecutarSQL", (object)pDataIN);
            string sql = pDataIN == null || pDataIN.Length == 0 ? "" : Convert.ToString(pDataIN[0]);
            if (sql == "")
            {
                pDataOUT = null;
                pStError = "El texto SQL es requerido";
                return 1;
            }
            pDataOUT = new object[] { empresa, sql };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Recibe("Generic", (object)pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Recibe("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = Array.ConvertAll(pArrPrograma, codigo => (object)string.Join("/", codigo, pStParams, pStTipUsua, pStCodUsua));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Recibe("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        #endregion

        #region APPSERVER

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Recibe("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            paquetes[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Recibe("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object resultado;
            RecsOut = paquetes.TryGetValue(ProviderName, out resultado) ? 1 : 0;
            return resultado;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Recibe("AS_DataRequest", ProviderName, Data);
            return Data.Length;
        }

        public object AS_GetProviderNames()
        {
            Recibe("AS_GetProviderNames");
            return string.Join(",", paquetes.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Recibe("AS_GetParams", ProviderName, OwnerData);
            object resultado;
            parametros.TryGetValue(ProviderName, out resultado);
            return resultado;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Recibe("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Recibe("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            parametros[ProviderName] = Params;
        }

        #endregion

        /// <summary>
        /// Every call but ProgramLogin and BuscarFechaServidor needs a logged-in session, so that a
        /// reconnect that does not log in again shows as a fault.
        /// </summary>
        private void Recibe(string operacion, params object[] entrada)
        {
            Anota(operacion, entrada);
            if (usuario == null) throw new FaultException("La sesión no ha ingresado: llame a ProgramLogin antes de " + operacion);
        }

        /// <summary>
        /// One console line a call: the operation and its input, strings quoted so that an empty
        /// string shows.
        /// </summary>
        private static void Anota(string operacion, params object[] entrada)
        {
            Console.WriteLine(operacion + "(" + string.Join(", ", Array.ConvertAll(entrada, Texto)) + ")");
        }

        private static string Texto(object valor)
        {
            if (valor == null) return "null";
            if (valor is string) return "\"" + valor + "\"";
            if (valor is byte[]) return "bytes \"" + Encoding.UTF8.GetString((byte[])valor) + "\"";
            if (valor is object[]) return "[" + string.Join(", ", Array.ConvertAll((object[])valor, Texto)) + "]";
            return Convert.ToString(valor);
        }
    }

    public static class Program
    {
        /// <summary>
        /// Opens the stand-in on loopback; the tests start the same server in-process through it.
        /// </summary>
        public static ServiceHost AbrirHost(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(KNmPreMsWCF));
            host.AddServiceEndpoint(typeof(IKNmPreMsWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KNmPreMsWCF");
            host.Open();
            return host;
        }

        /// <summary>
        /// The port is the first argument. Runs until Enter is pressed or standard input closes.
        /// </summary>
        public static void Main(string[] args)
        {
            ServiceHost host = AbrirHost(int.Parse(args[0]));
            Console.WriteLine("Servidor de aplicaciones de prueba en net.tcp://localhost:" + args[0] + "/KNmPreMsWCF; Enter para terminar");
            Console.ReadLine();
            host.Close();
        }
    }
}
