using System;
using System.Data;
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
        }

        /// <summary>Runs SQL against the program's database (test data).</summary>
        public static void Sql(string sql)
        {
            DbHelperMySQL.ExecuteSql(sql);
        }

        public static DataTable Rows(string sql)
        {
            return DbHelperMySQL.Query(sql).Tables[0];
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
