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
        Manager.Client_up(GlobalVariables.ClientType.Robotools, "Robotools", "1.2.3", 7);

        string logs = Path.Combine(Manager.Application_local_folder_path.Replace('\\', '/'), "Logs");
        FileInfo log = new DirectoryInfo(logs).GetFiles("????.??.??_*.txt").OrderBy(f => f.Name).Last();
        string text = File.ReadAllText(log.FullName);
        Assert.Contains(": Robotools: Robotools Version -: 1.2.3.", text);
    }
}
