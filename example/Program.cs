/*
 * Logs in to the application server given on the command line and, with the same KNmPlcpr, reads
 * the server date, applies two rows to the provider EMPLEADOS, reads them back and runs one SQL
 * text, printing each result. If the login is rejected, it prints the error text and exits with 1.
 */
using System;
using KNmPlcprBD;

namespace Example
{
    /// <summary>
    /// Does a desktop client's part: connects to the application server, logs in, reads the
    /// server date, applies two rows to a provider and reads them back, and runs an SQL text.
    /// Usage: Example.exe server port user password
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            using (KNmPlcpr plcpr = new KNmPlcpr())
            {
                plcpr.Set_Appserver(args[0], args[1]);

                object datosLogin;
                string error;
                // A return value of 1 means the login was rejected, and error then holds the text
                // to print.
                if (plcpr.ProgramLogin(new object[] { args[2], args[3] }, out datosLogin, out error) == 1)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                Console.WriteLine("Login aceptado: " + Texto(datosLogin));
                Console.WriteLine("Fecha del servidor: " + plcpr.BuscarFechaServidor());

                // The same owner value goes by ref to both provider calls, so whatever the first
                // call leaves in it is passed on to the second.
                object owner = null;
                int errores;
                object filas = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
                object resultado = plcpr.AS_ApplyUpdates("EMPLEADOS", filas, 0, out errores, ref owner);
                Console.WriteLine("AS_ApplyUpdates: " + errores + " errores, resultado " + Texto(resultado));

                int registros;
                // DBNull.Value stands for "no parameters"; the tests expect KNmPlcpr to send it as
                // an array with one empty string.
                object parametros = DBNull.Value;
                object datos = plcpr.AS_GetRecords("EMPLEADOS", -1, out registros, 0, null, ref parametros, ref owner);
                Console.WriteLine("AS_GetRecords: " + registros + " registros " + Texto(datos));

                object salida;
                int retorno = plcpr.EjecutarSQL(new object[] { "SELECT NOMBRE FROM EMPLEADOS WHERE CODIGO = ?", 1 }, out salida, out error);
                Console.WriteLine("EjecutarSQL: " + retorno + " " + Texto(salida));
            }
            return 0;
        }

        /// <summary>
        /// Formats arrays recursively, so the rows print as "[[1, Ana], [2, Luis]]".
        /// </summary>
        static string Texto(object valor)
        {
            if (valor is object[])
            {
                return "[" + string.Join(", ", Array.ConvertAll((object[])valor, Texto)) + "]";
            }
            // Convert.ToString gives an empty string for null.
            return valor is DBNull ? "DBNull" : Convert.ToString(valor);
        }
    }
}
