using Transmission.Manager.ViewModel;

namespace Transmission.Manager.Tests;

public class ServerTests
{
    [Fact]
    public void ConnectivityIsTrueOnTheDaemonAndFalseWhereNothingListens()
    {
        var host = TestApp.Start(withServer: false);
        var client = new TorrentClient();
        client.SetupServer("HTTP", "127.0.0.1", Daemon.Port.ToString());
        Assert.True(host.Await(client.GetServerConnectivity()));
        client.SetupServer("HTTP", "127.0.0.1", "1");
        Assert.False(host.Await(client.GetServerConnectivity()));
    }
}
