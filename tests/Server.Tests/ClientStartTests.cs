/*
 * Checks that Client_up writes a line naming the client and a fresh version into a dated log file
 * in the application's local Logs folder.
 */
using System;
using System.IO;
using System.Linq;
using Server;
using Xunit;

[Collection("Manager")]
public class ClientStartTests
{
    [Fact]
    public void Client_up_runs_the_static_constructor_and_writes_the_log()
    {
        // A random version, so the line found can only come from this call.
        string version = Guid.NewGuid().ToString("N");
        Manager.Client_up(GlobalVariables.ClientType.Robotools, "Robotools", version, 7);

        string logs = Path.Combine(Manager.Application_local_folder_path.Replace('\\', '/'), "Logs");
        Assert.Contains(new DirectoryInfo(logs).GetFiles("????.??.??_*.txt"),
            log => File.ReadAllText(log.FullName).Contains(": Robotools: Robotools Version -: " + version + "."));
    }
}
