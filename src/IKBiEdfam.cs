/*
 * Declares the COM-visible contract that KBiEdfam implements, forwarding each member to a WCF
 * session channel.
 */
using System;
using System.Runtime.InteropServices;

namespace KBiEdfamBD
{
    [ComVisible(true)]
    [GuidAttribute("5B99A744-1449-418D-90F7-F8F6337020D3")]
    public interface IKBiEdfam
    {
        /// <summary>
        /// Must run before the other members here, since each of them calls the channel it creates.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Its input is kept and replayed on reconnects; dropped connections and timeouts return 0
        /// with the message in p_txtError.
        /// </summary>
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
