using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using AppServer;
using KNmPlcprBD;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Goes through KNmPlcpr as a desktop client does, against the stand-in application server
    /// hosted in this process on a port of its own for each test.
    /// </summary>
    public class KNmPlcprTests : IDisposable
    {
        /// <summary>
        /// Interlocked.Increment hands the first instance 18601 and each later one the next number,
        /// even across threads, so no two hosts share a port.
        /// </summary>
        static int siguientePuerto = 18600;
        /// <summary>
        /// The only login the server accepts unless Reiniciar is given other pairs.
        /// </summary>
        static readonly Dictionary<string, string> Usuarios = new Dictionary<string, string> { { "ana", "clave1" } };
        /// <summary>
        /// The text expected at the end of the message when a lost connection is not retried.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        readonly int puerto = Interlocked.Increment(ref siguientePuerto);
        readonly KNmPlcpr plcpr = new KNmPlcpr();
        ServiceHost host;

        public KNmPlcprTests()
        {
            host = Servidor.Iniciar(puerto, Usuarios);
        }

        public void Dispose()
        {
            // Abort tears the host down without waiting for client sessions to close.
            host.Abort();
        }

        void Conectar()
        {
            plcpr.Set_Appserver("127.0.0.1", puerto.ToString());
        }

        void Login()
        {
            object datos;
            string error;
            Assert.Equal(0, plcpr.ProgramLogin(new object[] { "ana", "clave1" }, out datos, out error));
        }

        /// <summary>
        /// The new host starts with new Servicio sessions that are not logged in, and it replaces
        /// the static user list, so a later login is checked against usuarios.
        /// </summary>
        void Reiniciar(Dictionary<string, string> usuarios)
        {
            host.Abort();
            host = Servidor.Iniciar(puerto, usuarios);
        }

        /// <summary>
        /// Leaves the client holding a logged-in channel whose server session no longer exists.
        /// </summary>
        void PerderConexion()
        {
            Conectar();
            Login();
            Reiniciar(Usuarios);
        }

        static string UltimaLlamada()
        {
            // Lock on the same list that Servidor.Registrar locks before adding to it.
            lock (Servidor.Llamadas)
            {
                return Servidor.Llamadas.Last();
            }
        }

        [Fact]
        public void Set_Appserver_ConectaConElServidor()
        {
            Conectar();
            // The server answers with its DateTime.Now, so the value must fall within the last
            // minute.
            Assert.InRange(plcpr.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Equal("BuscarFechaServidor()", UltimaLlamada());

            // A channel that a second Set_Appserver leaves open holds up the next one.
            Conectar();
            Conectar();
            // The call runs on a task with a 10-second limit, so a blocked channel fails the test
            // instead of hanging it.
            Assert.True(Task.Run(() => plcpr.BuscarFechaServidor()).Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void ProgramLogin_Aceptado_DevuelveCeroYLosDatos()
        {
            Conectar();
            object datos;
            string error;
            Assert.Equal(0, plcpr.ProgramLogin(new object[] { "ana", "clave1" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal("", error);
        }

        [Theory]
        [InlineData("mala")]
        [InlineData("")]
        public void ProgramLogin_Rechazado_DevuelveUnoYElTexto(string clave)
        {
            Conectar();
            object datos;
            string error;
            Assert.Equal(1, plcpr.ProgramLogin(new object[] { "ana", clave }, out datos, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
        }

        [Fact]
        public void Midas_AplicaYLeeRegistros()
        {
            Conectar();
            Login();
            // The provider table is static and shared by every host, so the port in the name keeps
            // the tests' entries apart.
            string proveedor = "EMPLEADOS" + puerto;
            object owner = null;
            int errores;
            object filas = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            Assert.Equal(DBNull.Value, plcpr.AS_ApplyUpdates(proveedor, filas, 0, out errores, ref owner));
            Assert.Equal(0, errores);

            int registros;
            object parametros = new object[] { 7 };
            // The server returns the stored rows and counts their length, 2; the ref array {7} is
            // recorded as [7], and the null owner as null.
            Assert.Equal(filas, plcpr.AS_GetRecords(proveedor, -1, out registros, 0, "SELECT", ref parametros, ref owner));
            Assert.Equal(2, registros);
            Assert.Equal("AS_GetRecords(\"" + proveedor + "\", -1, 0, \"SELECT\", [7], null)", UltimaLlamada());

            Assert.Contains(proveedor, (object[])plcpr.AS_GetProviderNames());
            owner = "dueño";
            Assert.Equal(new object[] { proveedor, "dueño" }, plcpr.AS_GetParams(proveedor, ref owner));
            Assert.Equal(new object[] { proveedor, 1, 2, "dueño" }, plcpr.AS_RowRequest(proveedor, 1, 2, ref owner));
            Assert.Equal(new object[] { proveedor, new object[] { "x" } }, plcpr.AS_DataRequest(proveedor, new object[] { "x" }));
            object comando = 3;
            // AS_Execute returns nothing, so only the recorded call shows what arrived.
            plcpr.AS_Execute(proveedor, "UPDATE", ref comando, ref owner);
            Assert.Equal("AS_Execute(\"" + proveedor + "\", \"UPDATE\", 3, \"dueño\")", UltimaLlamada());
        }

        [Fact]
        public void Midas_ConvierteLosValoresVacios()
        {
            Conectar();
            Login();
            string proveedor = "EMPLEADOS" + puerto;
            object owner = null;
            int errores;
            plcpr.AS_ApplyUpdates(proveedor, new object[] { 1 }, 0, out errores, ref owner);

            int registros;
            object parametros = 5;
            // A null CommandText is expected to go out as "", and the non-array Params 5 as [5];
            // afterwards the client is expected to leave "" in parametros.
            plcpr.AS_GetRecords(proveedor, -1, out registros, 0, null, ref parametros, ref owner);
            Assert.Equal("AS_GetRecords(\"" + proveedor + "\", -1, 0, \"\", [5], null)", UltimaLlamada());
            Assert.Equal("", parametros);

            parametros = DBNull.Value;
            // DBNull.Value as Params is expected to go out as [""].
            plcpr.AS_GetRecords(proveedor, -1, out registros, 0, "SELECT", ref parametros, ref owner);
            Assert.Equal("AS_GetRecords(\"" + proveedor + "\", -1, 0, \"SELECT\", [\"\"], null)", UltimaLlamada());

            // The same conversion is expected for the Data of AS_DataRequest.
            Assert.Equal(new object[] { proveedor, new object[] { "" } }, plcpr.AS_DataRequest(proveedor, DBNull.Value));
        }

        [Fact]
        public void Nomina_ReenviaLasLlamadas()
        {
            Conectar();
            Login();
            object salida;
            // Generic echoes its input and returns its length, 2.
            Assert.Equal(2, plcpr.Generic(new object[] { 1, "a" }, out salida));
            Assert.Equal(new object[] { 1, "a" }, salida);

            plcpr.ActualizarSalidas("PRG01");
            Assert.Equal("ActualizarSalidas(\"PRG01\")", UltimaLlamada());

            plcpr.BuscarPathProgramaArreglo(new object[] { "p" }, "x", "T", "U", out salida);
            Assert.Equal(new object[] { new object[] { "p" }, "x", "T", "U" }, salida);

            // GenerarRMT returns the number of items sent, 3.
            Assert.Equal(3, plcpr.GenerarRMT(new object[] { 1, 2, 3 }));

            plcpr.AsignaEmpresa(new object[] { "E1" });
            Assert.Equal("AsignaEmpresa([\"E1\"])", UltimaLlamada());

            string error;
            Assert.Equal(2, plcpr.EjecutarSQL(new object[] { "SELECT ?", 1 }, out salida, out error));
            Assert.Equal(new object[] { "SELECT ?", 1 }, salida);
            Assert.Equal("", error);
            Assert.Equal("EjecutarSQL([\"SELECT ?\", 1])", UltimaLlamada());
        }

        [Fact]
        public void FallaDelServicio_LlegaComoCOMExceptionConSuTexto()
        {
            Conectar();
            object salida;
            // No login has been made yet, so the server's session check faults.
            Assert.Equal("Sesión no iniciada", Assert.Throws<COMException>(() => plcpr.Generic(new object[] { 1 }, out salida)).Message);

            Login();
            object owner = null;
            object parametros = DBNull.Value;
            int registros;
            Assert.Equal("Proveedor desconocido: NINGUNO", Assert.Throws<COMException>(
                () => plcpr.AS_GetRecords("NINGUNO", -1, out registros, 0, null, ref parametros, ref owner)).Message);
        }

        [Fact]
        public void LlamadaAntesDeSet_Appserver_NombraNullReferenceException()
        {
            object salida;
            COMException e = Assert.Throws<COMException>(() => plcpr.Generic(new object[] { 1 }, out salida));
            // Without Set_Appserver there is no channel, and the message is expected to begin with
            // the exception type name.
            Assert.StartsWith("System.NullReferenceException", e.Message);
        }

        [Fact]
        public void ConexionPerdida_ReconectaReenviaElLoginYReintenta()
        {
            Conectar();
            Login();
            string proveedor = "EMPLEADOS" + puerto;
            object owner = null;
            int errores;
            plcpr.AS_ApplyUpdates(proveedor, new object[] { 1, 2 }, 0, out errores, ref owner);

            // After the restart the new session is not logged in; the rows survive because the
            // provider table is static. The read can only succeed if the client reconnects, sends
            // the earlier login again and retries the call.
            Reiniciar(Usuarios);
            int registros;
            object parametros = DBNull.Value;
            Assert.Equal(new object[] { 1, 2 }, plcpr.AS_GetRecords(proveedor, -1, out registros, 0, null, ref parametros, ref owner));

            Reiniciar(Usuarios);
            object salida;
            string error;
            // The second restart checks the retry for EjecutarSQL too; it returns 1, the length of
            // the input.
            Assert.Equal(1, plcpr.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "SELECT 1" }, salida);
        }

        [Fact]
        public void ConexionPerdida_LoginRechazadoAlReconectar_LanzaSuTexto()
        {
            Conectar();
            Login();
            // The restarted host knows no users, so the login sent again on reconnect is rejected,
            // and its text is expected as the exception message.
            Reiniciar(new Dictionary<string, string>());
            object salida;
            string error;
            Assert.Equal("Usuario o clave incorrectos", Assert.Throws<COMException>(
                () => plcpr.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error)).Message);
        }

        [Fact]
        public void ConexionPerdida_SinReintento()
        {
            PerderConexion();
            object salida;
            // Generic is not retried after a lost connection.
            Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => plcpr.Generic(new object[] { 1 }, out salida)).Message);

            PerderConexion();
            int llamadas = Servidor.Llamadas.Count;
            object parametros = null, owner = null;
            Assert.Throws<COMException>(() => plcpr.AS_Execute("P", "UPDATE", ref parametros, ref owner));
            // AS_Execute is expected to fail without reaching the server at all, so the count of
            // recorded calls stays the same.
            Assert.Equal(llamadas, Servidor.Llamadas.Count);

            PerderConexion();
            string error;
            Assert.Equal(0, plcpr.ProgramLogin(new object[] { "ana", "clave1" }, out salida, out error));
            // A login made over a lost connection is expected to return 0 with a non-empty error
            // text.
            Assert.NotEqual("", error);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            Conectar();
            Login();
            plcpr.Dispose();
            object salida;
            // After Dispose, calls are expected to fail with COMException.
            Assert.Throws<COMException>(() => plcpr.Generic(new object[] { 1 }, out salida));
        }
    }
}
