/*
 * Runs the KNmMovSe client against the stub server, which is hosted in this same process. The stub
 * prints each call to Console before it answers. Tests therefore swap Console.Out to read what
 * reached the server, or slow the output down to force a client timeout. Reiniciar drops the
 * server mid-session to check how the client reopens the session and replays or refuses the login.
 * Server faults and channel failures are expected to reach the caller as COMException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using KNmMovSeBD;
using Xunit;
namespace KNmMovSeBD.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor and Dispose give every test
    /// its own host and client.
    /// </summary>
    public class KNmMovSeTests : IDisposable
    {
        private readonly String servidor;
        private readonly String direccion;
        private readonly KNmMovSe cliente = new KNmMovSe();
        private ServiceHost host;

        public KNmMovSeTests()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped right away so that the
            // host can bind that port number.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            servidor = "localhost:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            direccion = "net.tcp://" + servidor + "/KNmMovSeWCF";
            host = KNmMovSeWCF.Program.Iniciar(direccion);
            cliente.Set_Appserver(servidor, "KNmMovSeWCF");
        }

        public void Dispose()
        {
            // Any exception from disposing the client is swallowed so that the host is still
            // aborted, for instance after DisposeCierraElCanal has already disposed the client.
            try { cliente.Dispose(); } catch (Exception) { }
            host.Abort();
        }

        private int Ingresar(String pUsuario, out String pError)
        {
            Object datos;
            return cliente.ProgramLogin(new Object[] { pUsuario }, out datos, out pError);
        }

        private void Reiniciar()
        {
            // Aborting and reopening at the same address gives a new host whose sessions have no
            // logged-in user. The client's open session is gone while the address still answers.
            host.Abort();
            host = KNmMovSeWCF.Program.Iniciar(direccion);
        }

        /// <summary>
        /// Sleeps 1.5 s after each line. The server writes a line before handling each call, so its
        /// reply comes after the 500 ms timeout set below.
        /// </summary>
        private sealed class SalidaLenta : StringWriter
        {
            public override void WriteLine(String pValor)
            {
                base.WriteLine(pValor);
                Thread.Sleep(1500);
            }
        }

        private int VecesEjecutadaTrasRespuestaTardia(String pOperacion, Action pLlamada)
        {
            // Reads the client's private channel field "com" by reflection to shorten its
            // OperationTimeout to 500 ms.
            IContextChannel canal = (IContextChannel)typeof(KNmMovSe).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente);
            canal.OperationTimeout = TimeSpan.FromMilliseconds(500);
            TextWriter salida = Console.Out;
            SalidaLenta impreso = new SalidaLenta();
            Console.SetOut(impreso);
            try
            {
                // The slowed call must time out and surface as COMException. Console.Out is
                // restored even if it doesn't.
                Assert.Throws<COMException>(pLlamada);
            }
            finally
            {
                Console.SetOut(salida);
            }
            // Counts how often the server printed the operation name followed by "(", that is, how
            // many times the call arrived. Callers expect 1, so a timed-out call must not be sent
            // again.
            return Regex.Matches(impreso.ToString(), pOperacion + "\\(").Count;
        }

        private Object GetRecords(String pComando)
        {
            int registros;
            Object parametros = DBNull.Value;
            Object ownerData = null;
            // DBNull.Value as params is expected to reach the stub as a one-element array holding
            // an empty string. That is why "SELECT 1" yields "Empleados 'SELECT 1' ['']".
            return cliente.AS_GetRecords("Empleados", -1, out registros, 0, pComando, ref parametros, ref ownerData);
        }

        [Fact]
        public void ProgramLoginYGetRecords()
        {
            String error;
            Assert.Equal(0, Ingresar("ana", out error));
            Assert.Equal("Empleados 'SELECT 1' ['']", GetRecords("SELECT 1"));
        }

        [Fact]
        public void ProgramLoginSinUsuarioDevuelveUno()
        {
            String error;
            Assert.Equal(1, Ingresar("", out error));
            Assert.Equal("Se requiere un usuario para ingresar", error);
        }

        [Fact]
        public void LecturaPorProveedor()
        {
            String error;
            Ingresar("ana", out error);
            int registros;
            Object parametros = DBNull.Value;
            Object ownerData = null;
            // A null command is expected to arrive as an empty string, and RecsOut is the stub's
            // Params length, 1.
            Assert.Equal("Empleados '' ['']", cliente.AS_GetRecords("Empleados", -1, out registros, 0, null, ref parametros, ref ownerData));
            Assert.Equal(1, registros);
            Assert.Equal("Parametros de Cargos", cliente.AS_GetParams("Cargos", ref ownerData));
            Assert.Equal("fila", cliente.AS_RowRequest("Cargos", "fila", 1, ref ownerData));
            Assert.Equal("['']", cliente.AS_DataRequest("Areas", DBNull.Value));
            // The stub keeps provider names in a static list shared by every host in the process,
            // so other tests may add names. Only membership is checked.
            String[] proveedores = ((String)cliente.AS_GetProviderNames()).Split(',');
            Assert.Contains("Empleados", proveedores);
            Assert.Contains("Cargos", proveedores);
            Assert.Contains("Areas", proveedores);
        }

        [Fact]
        public void EscrituraPorProveedor()
        {
            String error;
            Ingresar("ana", out error);
            int errores;
            Object ownerData = null;
            // The stub returns null here, which the client is expected to hand back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("Empleados", "delta", 0, out errores, ref ownerData));
            Assert.Equal(0, errores);
            Object parametros = "";
            cliente.AS_Execute("Empleados", "DELETE FROM EMPLEADOS", ref parametros, ref ownerData);
            // The stub copies CommandText into OwnerData, showing that the ref argument comes back
            // to the caller.
            Assert.Equal("DELETE FROM EMPLEADOS", ownerData);
            Assert.Equal(1, VecesEjecutadaTrasRespuestaTardia("AS_ApplyUpdates", () => cliente.AS_ApplyUpdates("Empleados", "delta", 0, out errores, ref ownerData)));
        }

        [Fact]
        public void GenericDevuelveLosDatos()
        {
            String error;
            Ingresar("ana", out error);
            Object datos;
            Assert.Equal(2, cliente.Generic(new Object[] { "a", 5 }, out datos));
            Assert.Equal(new Object[] { "a", 5 }, datos);
            // DBNull.Value is expected to go out as the array {""}, which the stub echoes with
            // length 1.
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
            Assert.Equal(new Object[] { "" }, datos);
        }

        [Fact]
        public void BuscarFechaServidorDevuelveLaFecha()
        {
            String error;
            Ingresar("ana", out error);
            // Server and test share one process and clock, so a minute either way is slack.
            Assert.InRange(cliente.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasYAsignaEmpresaLleganAlServidor()
        {
            String error;
            Ingresar("ana", out error);
            TextWriter salida = Console.Out;
            StringWriter impreso = new StringWriter();
            Console.SetOut(impreso);
            try
            {
                cliente.ActualizarSalidas("NOM001");
                cliente.AsignaEmpresa(new Object[] { "EMP01" });
            }
            finally
            {
                Console.SetOut(salida);
            }
            // The stub puts strings in quotes and arrays in brackets, so these texts show that the
            // arguments arrived intact.
            Assert.Contains("ActualizarSalidas('NOM001')", impreso.ToString());
            Assert.Contains("AsignaEmpresa(['EMP01'])", impreso.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArregloDevuelveProgramasYParametros()
        {
            String error;
            Ingresar("ana", out error);
            Object datos;
            cliente.BuscarPathProgramaArreglo(new Object[] { "NOM001", "NOM002" }, "-p", "A", "ana", out datos);
            // The stub appends pStParams, pStTipUsua and pStCodUsua after the program array,
            // giving 2 + 3 elements.
            Assert.Equal(new Object[] { "NOM001", "NOM002", "-p", "A", "ana" }, datos);
        }

        [Fact]
        public void GenerarRMT()
        {
            String error;
            Ingresar("ana", out error);
            Assert.Equal(2, cliente.GenerarRMT(new Object[] { "a", "b" }));
            // A string where an array belongs is expected to fail with a COMException whose
            // message names InvalidCastException.
            COMException e = Assert.Throws<COMException>(() => cliente.GenerarRMT("a"));
            Assert.Contains("System.InvalidCastException", e.Message);
        }

        [Fact]
        public void EjecutarSQL()
        {
            String error;
            Ingresar("ana", out error);
            Object filas;
            Assert.Equal(0, cliente.EjecutarSQL(new Object[] { "SELECT 1" }, out filas, out error));
            Assert.Equal(new Object[] { "SELECT 1" }, filas);
            Assert.Equal(1, cliente.EjecutarSQL(new Object[] { "" }, out filas, out error));
            Assert.Equal("La sentencia SQL esta vacia", error);
            // EjecutarSQL may change data, so the timed-out call must have run only once.
            Assert.Equal(1, VecesEjecutadaTrasRespuestaTardia("EjecutarSQL", () => cliente.EjecutarSQL(new Object[] { "INSERT" }, out filas, out error)));
        }

        [Fact]
        public void FallaDelServidorLlegaComoCOMException()
        {
            // Without ProgramLogin the stub throws a FaultException, which is expected here as a
            // COMException carrying its text.
            COMException e = Assert.Throws<COMException>(() => GetRecords("SELECT 1"));
            Assert.Contains("Se requiere ingresar", e.Message);
        }

        [Fact]
        public void SesionCaidaSeReabreYRepiteElIngreso()
        {
            String error;
            Ingresar("ana", out error);
            Reiniciar();
            // After the restart, the client is expected to reopen the session and replay the "ana"
            // login before running GetRecords.
            Assert.Equal("Empleados 'SELECT 1' ['']", GetRecords("SELECT 1"));
            Reiniciar();
            Object filas;
            // EjecutarSQL is not repeated for the caller. The first call after a restart fails,
            // and only the next one, on the reopened session, succeeds.
            Assert.Throws<COMException>(() => cliente.EjecutarSQL(new Object[] { "SELECT 2" }, out filas, out error));
            Assert.Equal(0, cliente.EjecutarSQL(new Object[] { "SELECT 2" }, out filas, out error));
            Assert.Equal(new Object[] { "SELECT 2" }, filas);
            // The failed empty login becomes the one replayed. After the next restart the replay
            // fails, and its error text becomes the exception message.
            Ingresar("", out error);
            Reiniciar();
            COMException e = Assert.Throws<COMException>(() => GetRecords("SELECT 3"));
            Assert.Equal("Se requiere un usuario para ingresar", e.Message);
        }

        [Fact]
        public void SesionCaidaSinReintento()
        {
            String error;
            Ingresar("ana", out error);
            Reiniciar();
            Object datos;
            // Generic is expected to fail at once on a dropped session, with a message asking the
            // user to log in again, instead of retrying.
            COMException e = Assert.Throws<COMException>(() => cliente.Generic(new Object[] { "a" }, out datos));
            Assert.EndsWith("por favor ingrese nuevamente", e.Message);
            // The client reconnects through Set_Appserver. A login on a dropped session is then
            // expected to report failure through its return code and error text, not by throwing.
            cliente.Set_Appserver(servidor, "KNmMovSeWCF");
            Ingresar("ana", out error);
            Reiniciar();
            Assert.Equal(1, Ingresar("ana", out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            String error;
            Ingresar("ana", out error);
            cliente.Dispose();
            // After Dispose, any call is expected to throw COMException.
            Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
        }
    }
}
