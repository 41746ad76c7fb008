/*
 * Applies the saved language as the default thread culture, then sets the shell as main page and
 * creates the torrent client kept in a static field.
 */
using Transmission.Manager.Helpers;
using Transmission.Manager.Resources.Strings;
using Transmission.Manager.ViewModel;

namespace Transmission.Manager;

public partial class App : Application
{
	public static bool ServerChanged;
    public static bool IntervalChanged;
    public static TorrentClient Client;

    private readonly AppSettings _settings = new();

    public App()
    {
        InitializeComponent();

        // Culture is changed only when a language is stored.
        if (_settings.Language != "")
        {
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo(_settings.Language);
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo(_settings.Language);
        }

        MainPage = new AppShell();

        Client = new TorrentClient();
    }
}
