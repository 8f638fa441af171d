/*
 * Runs one pass of the KNmMovSe client against the server given on the command line. args[0] and
 * args[1] go to Set_Appserver, args[2] is the user for ProgramLogin, and args[3] is the command
 * sent to both AS_GetRecords and EjecutarSQL; each result is printed.
 */
using System;
using KNmMovSeBD;
namespace KNmMovSeClient
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (KNmMovSe cliente = new KNmMovSe())
            {
                cliente.Set_Appserver(args[0], args[1]);
                Object datos;
                String error;
                int login = cliente.ProgramLogin(new Object[] { args[2] }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + login + " " + error);
                Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());
                int registros;
                Object parametros = DBNull.Value;
                Object ownerData = null;
                Console.WriteLine("AS_GetRecords: " + cliente.AS_GetRecords("Consulta", -1, out registros, 0, args[3], ref parametros, ref ownerData));
                int sql = cliente.EjecutarSQL(new Object[] { args[3] }, out datos, out error);
                Console.WriteLine("EjecutarSQL: " + sql + " " + error + " " + String.Join(", ", (Object[])datos));
            }
        }
    }
}
