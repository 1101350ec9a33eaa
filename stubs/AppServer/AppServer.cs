// Stand-in for the remote application server behind IBridgeServiceContract (a business server
// with its own database), which can't be had here. It answers each call from its input and its
// session, so that the bridge's calls can be seen to arrive and return; there is no database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class BridgeService : IBridgeServiceContract
    {
        // What ActualizarSalidas and GenerarRMT got, and one data packet per provider name, kept
        // for the whole process as a server keeps its database.
        public static string LastCodProg;
        public static object[] LastRMT;
        static readonly Dictionary<string, byte[]> packets = new Dictionary<string, byte[]>();

        string user;
        object company;

        public static ServiceHost Start(int port)
        {
            ServiceHost host = new ServiceHost(typeof(BridgeService));
            host.AddServiceEndpoint(typeof(IBridgeServiceContract), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/" + typeof(IBridgeServiceContract).Name);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Start(int.Parse(args[0]));
            Console.WriteLine("AppServer listening on " + host.Description.Endpoints[0].Address);
            while (Console.ReadLine() != null) { }
            host.Close();
        }

        void LoggedIn()
        {
            if (user == null)
                throw new FaultException("This session has not logged in");
        }

        static byte[] Packet(string ProviderName)
        {
            lock (packets)
            {
                byte[] packet;
                packets.TryGetValue(ProviderName, out packet);
                return packet;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string login = Convert.ToString(pDataIN[0]);
            if (string.IsNullOrWhiteSpace(login))
            {
                pDataOUT = new object[0];
                pStError = "The user is blank";
                return 1;
            }
            user = login;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            company = pDataIN[0];
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            LastCodProg = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pArrPrograma.Select(programa => (object)("/" + pStCodUsua + "/" + programa)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            LastRMT = pDataIN;
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            string sql = Convert.ToString(pDataIN[0]);
            if (string.IsNullOrWhiteSpace(sql))
            {
                pDataOUT = new object[0];
                pStError = "The statement is blank";
                return 1;
            }
            pDataOUT = new object[] { sql };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            lock (packets)
                packets[ProviderName] = (byte[])Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn();
            byte[] packet = Packet(ProviderName);
            if (packet == null)
                throw new FaultException("No data packet for provider " + ProviderName);
            RecsOut = packet.Length;
            return packet;
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            lock (packets)
                return string.Join(";", packets.Keys.OrderBy(name => name));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn();
            return Packet(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn();
            return Row;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return string.Join(";", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            OwnerData = CommandText;
        }
    }
}
