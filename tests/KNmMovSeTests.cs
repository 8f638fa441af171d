using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using KNmMovSeBD;
using Xunit;
namespace KNmMovSeBD.Tests
{
    public class KNmMovSeTests : IDisposable
    {
        private readonly String servidor;
        private readonly KNmMovSe cliente = new KNmMovSe();
        private ServiceHost host;

        public KNmMovSeTests()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            servidor = "localhost:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = KNmMovSeWCF.Program.Iniciar("net.tcp://" + servidor + "/KNmMovSeWCF");
            cliente.Set_Appserver(servidor, "KNmMovSeWCF");
        }

        public void Dispose()
        {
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
            host.Abort();
            host = KNmMovSeWCF.Program.Iniciar("net.tcp://" + servidor + "/KNmMovSeWCF");
        }

        private Object GetRecords(String pComando)
        {
            int registros;
            Object parametros = DBNull.Value;
            Object ownerData = null;
            return cliente.AS_GetRecords("Empleados", -1, out registros, 0, pComando, ref parametros, ref ownerData);
        }

        [Fact]
        public void ProgramLoginYGetRecords()
        {
            String error;
            Assert.Equal(0, Ingresar("ana", out error));
            Assert.Equal("Empleados 'SELECT 1' ['']", GetRecords("SELECT 1"));
        }
    }
}
