using System;
using System.Data;
using System.Net.Sockets;
using System.Threading;
using MySqlConnector;
using RALNONO_Parking.DBUtility;
using Xunit;

namespace ObviTix.Tests
{
    /// <summary>
    /// Starts the stand-ins and the program once, as start.sh does; tests talk to them on 127.0.0.1.
    /// </summary>
    public class ProgramFixture
    {
        public ProgramFixture()
        {
            ObviTix.Stubs.Program.StartAll();
            // Application.StartupPath is the test host's folder here: read the ini beside the test assembly
            ObviTix.FilePathClass.ParkingInfoPlatformFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ParkingInfoPlatform.ini");
            ObviTix.Program.Start();
            // the listeners start on threads of their own: the central service's pushes need theirs up
            WaitFor(() => Accepts(ObviTix.Stubs.CentralService.ProgramPushPort));
        }

        public static void Sql(string sql, params MySqlParameter[] p)
        {
            DbHelperMySQL.ExecuteSql(sql, p);
        }

        public static DataTable Rows(string sql, params MySqlParameter[] p)
        {
            return DbHelperMySQL.Query(sql, p).Tables[0];
        }

        /// <summary>Polls until done() or the timeout; returns done().</summary>
        public static bool WaitFor(Func<bool> done, int ms = 15000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); !done() && DateTime.Now < end;)
                Thread.Sleep(50);
            return done();
        }

        public static bool Accepts(int port)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
