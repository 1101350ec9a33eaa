// Does what the COM client does with KNmRcaes (here created directly, as there is no COM):
// Client <host> <port> <user>
using System;
using System.Text;
using ComServiceBridge;

class Client
{
    static void Main(string[] args)
    {
        // The using block disposes the bridge on every exit, the early return after a failed login
        // included.
        using (KNmRcaes bridge = new KNmRcaes())
        {
            // The host and port are the first two arguments. The user, the third argument, is used
            // both to log in and in the packet text.
            bridge.Set_Appserver(args[0], args[1]);

            object login;
            string error;
            // A nonzero result means the login was refused. The reason arrives in error, and the
            // program stops before making any other call.
            if (bridge.ProgramLogin(new object[] { args[2] }, out login, out error) != 0)
            {
                Console.WriteLine("Login failed: " + error);
                return;
            }
            // The login output is cast to object[] for printing, so it must arrive as an array.
            // The same holds for the outputs of Generic and EjecutarSQL below.
            Console.WriteLine("Logged in as " + string.Join(",", (object[])login));

            bridge.AsignaEmpresa(new object[] { "01" });

            object owner = null;
            int errors, records;
            // This stores the UTF-8 bytes of "packet of " plus the user under provider Clients, so
            // the read below has a packet to return.
            bridge.AS_ApplyUpdates("Clients", Encoding.UTF8.GetBytes("packet of " + args[2]), 0, out errors, ref owner);
            object parameters = DBNull.Value;
            // The result is cast to byte[] and decoded as UTF-8 again, so a non-byte reply would
            // throw here.
            byte[] packet = (byte[])bridge.AS_GetRecords("Clients", -1, out records, 0, null, ref parameters, ref owner);
            Console.WriteLine("Packet read back: " + Encoding.UTF8.GetString(packet) + " (" + records + " bytes)");
            Console.WriteLine("Providers: " + bridge.AS_GetProviderNames());

            object answer;
            int count = bridge.Generic(new object[] { "query", 42 }, out answer);
            Console.WriteLine("Generic: " + count + " items, answer " + string.Join(",", (object[])answer));

            Console.WriteLine("Server date: " + bridge.BuscarFechaServidor());

            object rows;
            int result = bridge.EjecutarSQL(new object[] { "SELECT 1" }, out rows, out error);
            Console.WriteLine("SQL: " + result + " " + string.Join(",", (object[])rows) + " " + error);
        }
    }
}
