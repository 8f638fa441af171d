// Stand-in for the application server, which can't be had here: a console program hosting the
// IKNmMovSeWCF contract on net.tcp, printing each call it gets and answering from its input.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using KNmMovSeBD.ServiceReference;
namespace KNmMovSeWCF
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Iniciar(args.Length > 0 ? args[0] : "net.tcp://localhost:8523/KNmMovSeWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Iniciar(String pDireccion)
        {
            ServiceHost host = new ServiceHost(typeof(ServicioKNmMovSe));
            host.AddServiceEndpoint(typeof(IKNmMovSeWCF), new NetTcpBinding(SecurityMode.None), pDireccion);
            host.Open();
            Console.WriteLine("Escuchando en " + pDireccion);
            return host;
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServicioKNmMovSe : IKNmMovSeWCF
    {
        private static readonly List<String> proveedores = new List<String>();
        private String usuario;

        public Object AS_ApplyUpdates(String ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            Proveedor(ProviderName, "AS_ApplyUpdates", Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public Object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref Object[] Params, ref Object OwnerData)
        {
            Proveedor(ProviderName, "AS_GetRecords", Count, Options, CommandText, Params, OwnerData);
            RecsOut = Params.Length;
            return ProviderName + " " + Texto(CommandText) + " " + Texto(Params);
        }

        public Object AS_DataRequest(String ProviderName, Object[] Data)
        {
            Proveedor(ProviderName, "AS_DataRequest", new Object[] { Data });
            return Texto(Data);
        }

        public Object AS_GetProviderNames()
        {
            Registrar("AS_GetProviderNames");
            lock (proveedores)
            {
                return String.Join(",", proveedores);
            }
        }

        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            Proveedor(ProviderName, "AS_GetParams", OwnerData);
            return "Parametros de " + ProviderName;
        }

        public Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref Object OwnerData)
        {
            Proveedor(ProviderName, "AS_RowRequest", Row, RequestType, OwnerData);
            return Row;
        }

        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            Proveedor(ProviderName, "AS_Execute", CommandText, Params, OwnerData);
            OwnerData = CommandText;
        }

        public int ProgramLogin(Object[] pDataIN, out Object[] pDataOUT, out String pStError)
        {
            Registrar("ProgramLogin", new Object[] { pDataIN });
            String usuarioIN = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as String : null;
            if (String.IsNullOrEmpty(usuarioIN))
            {
                pDataOUT = new Object[0];
                pStError = "Se requiere un usuario para ingresar";
                return 1;
            }
            usuario = usuarioIN;
            pDataOUT = new Object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(Object[] pDataIN, out Object[] pDataOUT)
        {
            Registrar("Generic", new Object[] { pDataIN });
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registrar("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registrar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(Object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object[] pDataOUT)
        {
            Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = new Object[pArrPrograma.Length + 3];
            pArrPrograma.CopyTo(pDataOUT, 0);
            pDataOUT[pArrPrograma.Length] = pStParams;
            pDataOUT[pArrPrograma.Length + 1] = pStTipUsua;
            pDataOUT[pArrPrograma.Length + 2] = pStCodUsua;
        }

        public int GenerarRMT(Object[] pDataIN)
        {
            Registrar("GenerarRMT", new Object[] { pDataIN });
            return pDataIN.Length;
        }

        public void AsignaEmpresa(Object[] pDataIN)
        {
            Registrar("AsignaEmpresa", new Object[] { pDataIN });
        }

        public int EjecutarSQL(Object[] pDataIN, out Object[] pDataOUT, out String pStError)
        {
            Registrar("EjecutarSQL", new Object[] { pDataIN });
            if (pDataIN.Length == 0 || String.IsNullOrEmpty(pDataIN[0] as String))
            {
                pDataOUT = new Object[0];
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        private void Registrar(String pOperacion, params Object[] pArgumentos)
        {
            Console.WriteLine(pOperacion + "(" + String.Join(", ", Array.ConvertAll(pArgumentos, Texto)) + ")");
            if (usuario == null && pOperacion != "ProgramLogin")
            {
                throw new FaultException("Se requiere ingresar (ProgramLogin) antes de " + pOperacion);
            }
        }

        private void Proveedor(String ProviderName, String pOperacion, params Object[] pArgumentos)
        {
            Object[] argumentos = new Object[pArgumentos.Length + 1];
            argumentos[0] = ProviderName;
            pArgumentos.CopyTo(argumentos, 1);
            Registrar(pOperacion, argumentos);
            lock (proveedores)
            {
                if (!proveedores.Contains(ProviderName)) proveedores.Add(ProviderName);
            }
        }

        private static String Texto(Object pValor)
        {
            if (pValor == null) return "null";
            if (pValor is String) return "'" + pValor + "'";
            Object[] arreglo = pValor as Object[];
            if (arreglo != null) return "[" + String.Join(", ", Array.ConvertAll(arreglo, Texto)) + "]";
            return pValor.ToString();
        }
    }
}
