using System;
using System.Runtime.InteropServices;
using KNmPesunBD;
using Xunit;

namespace KNmPesunBD.Tests
{
	/// <summary>
	/// Cada llamada de KNmPesun contra el sustituto del servidor de aplicaciones.
	/// </summary>
	public class KNmPesunTests : IClassFixture<Servidor>
	{
		private Servidor servidor;
		/// <summary>
		/// Passed by ref as OwnerData to the AS_ calls, and LeeRegistros checks that it comes back
		/// unchanged.
		/// </summary>
		private object propietario = "propio";

		public KNmPesunTests(Servidor servidor)
		{
			this.servidor = servidor;
		}

		/// <summary>
		/// Runs SQL and its parameters through EjecutarSQL, fails the test unless the result code
		/// is 0, and returns the rows, each one an object[].
		/// </summary>
		private object[] Consultar(KNmPesun com, params object[] datos)
		{
			object salida;
			string error;
			Assert.Equal(0, com.EjecutarSQL(datos, out salida, out error));
			return (object[])salida;
		}

		[Fact]
		public void ConectaEIngresa()
		{
			using (KNmPesun com = new KNmPesun())
			{
				com.Set_Appserver("127.0.0.1", servidor.Puerto);
				object datos;
				string error;
				Assert.Equal(0, com.ProgramLogin(new object[] { "ANA", "secreta" }, out datos, out error));
				Assert.Equal(new object[] { "ANA", "Ana Pérez" }, (object[])datos);
			}
		}

		[Fact]
		public void ClaveIncorrectaDevuelveUnoYElMensaje()
		{
			using (KNmPesun com = new KNmPesun())
			{
				com.Set_Appserver("127.0.0.1", servidor.Puerto);
				object datos;
				string error;
				Assert.Equal(1, com.ProgramLogin(new object[] { "ANA", "otra" }, out datos, out error));
				Assert.Equal("Usuario o clave incorrectos", error);
			}
		}

		[Fact]
		public void LeeRegistrosConParametrosNulosUnicosOVarios()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				int cantidad;
				object parametros = DBNull.Value;
				// CLIENTES is seeded with 3 rows, so Count 2 cuts the result to IDs 1 and 2. A
				// null CommandText reads the whole table, SQLite integers come back as long (1L),
				// and a DBNull Params is expected back as "".
				object[] filas = (object[])com.AS_GetRecords("CLIENTES", 2, out cantidad, 0, null, ref parametros, ref propietario);
				Assert.Equal(2, cantidad);
				Assert.Equal(new object[] { 1L, "Uno" }, (object[])filas[0]);
				Assert.Equal("", parametros);
				Assert.Equal("propio", propietario);

				// A single value that is not an array must still bind the one placeholder, so ID 2
				// gives "Dos".
				parametros = 2;
				filas = (object[])com.AS_GetRecords("CLIENTES", -1, out cantidad, 0, "SELECT NOMBRE FROM CLIENTES WHERE ID = ?", ref parametros, ref propietario);
				Assert.Equal(new object[] { "Dos" }, (object[])filas[0]);

				// An array binds one value to each placeholder, and IDs 1 and 2 give two rows.
				parametros = new object[] { 1, 2 };
				com.AS_GetRecords("CLIENTES", -1, out cantidad, 0, "SELECT * FROM CLIENTES WHERE ID IN (?, ?)", ref parametros, ref propietario);
				Assert.Equal(2, cantidad);
			}
		}

		[Fact]
		public void AplicaCambiosYCuentaErrores()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				int errores;
				object delta = new object[] { new object[] { 10, "Diez" } };
				// The stub returns null when no row fails, and the client is expected to hand that
				// back as DBNull.Value.
				Assert.Equal(DBNull.Value, com.AS_ApplyUpdates("CLIENTES", delta, 0, out errores, ref propietario));
				Assert.Equal(0, errores);
				Assert.Equal(new object[] { new object[] { "Diez" } }, Consultar(com, "SELECT NOMBRE FROM CLIENTES WHERE ID = 10"));

				// The first row has one value for a two-column table, so SQLite rejects it with a
				// "2 columns" message. The second row is still applied, which leaves ErrorCount at
				// 1 and the message in fallas[0].
				delta = new object[] { new object[] { 11 }, new object[] { 12, "Doce" } };
				object[] fallas = (object[])com.AS_ApplyUpdates("CLIENTES", delta, 0, out errores, ref propietario);
				Assert.Equal(1, errores);
				Assert.Contains("2 columns", (string)fallas[0]);

				// While the process is stopped the call fails with COMException. After CONT the
				// insert is expected to have happened exactly once, and the null ID lets SQLite
				// pick the key.
				servidor.Senal("STOP");
				delta = new object[] { new object[] { null, "Veinte" } };
				Assert.Throws<COMException>(() => com.AS_ApplyUpdates("CLIENTES", delta, 0, out errores, ref propietario));
				servidor.Senal("CONT");
				Assert.Equal(new object[] { new object[] { 1L } }, Consultar(com, "SELECT COUNT(*) FROM CLIENTES WHERE NOMBRE = 'Veinte'"));
			}
		}

		[Fact]
		public void NombraLosProveedores()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				// Every table in the seed script, sorted and joined with commas, so adding a table
				// to Servidor changes this string.
				Assert.Equal("CLIENTES,PROGRAMAS,RMT,USUARIOS", com.AS_GetProviderNames());
			}
		}

		[Fact]
		public void DaLosParametrosDelProveedor()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				Assert.Equal(new object[] { "ID", "NOMBRE" }, (object[])com.AS_GetParams("CLIENTES", ref propietario));
			}
		}

		[Fact]
		public void PideUnaFila()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				// The row is looked up by the table's first column, ID.
				Assert.Equal(new object[] { 2L, "Dos" }, (object[])com.AS_RowRequest("CLIENTES", 2, 0, ref propietario));
			}
		}

		[Fact]
		public void PideDatosYEnviaNuloComoVacio()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				Assert.Equal(2, ((object[])com.AS_DataRequest("CLIENTES", new object[] { 1, 3 })).Length);
				// A DBNull Data must reach the server as an empty list, which matches no row.
				Assert.Empty((object[])com.AS_DataRequest("CLIENTES", DBNull.Value));
			}
		}

		[Fact]
		public void EjecutaUnComandoDelProveedor()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				object parametros = new object[] { "Tres", 3 };
				com.AS_Execute("CLIENTES", "UPDATE CLIENTES SET NOMBRE = ? WHERE ID = ?", ref parametros, ref propietario);
				// After the call Params holds the count of changed rows, not the values that were
				// sent.
				Assert.Equal(1, parametros);
			}
		}

		[Fact]
		public void EjecutaSQLOSuError()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				Assert.Equal(new object[] { new object[] { "Uno" } }, Consultar(com, "SELECT NOMBRE FROM CLIENTES WHERE ID = ?", 1));
				object salida;
				string error;
				// The misspelled statement makes EjecutarSQL return 1 with the SQLite message
				// rather than throw.
				Assert.Equal(1, com.EjecutarSQL(new object[] { "SELEC 1" }, out salida, out error));
				Assert.Contains("syntax error", error);

				servidor.Senal("STOP");
				Assert.Throws<COMException>(() => com.EjecutarSQL(new object[] { "INSERT INTO CLIENTES (NOMBRE) VALUES ('Treinta')" }, out salida, out error));
				servidor.Senal("CONT");
				Assert.Equal(new object[] { new object[] { 1L } }, Consultar(com, "SELECT COUNT(*) FROM CLIENTES WHERE NOMBRE = 'Treinta'"));
			}
		}

		[Fact]
		public void GenericoCuentaLasFilas()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				object salida;
				// IDs 1 and 2 satisfy ID < 3, so the result is 2 and salida[1] is the second row,
				// { 2L }.
				Assert.Equal(2, com.Generic(new object[] { "SELECT ID FROM CLIENTES WHERE ID < ?", 3 }, out salida));
				Assert.Equal(new object[] { 2L }, (object[])((object[])salida)[1]);
			}
		}

		[Fact]
		public void FallaDelServidorLlegaComoCOMException()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				object salida;
				// Generic does not catch the SQLite error, so the server fault must reach the
				// client as a COMException that keeps the message.
				COMException falla = Assert.Throws<COMException>(() => com.Generic(new object[] { "SELEC 1" }, out salida));
				Assert.Contains("syntax error", falla.Message);
			}
		}

		[Fact]
		public void BuscaLaFechaDelServidor()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				// The stub returns its own clock, so a window of one minute either side is enough.
				Assert.InRange(com.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
			}
		}

		[Fact]
		public void BuscaLasRutasDeLosProgramas()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				object rutas;
				com.BuscarPathProgramaArreglo(new object[] { "P1", "NO" }, "-a", "", "ANA", out rutas);
				// "NO" has no PROGRAMAS row and gives "". P1 gives its PATH, a space, then the
				// parameters.
				Assert.Equal(new object[] { "/opt/p1 -a", "" }, (object[])rutas);
			}
		}

		[Fact]
		public void ActualizaLasSalidas()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				com.ActualizarSalidas("P1");
				// SALIDAS is seeded as 0 and P1 is the only PROGRAMAS row, so one call leaves
				// exactly 1.
				Assert.Equal(new object[] { new object[] { 1L } }, Consultar(com, "SELECT SALIDAS FROM PROGRAMAS"));
			}
		}

		[Fact]
		public void GeneraRMTDelUsuario()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				// This session never called AsignaEmpresa, so EMPRESA is null. USUARIO comes from
				// the ANA login, and the values are joined with ";".
				int id = com.GenerarRMT(new object[] { "a", "b" });
				Assert.Equal(new object[] { new object[] { null, "ANA", "a;b" } }, Consultar(com, "SELECT EMPRESA, USUARIO, DATOS FROM RMT WHERE ID = ?", id));
			}
		}

		[Fact]
		public void AsignaLaEmpresaDeLaSesion()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				// The company is kept per session on the server, so it has to be set on the same
				// KNmPesun before GenerarRMT.
				com.AsignaEmpresa(new object[] { "E1" });
				int id = com.GenerarRMT(new object[] { "c" });
				Assert.Equal(new object[] { new object[] { "E1" } }, Consultar(com, "SELECT EMPRESA FROM RMT WHERE ID = ?", id));
			}
		}

		[Fact]
		public void VuelveAIngresarTrasPerderLaConexion()
		{
			using (KNmPesun com = servidor.Conectar())
			{
				// The kill and restart keep the same port and database. The next call on the same
				// KNmPesun must still succeed, so the client has to open a new channel.
				servidor.Detener();
				servidor.Iniciar();
				int cantidad;
				object parametros = DBNull.Value;
				com.AS_GetRecords("CLIENTES", 1, out cantidad, 0, "", ref parametros, ref propietario);
				Assert.Equal(1, cantidad);
			}
		}

		[Fact]
		public void CierraElCanalVivoYAbortaElFallado()
		{
			// A disposed KNmPesun must throw COMException on its next call. Nothing listens on
			// port 1, so that channel fails, and Dispose must still return without throwing.
			KNmPesun vivo = servidor.Conectar();
			vivo.Dispose();
			Assert.Throws<COMException>(() => vivo.BuscarFechaServidor());

			KNmPesun fallado = new KNmPesun();
			fallado.Set_Appserver("127.0.0.1", "1");
			Assert.Throws<COMException>(() => fallado.BuscarFechaServidor());
			fallado.Dispose();
		}
	}
}
