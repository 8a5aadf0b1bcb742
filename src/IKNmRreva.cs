/*
 * Declares the COM-visible contract, under a fixed GUID, that KNmRreva implements: choosing the
 * server and service to reach, a login, and further pass-through operations whose payloads travel
 * as loose object values with integer results or out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRrevaBD
{
    [ComVisible(true),Guid("7518A327-E3E7-4F10-A6CA-1FA85A72BAAA")]
    public interface IKNmRreva
    {
        void Set_Appserver(string pStServidor, string pStServicio);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
