/*
 * Declares the COM-visible contract, fixed by its GUID, that KNmPlcpr implements: an endpoint
 * setter, a login, and data and utility calls. Array data crosses as Object, which KNmPlcpr casts
 * to object arrays before calling the service.
 */
using System;
using System.Runtime.InteropServices;
namespace KNmPlcprBD
{
    [ComVisible(true)]
    [Guid("2ABF2B27-0A4A-4903-969C-2DD420BF69FE")]
    public interface IPlcProgram
    {
        void Set_Appserver(string server, string port);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);

        int EjecutarSQL(Object pDataIN,out Object pDataOUT, out string pStError);
    }
}
