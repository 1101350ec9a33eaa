using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace ComServiceBridge.Tests
{
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// The port is chosen as the field is initialized, which runs before the constructor starts
        /// the host on it.
        /// </summary>
        public readonly int Port = FreePort();
        readonly ServiceHost host;

        public ServerFixture()
        {
            host = BridgeService.Start(Port);
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick an unused loopback port. The listener is stopped at
            // once, so only the number is kept and the port is left free for the service host to
            // bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    // Each test releases its bridge, as a COM client does: the stand-in's host serves a limited
    // number of open sessions at once.
    public class KNmRcaesTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;

        public KNmRcaesTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Each call opens a new session. The assertion makes a refused login fail the test here
        /// instead of in some later call.
        /// </summary>
        static KNmRcaes LoggedIn(int port)
        {
            KNmRcaes bridge = new KNmRcaes();
            bridge.Set_Appserver("localhost", port.ToString());
            object output;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana" }, out output, out error));
            return bridge;
        }

        [Fact]
        public void ProgramLoginAnswersTheUserAndRefusesABlankOne()
        {
            using (KNmRcaes bridge = new KNmRcaes())
            {
                bridge.Set_Appserver("localhost", server.Port.ToString());
                object output;
                string error;
                Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana" }, out output, out error));
                Assert.Equal(new object[] { "ana" }, (object[])output);
                Assert.Equal(1, bridge.ProgramLogin(new object[] { " " }, out output, out error));
                Assert.Equal("The user is blank", error);
            }
        }

        [Fact]
        public void GenericAnswersWithTheUserAndTheItems()
        {
            using (KNmRcaes bridge = LoggedIn(server.Port))
            {
                object output;
                Assert.Equal(2, bridge.Generic(new object[] { "a", 7 }, out output));
                Assert.Equal(new object[] { "ana", null, "a", 7 }, (object[])output);
                // The test expects DBNull.Value to reach the server as one empty string, which
                // gives count 1 and a trailing "".
                Assert.Equal(1, bridge.Generic(DBNull.Value, out output));
                Assert.Equal(new object[] { "ana", null, "" }, (object[])output);
            }
        }

        [Fact]
        public void BuscarFechaServidorReturnsTheServerClock()
        {
            using (KNmRcaes bridge = LoggedIn(server.Port))
            {
                DateTime before = DateTime.Now;
                // The server runs in the same process, so its clock is compared with a window of
                // one second either side of the call.
                Assert.InRange(bridge.BuscarFechaServidor(), before.AddSeconds(-1), DateTime.Now.AddSeconds(1));
            }
        }

        [Fact]
        public void ActualizarSalidasReachesTheServer()
        {
            using (KNmRcaes bridge = LoggedIn(server.Port))
            {
                bridge.ActualizarSalidas("NM001");
                // LastCodProg is static on BridgeService, so the value written through the session
                // can be read straight from the class.
                Assert.Equal("NM001", BridgeService.LastCodProg);
            }
        }

        [Fact]
        public void BuscarPathProgramaArregloReturnsOnePathPerProgram()
        {
            using (KNmRcaes bridge = LoggedIn(server.Port))
            {
                object paths;
                bridge.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "U", "ana", out paths);
                Assert.Equal(new object[] { "/ana/NM001", "/ana/NM002" }, (object[])paths);
            }
        }

        [Fact]
        public void GenerarRMTReturnsTheServerCount()
        {
            using (KNmRcaes bridge = LoggedIn(server.Port))
            {
                Assert.Equal(3, bridge.GenerarRMT(new object[] { 1, 2, 3 }));
                Assert.Equal(new object[] { 1, 2, 3 }, BridgeService.LastRMT);
            }
        }

        [Fact]
        public void AsignaEmpresaSetsTheSessionCompany()
        {
            using (KNmRcaes bridge = LoggedIn(server.Port))
            {
                bridge.AsignaEmpresa(new object[] { "07" });
                object output;
                bridge.Generic(new object[0], out output);
                // With no input items, Generic's output is only the user and the company, which
                // shows the company set in this session.
                Assert.Equal(new object[] { "ana", "07" }, (object[])output);
            }
        }

        [Fact]
        public void EjecutarSQLAnswersAndRefusesABlankStatement()
        {
            using (KNmRcaes bridge = LoggedIn(server.Port))
            {
                object output;
                string error;
                Assert.Equal(0, bridge.EjecutarSQL(new object[] { "SELECT 1" }, out output, out error));
                Assert.Equal(new object[] { "SELECT 1" }, (object[])output);
                Assert.Equal(1, bridge.EjecutarSQL(new object[] { "" }, out output, out error));
                Assert.Equal("The statement is blank", error);
            }
        }

        [Fact]
        public void ProviderCallsRoundTripAPacket()
        {
            using (KNmRcaes bridge = LoggedIn(server.Port))
            {
                byte[] packet = { 1, 2, 3, 4 };
                object owner = null;
                int errors, records;
                Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("Orders", packet, 0, out errors, ref owner));
                Assert.Equal(0, errors);

                object parameters = DBNull.Value;
                Assert.Equal(packet, bridge.AS_GetRecords("Orders", -1, out records, 0, null, ref parameters, ref owner));
                Assert.Equal(4, records);
                // The DBNull.Value passed in is expected back as an empty string.
                Assert.Equal("", parameters);

                Assert.Contains("Orders", ((string)bridge.AS_GetProviderNames()).Split(';'));
                Assert.Equal(packet, bridge.AS_GetParams("Orders", ref owner));
                Assert.Equal("row", bridge.AS_RowRequest("Orders", "row", 1, ref owner));
                Assert.Equal("a;b", bridge.AS_DataRequest("Orders", new object[] { "a", "b" }));
                // DBNull.Value is expected to reach the server as an empty array, which joins to
                // "".
                Assert.Equal("", bridge.AS_DataRequest("Orders", DBNull.Value));
                object executeParams = "p";
                bridge.AS_Execute("Orders", "UPDATE", ref executeParams, ref owner);
                Assert.Equal("UPDATE", owner);
            }
        }

        [Fact]
        public void DisposeClosesTheChannelAndOneThatFailed()
        {
            KNmRcaes bridge = LoggedIn(server.Port);
            bridge.Dispose();
            // After Dispose, a call is expected to fail as a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => bridge.BuscarFechaServidor()).Message);

            int port = ServerFixture.FreePort();
            ServiceHost host = BridgeService.Start(port);
            bridge = LoggedIn(port);
            // Closing the host under a logged-in bridge makes its channel fail. The call below
            // must raise a COMException, and the Dispose after it must not throw.
            host.Close();
            Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
            bridge.Dispose();
        }

        [Fact]
        public void FaultsAndBadInputReachTheCallerAsCOMException()
        {
            using (KNmRcaes bridge = LoggedIn(server.Port))
            {
                object owner = null, parameters = "";
                int records;
                COMException fault = Assert.Throws<COMException>(() => bridge.AS_GetRecords("None", -1, out records, 0, "", ref parameters, ref owner));
                // The text of the server's FaultException is expected inside the COMException
                // message.
                Assert.Contains("No data packet for provider None", fault.Message);
                // A scalar where an array is expected fails in the bridge with an
                // InvalidCastException, and this too is expected to arrive as a COMException.
                COMException cast = Assert.Throws<COMException>(() => bridge.AS_DataRequest("Orders", "scalar"));
                Assert.Contains("InvalidCastException", cast.Message);
            }
        }

        [Fact]
        public void ALostSessionLogsInAgainWhereTheCallRetries()
        {
            int port = ServerFixture.FreePort();
            ServiceHost host = BridgeService.Start(port);
            // Each of the four bridges has its own session, so each can be tested on a lost
            // session without the others' calls logging it in again.
            KNmRcaes records = LoggedIn(port), sql = LoggedIn(port), generic = LoggedIn(port), execute = LoggedIn(port);
            byte[] packet = { 9, 8 };
            object owner = null, parameters = DBNull.Value, output;
            int errors, count;
            string error;
            records.AS_ApplyUpdates("Lost", packet, 0, out errors, ref owner);
            // Restarting on the same port ends every session. The new host's instances have no
            // user, while the static packet store keeps "Lost" because the process is the same.
            host.Close();
            host = BridgeService.Start(port);
            try
            {
                // The read is expected to succeed: the bridge logs in again and repeats the call,
                // which finds the packet stored before the restart.
                Assert.Equal(packet, records.AS_GetRecords("Lost", -1, out count, 0, "", ref parameters, ref owner));
                Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "SELECT 1" }, out output, out error));
                // The first EjecutarSQL fails, but the same bridge is expected to work afterwards,
                // so the failed call must have left it logged in again.
                Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 1" }, out output, out error));
                COMException lost = Assert.Throws<COMException>(() => generic.Generic(new object[0], out output));
                // Generic is expected to report the lost session with this message instead of
                // retrying.
                Assert.Contains("El tiempo de inactividad ha sido superado", lost.Message);
                Assert.Throws<COMException>(() => execute.AS_Execute("Lost", "", ref parameters, ref owner));
            }
            finally
            {
                // Every bridge is disposed and the host closed even when an assertion fails,
                // because the host serves only a limited number of open sessions.
                foreach (KNmRcaes bridge in new[] { records, sql, generic, execute })
                    bridge.Dispose();
                host.Close();
            }
        }

        [Fact]
        public void AWriteWhoseReplyIsLostIsNotSentAgain()
        {
            int port = ServerFixture.FreePort();
            // The host is built here rather than through Start, because Start always hosts
            // BridgeService.
            ServiceHost host = new ServiceHost(typeof(DroppingService));
            host.AddServiceEndpoint(typeof(IBridgeServiceContract), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + typeof(IBridgeServiceContract).Name);
            host.Open();
            KNmRcaes updates = LoggedIn(port), sql = LoggedIn(port);
            object owner = null, output;
            int errors;
            string error;
            try
            {
                Assert.Throws<COMException>(() => updates.AS_ApplyUpdates("Orders", new byte[] { 1 }, 0, out errors, ref owner));
                Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "INSERT" }, out output, out error));
                // Each count being 1 shows the server ran the write once and the bridge did not
                // send it again after the reply was lost. The counters are static, so this holds
                // only while no other test uses DroppingService.
                Assert.Equal(1, DroppingService.Applied);
                Assert.Equal(1, DroppingService.Executed);
            }
            finally
            {
                updates.Dispose();
                sql.Dispose();
                host.Close();
            }
        }
    }

    // The stand-in, but the connection drops after AS_ApplyUpdates or EjecutarSQL has run on the
    // server, before its reply is sent.
    public class DroppingService : BridgeService, IBridgeServiceContract
    {
        /// <summary>
        /// These counters are shared by every instance and session in the process.
        /// </summary>
        public static int Applied, Executed;

        /// <summary>
        /// Implementing this interface member again replaces the mapping that BridgeService gives
        /// it. This version has no login check and does not store the delta.
        /// </summary>
        object IBridgeServiceContract.AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Applied++;
            ErrorCount = 0;
            // Aborting the channel after the work is counted drops the connection before the reply
            // is sent, so the client sees a failure for a call that did run.
            OperationContext.Current.Channel.Abort();
            return null;
        }

        int IBridgeServiceContract.EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Executed++;
            pDataOUT = pDataIN;
            pStError = "";
            OperationContext.Current.Channel.Abort();
            return 0;
        }
    }
}
