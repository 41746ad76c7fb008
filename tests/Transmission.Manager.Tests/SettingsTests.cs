/*
 * Checks the settings page: its toggles, update interval, theme and language are saved to
 * preferences, read back by a restarted app, and take effect elsewhere in the app. A restart is a
 * second TestApp.Start given host.PreferencesPath. The language test runs that restart on a new
 * thread, so the restarted app sees default cultures as a fresh process would. The last test
 * stands up a local HTTPS endpoint with a self-signed certificate to show that the bypass toggle
 * reaches a TorrentClient.
 */
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Transmission.Manager.Helpers;
using Transmission.Manager.ViewModel;

namespace Transmission.Manager.Tests;

public class SettingsTests
{
    [Fact]
    public void TogglesAndIntervalAreSavedAndReadBackAndReachTheTorrentsPage()
    {
        Daemon.Clear();
        // Starting at 5 seconds makes the change to 1 second visible on the page.
        var host = TestApp.Start(settings: s => s.UpdateInterval = 5);
        host.Go("SettingsPage");
        Assert.Contains("[picker UpdateIntervalComboBox] 5 of", host.Screen());
        host.Do("tap NotificationsToggle");
        host.Do("tap BypassSSLValidationToggle");
        host.Do("tap DisableFreeSpaceToggle");
        host.Do("set UpdateIntervalComboBox 1");
        var settings = new AppSettings();
        // Each tap flips its switch from the starting value and is saved at once, without any save
        // button.
        Assert.Equal((false, true, true, 1), (settings.NotificationsEnabled, settings.BypassSSLValidation, settings.DisableFreeSpaceCheck, settings.UpdateInterval));
        // The changed interval raises App.IntervalChanged, and opening the torrents page clears it
        // again.
        Assert.True(App.IntervalChanged);

        host.Go("TorrentsPage");
        Assert.False(App.IntervalChanged);
        // The timer now ticks every second: a torrent added on the daemon shows within three, not five.
        Daemon.Add(Daemon.MakeTorrent("tick.bin", 1000));
        host.Do("wait 3");
        Assert.Single(host.Rows());

        // A second app reading the same preferences file shows what a restart would load.
        var again = TestApp.Start(preferences: host.PreferencesPath);
        again.Go("SettingsPage");
        var screen = again.Screen();
        Assert.Contains("[switch NotificationsToggle] off", screen);
        Assert.Contains("[switch BypassSSLValidationToggle] on", screen);
        Assert.Contains("[switch DisableFreeSpaceToggle] on", screen);
        Assert.Contains("[picker UpdateIntervalComboBox] 1 of", screen);
    }

    [Fact]
    public void ThemeIsSetAndKeptAcrossARestart()
    {
        var host = TestApp.Start(withServer: false);
        host.Go("SettingsPage");
        // The last step goes back to Dark after Unspecified, so leaving the system setting is
        // checked too; each tap must change both the saved string and the running app's theme.
        foreach (var (button, saved, theme) in new[] { ("DarkRadioButton", "Dark", AppTheme.Dark), ("LightRadioButton", "Light", AppTheme.Light), ("DefaultRadioButton", "Unspecified", AppTheme.Unspecified), ("DarkRadioButton", "Dark", AppTheme.Dark) })
        {
            host.Do("tap " + button);
            Assert.Equal((saved, theme), (new AppSettings().Theme, host.App.UserAppTheme));
        }
        var again = TestApp.Start(preferences: host.PreferencesPath);
        // The restarted app applies the saved Dark theme on start, before the settings page is
        // opened.
        Assert.Equal(AppTheme.Dark, again.App.UserAppTheme);
        again.Go("SettingsPage");
        Assert.Contains("[radio DarkRadioButton] Dark (x)", again.Screen());
    }

    [Fact]
    public void StoredThemesMapToTheAppThemeAndUnknownOnesToTheSystem()
    {
        // An unknown stored name falls back to the system theme.
        foreach (var (stored, theme) in new[] { ("Light", AppTheme.Light), ("Dark", AppTheme.Dark), ("Unspecified", AppTheme.Unspecified), ("Blue", AppTheme.Unspecified) })
        {
            var host = TestApp.Start(withServer: false, settings: s => s.Theme = stored);
            Assert.Equal(theme, host.App.UserAppTheme);
            host.Go("SettingsPage");
            Assert.Contains(theme == AppTheme.Light ? "Light (x)" : theme == AppTheme.Dark ? "Dark (x)" : "Use system setting (x)", host.Screen());
            // The unknown name is rewritten as "Unspecified" in the saved settings once the app
            // has started.
            Assert.Equal(stored == "Blue" ? "Unspecified" : stored, new AppSettings().Theme);
        }
    }

    /// <summary>A restart: a new process's UI thread, which takes the default cultures the app sets.</summary>
    private static void OnNewThread(Action body)
    {
        Exception? error = null;
        // An exception is caught on the worker thread, where it would otherwise end the process,
        // and thrown again on the calling thread so the test fails in the normal way.
        var thread = new Thread(() => { try { body(); } catch (Exception e) { error = e; } });
        thread.Start();
        thread.Join();
        if (error != null) throw error;
    }

    [Fact]
    public void LanguageRebuildsTheShellInItAndKeepsItAcrossARestart()
    {
        // Saved so that the finally block can put back whatever cultures the language change sets
        // on this thread.
        var (culture, uiCulture) = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
        try
        {
            var host = TestApp.Start(withServer: false);
            host.Go("SettingsPage");
            // The picker starts on System and lists each language by its own name, with its
            // English name in parentheses.
            Assert.Contains("[picker LanguagePicker] System of System, 中文 (Chinese), English (English), Français (French), Deutsch (German), Italiano (Italian), Português (Portuguese), Русский (Russian), Español (Spanish)", host.Screen());
            host.Do("set LanguagePicker Deutsch (German)");
            Assert.Equal("de", new AppSettings().Language);
            // Choosing German saves "de" and at once rebuilds the shell with German titles.
            Assert.Equal(["Torrents", "Server", "Statistik", "Einstellungen des Servers", "Einstellungen"],
                ((Shell)host.Window.Page!).Items.Select(i => i.Title));
            Assert.Contains("Es sind keine Server konfiguriert", host.Screen());

            // Clearing the defaults that the app set means the new thread starts with none, so
            // only the saved language can bring German back.
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentCulture = null;
            OnNewThread(() =>
            {
                var again = TestApp.Start(preferences: host.PreferencesPath);
                Assert.Equal("Server", ((Shell)again.Window.Page!).Items[1].Title);
                again.Go("SettingsPage");
                // With German in use, the name in parentheses is also given in German.
                Assert.Contains("[picker LanguagePicker] Deutsch (Deutsch)", again.Screen());
                again.Do("set LanguagePicker System");
                // Choosing System saves an empty language and rebuilds the shell in the default
                // language.
                Assert.Equal("", new AppSettings().Language);
                Assert.Equal("Servers", ((Shell)again.Window.Page!).Items[1].Title);
            });
        }
        finally
        {
            // Cleared again even when the test fails, so no later test inherits German.
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentCulture = null;
            (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = (culture, uiCulture);
        }
    }

    [Fact]
    public void VersionAndFeedbackEmail()
    {
        var host = TestApp.Start(withServer: false);
        host.Go("SettingsPage");
        // The version is shown with three parts: major, minor and build.
        Assert.Contains("VersionLabel \"Version: " + typeof(App).Assembly.GetName().Version!.ToString(3) + "\"", host.Screen());
        host.Do("tap FeedbackButton");
        host.Do("answer Works well");
        host.Do("tap FeedbackButton");
        // An empty answer still composes the mail, with a null body.
        host.Do("answer");
        Assert.Equal([("Transmission Manager", "Works well"), ("Transmission Manager", null)],
            host.Email.Composed.Select(m => (m.Subject, m.Body)));
        Assert.Equal(["feedback@mail.example"], host.Email.Composed[0].To);
    }

    /// <summary>
    /// An RPC endpoint on 127.0.0.1 behind a self-signed certificate, answering every request with success.
    /// </summary>
    private static int SelfSignedRpc()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The certificate is valid from a day before now to a day after, and it is exported to PFX
        // and loaded back so that the server side holds it together with its private key.
        var certificate = X509CertificateLoader.LoadPkcs12(
            request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)).Export(X509ContentType.Pfx), null);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The accept loop never ends, so the listener serves for the rest of the test process.
        Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                // Each connection gets its own task, so a client that fails the handshake does not
                // hold up the next one.
                _ = Task.Run(async () =>
                {
                    using var ssl = new SslStream(client.GetStream());
                    try
                    {
                        await ssl.AuthenticateAsServerAsync(certificate);
                        // The request is read once and not parsed, and every request gets the same
                        // success reply.
                        await ssl.ReadAsync(new byte[8192]);
                        var body = """{"result":"success","arguments":{}}"""u8.ToArray();
                        await ssl.WriteAsync(System.Text.Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
                        await ssl.WriteAsync(body);
                    }
                    catch (Exception) { }
                    // Also reached after a failed handshake, because the catch above swallows it;
                    // the check without bypass produces exactly that failure.
                    client.Dispose();
                });
            }
        });
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    [Fact]
    public void BypassSslValidationReachesTheClient()
    {
        var port = SelfSignedRpc().ToString();
        var host = TestApp.Start(withServer: false);
        var client = new TorrentClient();
        client.SetupServer("HTTPS", "127.0.0.1", port);
        // Without the bypass the self-signed certificate is refused, so the check returns false.
        Assert.False(host.Await(client.GetServerConnectivity()));

        host.Go("SettingsPage");
        host.Do("tap BypassSSLValidationToggle");
        // SetupServer is called again after the toggle, so the client's new settings include the
        // bypass.
        client.SetupServer("HTTPS", "127.0.0.1", port);
        Assert.True(host.Await(client.GetServerConnectivity()));
    }
}
