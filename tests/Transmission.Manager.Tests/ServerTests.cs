/*
 * Checks the servers page and the AppSettings server list against two live daemons: an open one,
 * and one at AuthPort that asks for a user name and password. A server is saved only after its
 * connection test passes. The first saved server becomes active, and exactly one server stays
 * active as servers are checked, edited or removed. After each page action the tests read the
 * saved list back through a fresh AppSettings, and one test follows the active server through the
 * statistics, preferences and torrents pages; the last tests call TorrentClient directly to check
 * connectivity with given or saved settings.
 */
using Transmission.Manager.Helpers;
using Transmission.Manager.Models;
using Transmission.Manager.ViewModel;

namespace Transmission.Manager.Tests;

public class ServerTests
{
    /// <summary>
    /// The authenticated daemon's port: an unset TM_AUTH_PORT falls back to 9291, and a value that
    /// is not a number makes int.Parse throw.
    /// </summary>
    private static int AuthPort => int.Parse(Environment.GetEnvironmentVariable("TM_AUTH_PORT") ?? "9291");

    [Fact]
    public void ConnectivityIsTrueOnTheDaemonAndFalseWhereNothingListens()
    {
        var host = TestApp.Start(withServer: false);
        var client = new TorrentClient();
        // The open daemon answers, so the check returns true.
        client.SetupServer("HTTP", "127.0.0.1", Daemon.Port.ToString());
        Assert.True(host.Await(client.GetServerConnectivity()));
        // Nothing listens on port 1, so the check comes back false rather than throwing.
        client.SetupServer("HTTP", "127.0.0.1", "1");
        Assert.False(host.Await(client.GetServerConnectivity()));
    }

    /// <summary>
    /// Opens the add form and fills in the name, address and port, leaving the save to the caller.
    /// </summary>
    private static void Fill(Headless.Host host, string name, int port)
    {
        host.Do("tap AddServerButton");
        host.Do("set serverName " + name);
        host.Do("set serverAddress 127.0.0.1");
        host.Do("set serverPort " + port);
    }

    [Fact]
    public void AddTestsTheConnectionAndMakesTheFirstServerActive()
    {
        var host = TestApp.Start(withServer: false);
        host.Go("ServersPage");
        Fill(host, "local", 1);
        host.Do("tap SaveButton");
        // A failed connection test keeps the form open and saves nothing.
        Assert.Contains("A connection with the server could not be established", host.Screen());
        Assert.Empty(new AppSettings().ServersGet());

        // Correcting the port on the form that is still open and saving again succeeds and returns
        // to the list.
        host.Do("set serverPort " + Daemon.Port);
        host.Do("tap SaveButton");
        Assert.IsType<Views.ServersPage>(host.CurrentPage);
        var saved = Assert.Single(new AppSettings().ServersGet());
        // With no server saved before, the new server is made active.
        Assert.Equal(("local", "127.0.0.1", Daemon.Port, true), (saved.Name, saved.Address, saved.Port, saved.Active));

        Fill(host, "second", Daemon.Port);
        host.Do("tap SaveButton");
        // A second server is saved inactive, and the first server keeps its check mark.
        Assert.False(new AppSettings().ServersGet()[1].Active);
        Assert.Contains("0: [check ServerCheckBox] on | \"local\"", host.Screen());
    }

    [Fact]
    public void AuthenticationSwitchEnablesCredentialsThatConnectAndAreKeptEncrypted()
    {
        var host = TestApp.Start(withServer: false);
        host.Go("ServersPage");
        Fill(host, "auth", AuthPort);
        // The password entry stays disabled until the authentication switch is on.
        Assert.Contains("[entry serverPassword]  (disabled)", host.Screen());
        host.Do("tap serverAuthentication");
        Assert.DoesNotContain("(disabled)", host.Screen());
        host.Do("set serverUserName alice");
        host.Do("set serverPassword wrong");
        host.Do("tap SaveButton");
        // Wrong credentials fail the connection test, so nothing is saved yet.
        Assert.Contains("A connection with the server could not be established", host.Screen());
        host.Do("set serverPassword secret");
        host.Do("tap SaveButton");

        var saved = Assert.Single(new AppSettings().ServersGet());
        // The stored password differs from what was typed, and decrypting it gives the typed value
        // back.
        Assert.NotEqual("secret", saved.Password);
        Assert.Equal("secret", Encryption.AESDecrypt(saved.Password));
        host.Go("TorrentsPage");
        // The saved credentials are enough for the torrents page to load its list.
        Assert.True(host.Until(() => host.Screen().Contains("[list TorrentsList]")));
    }

    [Fact]
    public void EditSavesTheChangedAddressUnderTheSameNameAndKeepsItActive()
    {
        // TestApp.Start adds its own active server, which the edit form shows under the name
        // local; the server added here comes after it in row 1.
        var host = TestApp.Start(settings: s => s.ServerSet(new Server
        {
            Name = "auth", Address = "127.0.0.1", Port = AuthPort + 1, Authentication = true, UserName = "alice", Password = "secret"
        }));
        host.Go("ServersPage");
        host.Do("menu ServersList 0 Edit");
        Assert.Contains("[entry serverName] local", host.Screen());
        // Only the address changes, so the name and the active flag must survive the save.
        host.Do("set serverAddress localhost");
        host.Do("tap SaveButton");
        var saved = new AppSettings().ServersGet()[0];
        Assert.Equal(("local", "localhost", true), (saved.Name, saved.Address, saved.Active));

        host.Do("row ServersList 1");
        // The second server gets the working port; it stays inactive and keeps its password,
        // although the password was not typed again.
        host.Do("set serverPort " + AuthPort);
        host.Do("tap SaveButton");
        saved = new AppSettings().ServersGet()[1];
        Assert.Equal(("auth", AuthPort, false, "secret"), (saved.Name, saved.Port, saved.Active, Encryption.AESDecrypt(saved.Password)));
    }

    [Fact]
    public void DeleteAsksFirstFromThePageAndFromTheList()
    {
        var host = TestApp.Start(settings: s => s.ServerSet(new Server { Name = "other", Address = "127.0.0.1", Port = Daemon.Port }));
        host.Go("ServersPage");
        // Opened for row 0, which holds the active server, the form offers no delete button.
        host.Do("row ServersList 0");
        Assert.DoesNotContain("DeleteButton", host.Screen());
        host.Do("back");
        host.Do("row ServersList 1");
        host.Do("tap DeleteButton");
        // Answering No leaves both servers in place.
        host.Do("answer No");
        Assert.Equal(2, new AppSettings().ServersCount());
        host.Do("tap DeleteButton");
        host.Do("answer Yes");
        Assert.Equal(["local"], new AppSettings().ServersGet().Select(s => s.Name));

        // The list's context menu asks the same question before it removes anything.
        host.Do("menu ServersList 0 Remove");
        host.Do("answer No");
        Assert.Equal(1, new AppSettings().ServersCount());
        host.Do("menu ServersList 0 Remove");
        host.Do("answer Yes");
        Assert.Equal(0, new AppSettings().ServersCount());
    }

    [Fact]
    public void CheckingAnotherServerMakesItTheOnlyActiveAndTheTorrentsPageShowsIt()
    {
        // Clears the open daemon and gives it one torrent, so a list with no rows can only come
        // from the other daemon.
        Daemon.Clear();
        Daemon.Add(Daemon.MakeTorrent("active.bin", 1000));
        var host = TestApp.Start(settings: s => s.ServerSet(new Server
        {
            Name = "auth", Address = "127.0.0.1", Port = AuthPort, Authentication = true, UserName = "alice", Password = "secret"
        }));
        Assert.True(host.Until(() => host.Rows().Length == 1));

        host.Go("ServersPage");
        // Checking the second row makes its server the only active one and sets App.ServerChanged.
        host.Do("row ServersList 1 ServerCheckBox");
        Assert.Equal(["auth"], new AppSettings().ServersGet().Where(s => s.Active).Select(s => s.Name));
        Assert.True(App.ServerChanged);
        host.Go("TorrentsPage");
        // The torrents page must reload from the newly active server, which holds no torrents
        // here.
        Assert.True(host.Until(() => host.Rows().Length == 0 && host.Screen().Contains("[list TorrentsList]")));
    }

    [Fact]
    public void EveryPageFollowsTheActiveServerWhenAddedSwitchedRemovedOrEdited()
    {
        // The authenticated daemon's download folder, read directly through the API, tells which
        // server a page is showing.
        var authFolder = Task.Run(() => new Transmission.API.Client($"http://127.0.0.1:{AuthPort}/transmission/rpc", "alice", "secret", false).GetSession()).Result!.DownloadDirectory;
        var host = TestApp.Start(withServer: false, settings: s => s.ServerSet(new Server
        {
            Name = "auth", Address = "127.0.0.1", Port = AuthPort, Authentication = true, UserName = "alice", Password = "secret"
        }));
        host.Go("ServersPage");
        Fill(host, "local", Daemon.Port);
        host.Do("tap SaveButton");
        host.Go("StatisticsPage");
        Assert.Contains("\"Total torrents\"", host.Screen());

        host.Go("ServersPage");
        // Checking row 0 makes the authenticated server active, and the preferences page then
        // shows its folder.
        host.Do("row ServersList 0 ServerCheckBox");
        host.Go("PreferencesPage");
        // The trailing newline makes the match end where the entry's value ends, so a folder that
        // only starts the same way cannot pass.
        Assert.Contains("[entry DownloadToEntry] " + authFolder + "\n", host.Screen());

        host.Go("TorrentsPage");
        host.Go("ServersPage");
        // Removing the active server leaves the remaining server active, and the preferences page
        // follows it.
        host.Do("menu ServersList 0 Remove");
        host.Do("answer Yes");
        Assert.Contains("0: [check ServerCheckBox] on | \"local\"", host.Screen());
        host.Go("PreferencesPage");
        Assert.Contains("[entry DownloadToEntry] " + Daemon.Downloads + "\n", host.Screen());

        host.Go("TorrentsPage");
        host.Go("ServersPage");
        // Editing the remaining active server to the authenticated port and credentials moves the
        // pages to that daemon without a new check.
        host.Do("row ServersList 0");
        host.Do("set serverPort " + AuthPort);
        host.Do("tap serverAuthentication");
        host.Do("set serverUserName alice");
        host.Do("set serverPassword secret");
        host.Do("tap SaveButton");
        host.Go("PreferencesPage");
        Assert.Contains("[entry DownloadToEntry] " + authFolder + "\n", host.Screen());
    }

    [Fact]
    public void SettingsKeepServersByNameWithOneActive()
    {
        TestApp.Start(withServer: false);
        var settings = new AppSettings();
        // ServerSet with a name that is already saved replaces that entry in place, so "a" keeps
        // the first position with its new port.
        settings.ServerSet(new Server { Name = "a", Port = 1 });
        settings.ServerSet(new Server { Name = "b", Port = 2 });
        settings.ServerSet(new Server { Name = "a", Port = 3 });
        Assert.Equal([("a", 3), ("b", 2)], settings.ServersGet().Select(s => (s.Name, s.Port)));
        // Saving servers does not activate any of them.
        Assert.Null(settings.ServerActiveGet());

        settings.ServerActivateFirst();
        Assert.Equal("a", settings.ServerActiveGet()!.Name);
        // Activating one server clears the active flag on all the others.
        settings.ServerActiveSet("b");
        Assert.Equal(["b"], settings.ServersGet().Where(s => s.Active).Select(s => s.Name));
        Assert.Equal(1, settings.ServersCount(onlyActive: true));

        // Deleting the active server does not pass the active flag to another server.
        settings.ServerDelete("b");
        Assert.Equal(["a"], settings.ServersGet().Select(s => s.Name));
        Assert.Null(settings.ServerActiveGet());
    }

    [Fact]
    public void SetupServerConnectsToTheSavedActiveServer()
    {
        var host = TestApp.Start(withServer: false, settings: s => s.ServerSet(new Server
        {
            Name = "auth", Protocol = "HTTP", Address = "127.0.0.1", Port = AuthPort, Authentication = true,
            UserName = "alice", Password = "secret", Active = true
        }));
        var client = new TorrentClient();
        // Without arguments, SetupServer takes the protocol, address and credentials of the saved
        // active server.
        client.SetupServer();
        Assert.True(host.Await(client.GetServerConnectivity()));
    }
}
