/*
 * Declares the COM-visible interface, under a fixed Guid, that COM clients call. Set_Appserver
 * takes two strings, ProgramLogin takes a login payload, and the remaining members take and return
 * untyped objects, arrays, strings and a date.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace KNmIccorBD
{
    [ComVisible(true)]
    [Guid("1D572D97-A967-4ACA-9112-B2057D959A0A")]
    public interface IKNmIccor
    {

        void Set_Appserver(String valueA, String valueB);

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
