using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using KNmIcomaBD;
using Xunit;

namespace KNmIcomaBD.Tests
{
    /// <summary>
    /// Drives a real KNmIcoma, as a COM client does, against the stand-in application server
    /// hosted in this process on a free loopback port.
    /// </summary>
    public class KNmIcomaTests : IDisposable
    {
        /// <summary>
        /// The client is expected to put this text right after an exception's type name when a call
        /// times out, and when Generic meets a lost session.
        /// </summary>
        private const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly int port;
        private ServiceHost host;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with its own client and
        /// no login.
        /// </summary>
        private readonly KNmIcoma backEnd = new KNmIcoma();

        public KNmIcomaTests()
        {
            // Port 0 lets the system pick a free port. The listener is stopped only to free that
            // port for the host.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = KNmIcomaWCF.Program.Start(port);
            // The service name matches the path that Start gives the endpoint.
            backEnd.Set_Appserver("localhost:" + port, "KNmIcomaWCF");
        }

        public void Dispose()
        {
            backEnd.Dispose();
            host.Close();
        }

        private int Login(string password, out object dataOut, out string error)
        {
            // The user is always ana, which is why every expected reply begins with it.
            return backEnd.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
        }

        private void Login()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("secret", out dataOut, out error));
        }

        /// <summary>Closes the host and opens a new one at the same address: the session is gone.</summary>
        private void RestartHost()
        {
            host.Close();
            // A new host brings new per-session service objects whose user and company are null,
            // so the client's old session is gone.
            host = KNmIcomaWCF.Program.Start(port);
        }

        [Fact]
        public void ProgramLogin_ConnectsAndLogsIn()
        {
            object dataOut;
            string error;
            Assert.Equal(0, Login("secret", out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProgramLogin_EmptyPassword_ReturnsOneWithServerText()
        {
            object dataOut;
            string error;
            // The client is expected to pass the server's 1 and its message through unchanged.
            Assert.Equal(1, Login("", out dataOut, out error));
            Assert.Equal("Usuario y clave son obligatorios", error);
        }

        [Fact]
        public void AS_GetProviderNames_Forwards()
        {
            Login();
            // The company field is empty because AsignaEmpresa has not been called.
            Assert.Equal("ana||AS_GetProviderNames", backEnd.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords_SendsParamsAndHandsBackEmptyParams()
        {
            Login();
            int recsOut;
            object parameters = new object[] { 5, "x" };
            object ownerData = "od";
            // The array {5, "x"} is spread into the reply after select, and od comes last. RecsOut
            // is the server's Params.Length, here 2.
            object reply = backEnd.AS_GetRecords("Empleados", -1, out recsOut, 0, "select", ref parameters, ref ownerData);
            Assert.Equal("ana||AS_GetRecords|Empleados|-1|0|select|5|x|od", reply);
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);
            Assert.Equal(reply, ownerData);
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsNullAsDBNull()
        {
            Login();
            int errorCount;
            object ownerData = null;
            Assert.Equal(DBNull.Value, backEnd.AS_ApplyUpdates("Empleados", "delta", 3, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Equal("ana||AS_ApplyUpdates|Empleados|delta|3|", ownerData);
        }

        /// <summary>Records what the server prints, and holds each AS_ApplyUpdates for three seconds.</summary>
        private class SlowApplyWriter : StringWriter
        {
            /// <summary>
            /// The server prints each call on entry, so the line is recorded before the sleep holds
            /// that call past the client's timeout.
            /// </summary>
            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                if (value.Contains("|AS_ApplyUpdates|"))
                    Thread.Sleep(3000);
            }
        }

        [Fact]
        public void AS_ApplyUpdates_TimedOut_IsNotAppliedAgain()
        {
            Login();
            // Reads KNmIcoma's private field com by reflection, so renaming that field breaks this
            // test. The one-second timeout is shorter than the three-second delay.
            var channel = (IContextChannel)typeof(KNmIcoma).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(backEnd);
            channel.OperationTimeout = TimeSpan.FromSeconds(1);
            TextWriter console = Console.Out;
            var served = new SlowApplyWriter();
            // Console.Out is shared by the whole process, so the in-process server writes into
            // served until the finally block restores it.
            Console.SetOut(served);
            try
            {
                int errorCount;
                object ownerData = null;
                var failure = Assert.Throws<COMException>(() => backEnd.AS_ApplyUpdates("Empleados", "delta", 3, out errorCount, ref ownerData));
                // The type name and Inactivity are joined with no separator.
                Assert.Equal(typeof(TimeoutException).FullName + Inactivity, failure.Message);
            }
            finally
            {
                Console.SetOut(console);
            }
            // One match means the server was asked only once, so after the timeout the client is
            // expected not to resend the update.
            Assert.Single(Regex.Matches(served.ToString(), "AS_ApplyUpdates"));
        }

        [Fact]
        public void AS_DataRequest_Forwards()
        {
            Login();
            Assert.Equal("ana||AS_DataRequest|Empleados|a|b", backEnd.AS_DataRequest("Empleados", new object[] { "a", "b" }));
        }

        [Fact]
        public void AS_GetParams_Forwards()
        {
            Login();
            object ownerData = "od";
            // OwnerData goes in as od and comes back as the reply.
            Assert.Equal("ana||AS_GetParams|Empleados|od", backEnd.AS_GetParams("Empleados", ref ownerData));
            Assert.Equal("ana||AS_GetParams|Empleados|od", ownerData);
        }

        [Fact]
        public void AS_RowRequest_Forwards()
        {
            Login();
            object ownerData = null;
            Assert.Equal("ana||AS_RowRequest|Empleados|fila|2|", backEnd.AS_RowRequest("Empleados", "fila", 2, ref ownerData));
            Assert.Equal("ana||AS_RowRequest|Empleados|fila|2|", ownerData);
        }

        [Fact]
        public void AS_Execute_HandsBackParamsAndOwnerData()
        {
            Login();
            object parameters = 7;
            object ownerData = "od";
            backEnd.AS_Execute("Empleados", "update", ref parameters, ref ownerData);
            Assert.Equal("ana||AS_Execute|Empleados|update|7|od", parameters);
            Assert.Equal(parameters, ownerData);
        }

        [Fact]
        public void Generic_Forwards()
        {
            Login();
            object dataOut;
            Assert.Equal(2, backEnd.Generic(new object[] { "a", "b" }, out dataOut));
            Assert.Equal(new object[] { "ana||Generic|a|b" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerDate()
        {
            Login();
            Assert.InRange(backEnd.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ReachesServer()
        {
            Login();
            TextWriter console = Console.Out;
            var served = new StringWriter();
            Console.SetOut(served);
            try
            {
                // The method returns nothing, so the line the server prints is the only sign that
                // the call arrived.
                backEnd.ActualizarSalidas("P001");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("ana||ActualizarSalidas|P001", served.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_Forwards()
        {
            Login();
            object dataOut;
            backEnd.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "params", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "ana||BuscarPathProgramaArreglo|P1|P2|params|A|ana" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_Forwards()
        {
            Login();
            Assert.Equal(3, backEnd.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AsignaEmpresa_IsSeenInLaterReply()
        {
            Login();
            backEnd.AsignaEmpresa(new object[] { "EMP1" });
            Assert.Equal("ana|EMP1|AS_GetProviderNames", backEnd.AS_GetProviderNames());
        }

        [Fact]
        public void EjecutarSQL_Forwards()
        {
            Login();
            object dataOut;
            string error;
            Assert.Equal(0, backEnd.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana||EjecutarSQL|select 1" }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void Dispose_ClosesChannel()
        {
            Login();
            backEnd.Dispose();
            // After Dispose the client is expected to raise a COMException whose message starts
            // with ObjectDisposedException's full name.
            var error = Assert.Throws<COMException>(() => backEnd.AS_GetProviderNames());
            Assert.StartsWith(typeof(ObjectDisposedException).FullName, error.Message);
        }

        [Fact]
        public void ServerFault_BeforeLogin_ReachesCallerAsCOMException()
        {
            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = null;
            var error = Assert.Throws<COMException>(() => backEnd.AS_GetRecords("Empleados", -1, out recsOut, 0, "select", ref parameters, ref ownerData));
            Assert.Equal("Debe iniciar sesion antes de llamar a AS_GetRecords", error.Message);
            error = Assert.Throws<COMException>(() => backEnd.BuscarFechaServidor());
            Assert.Equal("Debe iniciar sesion antes de llamar a BuscarFechaServidor", error.Message);
        }

        [Fact]
        public void NonArrayArguments_AreSentAsArrays()
        {
            Login();
            int recsOut;
            object parameters = DBNull.Value;
            object ownerData = null;
            // Since RecsOut is 1, the client is expected to send DBNull.Value as a one-element
            // array. That element and the null OwnerData both print as empty fields, hence the
            // trailing "||".
            Assert.Equal("ana||AS_GetRecords|Empleados|-1|0|select||", backEnd.AS_GetRecords("Empleados", -1, out recsOut, 0, "select", ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal("", parameters);
            parameters = 5;
            ownerData = null;
            // A plain 5 arrives as the array {5}, so RecsOut is again 1.
            Assert.Equal("ana||AS_GetRecords|Empleados|-1|0|select|5|", backEnd.AS_GetRecords("Empleados", -1, out recsOut, 0, "select", ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            Assert.Equal("ana||AS_DataRequest|Empleados|", backEnd.AS_DataRequest("Empleados", DBNull.Value));
            object dataOut;
            // Returns 1, the length of the one-element array the client is expected to send for
            // DBNull.Value.
            Assert.Equal(1, backEnd.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana||Generic|" }, (object[])dataOut);
        }

        [Fact]
        public void LostSession_ReconnectingCallsLogInAndChooseCompanyAgain_GenericReportsInactivity()
        {
            Login();
            backEnd.AsignaEmpresa(new object[] { "EMP1" });
            RestartHost();
            int recsOut;
            object parameters = "p";
            object ownerData = null;
            // The restart dropped the session, yet the reply still holds ana and EMP1. So the
            // client must have logged in and chosen the company again before resending the call.
            Assert.Equal("ana|EMP1|AS_GetRecords|Empleados|-1|0|select|p|", backEnd.AS_GetRecords("Empleados", -1, out recsOut, 0, "select", ref parameters, ref ownerData));
            RestartHost();
            object dataOut;
            string error;
            // Same check after a second restart, this time for a call with out arguments and a
            // status result.
            Assert.Equal(0, backEnd.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana|EMP1|EjecutarSQL|select 1" }, (object[])dataOut);
            RestartHost();
            var failure = Assert.Throws<COMException>(() => backEnd.Generic(new object[] { "a" }, out dataOut));
            // After a third restart Generic is expected to fail instead, with any System exception
            // type name followed directly by Inactivity.
            Assert.Matches("^System\\.[A-Za-z.]+Exception" + Inactivity + "$", failure.Message);
        }
    }
}
