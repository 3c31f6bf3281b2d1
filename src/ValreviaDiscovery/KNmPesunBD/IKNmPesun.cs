/*
 * COM-visible contract with a fixed interface GUID that lets COM callers set the server address,
 * log in and run remote operations, passing loosely typed object arguments; KNmPesun implements
 * it.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmPesunBD 
{
	[ComVisible(true)]
	[Guid("AA1AFDE3-B46E-4E7B-ACA0-AEAB5BEACD9B")]
	public interface IKNmPesun
	{
		void Set_Appserver(string servidor, string puerto);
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
