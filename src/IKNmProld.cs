/*
 * Declares the COM-visible interface, under a fixed Guid, through which COM clients pick a server,
 * log in and make the other calls that KNmProld forwards to its service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmProldBD
{
    [Guid("A9B34C76-880E-4149-A21A-CC26C77A2F24")]
    [ComVisible(true)]
    public interface IKNmProld
    {
        /// <summary>
        /// Has to be called before the others, because KNmProld creates its service channel here.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);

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
