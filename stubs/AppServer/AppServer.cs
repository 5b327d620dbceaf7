// Stand-in for the application server that the library talks to: a plain WCF host of the contract
// IKNmPlcprWCF that checks the logins it was started with, keeps the data applied to each provider
// in memory and answers the other calls with the values it received. It prints every call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmPlcprBD.ServiceReference;

namespace AppServer
{
    public static class Servidor
    {
        /// <summary>
        /// One line for every call received, as it is printed.
        /// </summary>
        public static readonly List<string> Llamadas = new List<string>();
        internal static Dictionary<string, string> Usuarios = new Dictionary<string, string>();
        internal static readonly Dictionary<string, object> Proveedores = new Dictionary<string, object>();

        /// <summary>
        /// Hosts the stand-in at net.tcp://127.0.0.1:port/IKNmPlcprWCF, accepting the given
        /// user and password pairs.
        /// </summary>
        public static ServiceHost Iniciar(int port, IDictionary<string, string> usuarios)
        {
            Usuarios = new Dictionary<string, string>(usuarios);
            ServiceHost host = new ServiceHost(typeof(Servicio));
            host.AddServiceEndpoint(typeof(IKNmPlcprWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + port + "/IKNmPlcprWCF");
            ObjectArrayKnownType.Apply(host.Description.Endpoints[0].Contract);
            host.Open();
            return host;
        }

        internal static void Registrar(string operacion, params object[] argumentos)
        {
            string linea = operacion + "(" + string.Join(", ", argumentos.Select(Texto)) + ")";
            lock (Llamadas)
            {
                Llamadas.Add(linea);
            }
            Console.WriteLine(linea);
        }

        static string Texto(object valor)
        {
            if (valor == null)
                return "null";
            if (valor is object[])
                return "[" + string.Join(", ", ((object[])valor).Select(Texto)) + "]";
            if (valor is string)
                return "\"" + valor + "\"";
            return valor.ToString();
        }

        static void Main(string[] args)
        {
            Iniciar(int.Parse(args[0]), args.Skip(1).Select(a => a.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => p[1]));
            Console.WriteLine("AppServer escuchando en net.tcp://127.0.0.1:" + args[0] + "/IKNmPlcprWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKNmPlcprWCF
    {
        bool sesionIniciada;

        void ExigirSesion()
        {
            if (!sesionIniciada)
                throw new FaultException("Sesión no iniciada");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Servidor.Registrar("ProgramLogin", (object)pDataIN);
            string clave;
            if (pDataIN != null && pDataIN.Length == 2 && pDataIN[0] is string
                && Servidor.Usuarios.TryGetValue((string)pDataIN[0], out clave) && clave.Equals(pDataIN[1]))
            {
                sesionIniciada = true;
                pDataOUT = new object[] { pDataIN[0] };
                pStError = "";
                return 0;
            }
            pDataOUT = null;
            pStError = "Usuario o clave incorrectos";
            return 1;
        }

        public DateTime BuscarFechaServidor()
        {
            Servidor.Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Servidor.Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ExigirSesion();
            lock (Servidor.Proveedores)
            {
                Servidor.Proveedores[ProviderName] = Delta;
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Servidor.Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            ExigirSesion();
            object datos;
            lock (Servidor.Proveedores)
            {
                if (!Servidor.Proveedores.TryGetValue(ProviderName, out datos))
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
            }
            RecsOut = datos is object[] ? ((object[])datos).Length : 1;
            return datos;
        }

        public object AS_GetProviderNames()
        {
            Servidor.Registrar("AS_GetProviderNames");
            ExigirSesion();
            lock (Servidor.Proveedores)
            {
                return Servidor.Proveedores.Keys.Cast<object>().ToArray();
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Servidor.Registrar("AS_DataRequest", ProviderName, Data);
            ExigirSesion();
            return new object[] { ProviderName, Data };
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Servidor.Registrar("AS_GetParams", ProviderName, OwnerData);
            ExigirSesion();
            return new object[] { ProviderName, OwnerData };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Servidor.Registrar("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            ExigirSesion();
            return new object[] { ProviderName, Row, RequestType, OwnerData };
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Servidor.Registrar("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            ExigirSesion();
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Servidor.Registrar("Generic", (object)pDataIN);
            ExigirSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Servidor.Registrar("ActualizarSalidas", pStCodProg);
            ExigirSesion();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Servidor.Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            ExigirSesion();
            pDataOUT = new object[] { pArrPrograma, pStParams, pStTipUsua, pStCodUsua };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Servidor.Registrar("GenerarRMT", (object)pDataIN);
            ExigirSesion();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Servidor.Registrar("AsignaEmpresa", (object)pDataIN);
            ExigirSesion();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Servidor.Registrar("EjecutarSQL", (object)pDataIN);
            ExigirSesion();
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
