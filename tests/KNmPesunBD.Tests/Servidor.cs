using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using KNmPesunBD;

namespace KNmPesunBD.Tests
{
	/// <summary>
	/// Inicia el sustituto del servidor de aplicaciones con mono en un puerto libre y una base temporal.
	/// </summary>
	public class Servidor : IDisposable
	{
		private const string Script = @"
CREATE TABLE USUARIOS (CODIGO TEXT PRIMARY KEY, NOMBRE TEXT, CLAVE TEXT);
CREATE TABLE PROGRAMAS (CODIGO TEXT PRIMARY KEY, PATH TEXT, SALIDAS INTEGER);
CREATE TABLE RMT (ID INTEGER PRIMARY KEY, EMPRESA TEXT, USUARIO TEXT, DATOS TEXT);
CREATE TABLE CLIENTES (ID INTEGER PRIMARY KEY, NOMBRE TEXT);
INSERT INTO USUARIOS VALUES ('ANA', 'Ana Pérez', 'secreta');
INSERT INTO PROGRAMAS VALUES ('P1', '/opt/p1', 0);
INSERT INTO CLIENTES VALUES (1, 'Uno'), (2, 'Dos'), (3, 'Tres');";

		public string Puerto;
		private string baseDatos = Path.GetTempFileName();
		private Process proceso;

		public Servidor()
		{
			TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			// The port is only reserved until Stop, so the server binds it later in Iniciar.
			Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
			libre.Stop();
			string script = Path.GetTempFileName();
			File.WriteAllText(script, Script);
			Iniciar(script);
			// Deleting is only done after Iniciar returns, because the server runs the script
			// before it prints its start line.
			File.Delete(script);
		}

		/// <summary>
		/// Inicia el servidor y espera su línea de inicio.
		/// </summary>
		public void Iniciar(string script = "")
		{
			// Relative to the test output folder, five levels up is the repository root.
			string programa = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory
				, "../../../../../stubs/AppServer/bin/Debug/net48/AppServer.exe"));
			// With the default empty script the server gets only port and database, so a restart
			// keeps the existing data.
			ProcessStartInfo inicio = new ProcessStartInfo("mono", programa + " " + Puerto + " " + baseDatos + " " + script);
			inicio.RedirectStandardOutput = true;
			proceso = Process.Start(inicio);
			// Waiting for the start line keeps the first call from racing the listener.
			proceso.StandardOutput.ReadLine();
		}

		public void Detener()
		{
			proceso.Kill();
			proceso.WaitForExit();
		}

		/// <summary>
		/// Envía una señal al servidor: STOP lo deja sin responder, CONT lo reanuda.
		/// </summary>
		public void Senal(string senal)
		{
			// Uses the Unix kill command, so this only works where kill is on the path.
			Process.Start("kill", "-" + senal + " " + proceso.Id).WaitForExit();
		}

		/// <summary>
		/// Crea KNmPesun como lo hace el programa Delphi: Set_Appserver y ProgramLogin.
		/// </summary>
		public KNmPesun Conectar()
		{
			KNmPesun servidor = new KNmPesun();
			servidor.Set_Appserver("127.0.0.1", Puerto);
			object datos;
			string error;
			servidor.ProgramLogin(new object[] { "ANA", "secreta" }, out datos, out error);
			return servidor;
		}

		public void Dispose()
		{
			Detener();
			File.Delete(baseDatos);
		}
	}
}
