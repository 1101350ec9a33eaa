using System;
using System.Runtime.InteropServices;

namespace ComServiceBridge
{
    /// <summary>
    /// COM-visible surface for the session members. The provider calls come through
    /// Midas.IAppServer.
    /// </summary>
    [ComVisible(true)]
    [Guid("09B90BF6-50A0-42EC-A83E-71A9CE4065C5")]
    public interface IKNmRcaes
    {

        /// <summary>
        /// Must be called first. It builds the channel that every other member uses, to the
        /// application server at host valueA, port valueB.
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
