/*
 * Connects KNmPesun to the server and port in args[0] and args[1], logs in with the user and
 * password in args[2] and args[3], then prints the login data, the server date, the provider names
 * and every PROGRAMAS row. A login result of 1 prints the error and ends with exit code 1.
 */
using System;
using KNmPesunBD;

namespace Ejemplo
{
	/// <summary>
	/// Hace la parte del programa Delphi que carga KNmPesun: Ejemplo servidor puerto usuario clave
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			using (KNmPesun servidor = new KNmPesun())
			{
				servidor.Set_Appserver(args[0], args[1]);
				object datos;
				string error;
				if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) == 1)
				{
					Console.WriteLine("Ingreso rechazado: " + error);
					return 1;
				}
				Console.WriteLine("Ingresó: " + string.Join(" ", (object[])datos));
				Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());
				Console.WriteLine("Proveedores: " + servidor.AS_GetProviderNames());
				int cantidad;
				object parametros = DBNull.Value;
				object propietario = null;
				// Count -1 sets no row limit, and cantidad receives how many rows came back.
				object[] filas = (object[])servidor.AS_GetRecords("PROGRAMAS", -1, out cantidad, 0, "", ref parametros, ref propietario);
				Console.WriteLine("PROGRAMAS: " + cantidad + " registros");
				foreach (object[] fila in filas)
					Console.WriteLine("  " + string.Join(" | ", fila));
				return 0;
			}
		}
	}
}
