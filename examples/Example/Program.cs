// Plays the COM client's part: Example.exe server:port service user password
using System;
using KNmIcomaBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var backEnd = new KNmIcoma();
            // args[0] is the server as host:port and args[1] the service name; the tests also set
            // these before any other call.
            backEnd.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // The array holds the user, then the password.
            int login = backEnd.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            Console.WriteLine("BuscarFechaServidor: " + backEnd.BuscarFechaServidor());
            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = null;
            // Runs after the login, since the server faults any other call made before one.
            Console.WriteLine("AS_GetRecords: " + backEnd.AS_GetRecords("Empleados", -1, out recsOut, 0, "select", ref parameters, ref ownerData));
            backEnd.Dispose();
        }
    }
}
