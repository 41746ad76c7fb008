/*
 * Shows and edits the connected server's session settings. Each time the page appears, it checks
 * that a server is configured, sets up the client if needed, fetches the session and copies every
 * value into a control; any failure hides the form behind a message panel instead. Save reads the
 * controls back into a SessionSettings and sends it. Two more buttons run the daemon's port test
 * and blocklist update. Pickers show names only, and their selected index maps back by position
 * into the day and encryption tables.
 */
using Transmission.API.Models;
using Transmission.Manager.Helpers;
using Strings = Transmission.Manager.Resources.Strings.Resources;

namespace Transmission.Manager.Views;

/// <summary>
/// The active server's own session settings: read with session-get, saved with session-set.
/// </summary>
public partial class PreferencesPage : ContentPage
{
    /// <summary>
    /// Local app settings: read here for the server list and written for the start-when-added
    /// choice.
    /// </summary>
    private readonly AppSettings _settings = new();

    /// <summary>The daemon's alt-speed-time-day bits: Sunday is 1, Saturday 64.</summary>
    private readonly List<(string Name, int Value)> _days =
    [
        (Strings.Everyday, 127), (Strings.Weekdays, 62), (Strings.Weekends, 65), (Strings.Sunday, 1), (Strings.Monday, 2),
        (Strings.Tuesday, 4), (Strings.Wednesday, 8), (Strings.Thursday, 16), (Strings.Friday, 32), (Strings.Saturday, 64)
    ];

    /// <summary>
    /// The daemon's encryption words, paired with their labels. The picker's index refers to this
    /// order.
    /// </summary>
    private readonly List<(string Name, string Value)> _encryptions =
    [
        (Strings.RequireEncryption, "required"), (Strings.PreferEncryption, "preferred"), (Strings.AllowEncryption, "tolerated")
    ];

    public PreferencesPage()
    {
        InitializeComponent();
        // Only names go to the pickers, so a picker's SelectedIndex is the position in the
        // matching table; both load and save rely on this.
        DaysPicker.ItemsSource = _days.Select(d => d.Name).ToList();
        EncryptionPicker.ItemsSource = _encryptions.Select(e => e.Name).ToList();
    }

    /// <summary>
    /// Runs on every appearance, so the form is fetched again from the server on each visit and any
    /// edits not yet saved are dropped.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        try
        {
            if (_settings.ServersGet().Count == 0)
            {
                ShowMessage(Strings.ThereAreNotConfiguredServers);
                return;
            }

            // The client is set up again before any request when it is inactive or after the
            // chosen server has changed.
            if (App.Client.ClientIsActive() == false || App.ServerChanged)
                App.Client.SetupServer();

            var session = await App.Client.GetSessionInfo();
            // A null session means no answer came, so the form stays hidden behind the message.
            if (session is null)
            {
                ShowMessage(Strings.AConnectionWithTheServerCouldNotBeEstablished);
                return;
            }

            DownloadToEntry.Text = session.DownloadDirectory;
            StartWhenAddedSwitch.IsToggled = session.StartAddedTorrents;
            AppendPartSwitch.IsToggled = session.RenamePartialFiles;
            DownloadLimitSwitch.IsToggled = session.SpeedLimitDownEnabled;
            DownloadLimitEntry.Text = session.SpeedLimitDown.ToString();
            UploadLimitSwitch.IsToggled = session.SpeedLimitUpEnabled;
            UploadLimitEntry.Text = session.SpeedLimitUp.ToString();
            AlternativeSpeedSwitch.IsToggled = session.AlternativeSpeedEnabled;
            AlternativeDownloadEntry.Text = session.AlternativeSpeedDown.ToString();
            AlternativeUploadEntry.Text = session.AlternativeSpeedUp.ToString();
            ScheduledTimesSwitch.IsToggled = session.AlternativeSpeedTimeEnabled;
            // Stored as minutes from midnight: 540 becomes 09:00.
            FromTimePicker.Time = TimeSpan.FromMinutes(session.AlternativeSpeedTimeBegin);
            ToTimePicker.Time = TimeSpan.FromMinutes(session.AlternativeSpeedTimeEnd);
            // FindIndex gives -1 for a mask that is not in the table, such as 3 for Sunday plus
            // Monday, and that leaves the picker empty. Weekdays is 62, which is 2+4+8+16+32.
            DaysPicker.SelectedIndex = _days.FindIndex(d => d.Value == session.AlternativeSpeedTimeDay);
            StopSeedingAtRatioSwitch.IsToggled = session.SeedRatioLimited;
            // Invariant culture is used here and in the save's double.Parse, so 1.5 stays "1.5"
            // even on a device whose culture writes "1,5".
            RatioEntry.Text = session.SeedRatioLimit.ToString(CultureInfo.InvariantCulture);
            StopSeedingIfIdleSwitch.IsToggled = session.IdleSeedingLimitEnabled;
            IdleMinutesEntry.Text = session.IdleSeedingLimit.ToString();
            MaxPeersPerTorrentEntry.Text = session.PeerLimitPerTorrent.ToString();
            MaxPeersOverallEntry.Text = session.PeerLimitGlobal.ToString();
            DHTSwitch.IsToggled = session.DHTEnabled;
            PEXSwitch.IsToggled = session.PEXEnabled;
            LPDSwitch.IsToggled = session.LPDEnabled;
            UTPSwitch.IsToggled = session.UTPEnabled;
            EncryptionPicker.SelectedIndex = _encryptions.FindIndex(e => e.Value == session.Encryption);
            PeerPortEntry.Text = session.PeerPort.ToString();
            RandomizePortSwitch.IsToggled = session.PeerPortRandomOnStart;
            PortForwardingSwitch.IsToggled = session.PortForwardingEnabled;
            BlocklistSwitch.IsToggled = session.BlocklistEnabled;
            BlocklistUrlEntry.Text = session.BlocklistUrl;
            // A count of zero or less shows the not-determined text instead of a number.
            BlocklistLabel.Text = session.BlocklistSize > 0 ? Strings.RulesInBlocklist + ": " + session.BlocklistSize : Strings.BlockListRulesNotDetermined;
            Message.Text = "";

            StackLayoutNoServers.IsVisible = false;
            PreferencesView.IsVisible = true;
        }
        catch (Exception ex)
        {
            // Any exception while loading, whether from the network or elsewhere, hides the form
            // and shows its message.
            ShowMessage(ex.Message);
        }
    }

    /// <summary>
    /// Shared by the no-servers, no-connection and error paths: puts the text in the panel and
    /// hides the form.
    /// </summary>
    private void ShowMessage(string message)
    {
        LabelMessage.Text = message;
        StackLayoutNoServers.IsVisible = true;
        PreferencesView.IsVisible = false;
    }

    /// <summary>
    /// Each number comes from int.Parse or double.Parse on the entry text. An empty or non-numeric
    /// entry therefore throws before anything is sent, and the catch shows that error in Message.
    /// </summary>
    private async void SaveButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Times go back as whole minutes from midnight, so 09:30 becomes 570. A picker with
            // nothing selected sends null for the day or the encryption setting.
            var settings = new SessionSettings
            {
                DownloadDirectory = DownloadToEntry.Text,
                StartAddedTorrents = StartWhenAddedSwitch.IsToggled,
                RenamePartialFiles = AppendPartSwitch.IsToggled,
                SpeedLimitDownEnabled = DownloadLimitSwitch.IsToggled,
                SpeedLimitDown = int.Parse(DownloadLimitEntry.Text),
                SpeedLimitUpEnabled = UploadLimitSwitch.IsToggled,
                SpeedLimitUp = int.Parse(UploadLimitEntry.Text),
                AlternativeSpeedEnabled = AlternativeSpeedSwitch.IsToggled,
                AlternativeSpeedDown = int.Parse(AlternativeDownloadEntry.Text),
                AlternativeSpeedUp = int.Parse(AlternativeUploadEntry.Text),
                AlternativeSpeedTimeEnabled = ScheduledTimesSwitch.IsToggled,
                AlternativeSpeedTimeBegin = (int)FromTimePicker.Time.Value.TotalMinutes,
                AlternativeSpeedTimeEnd = (int)ToTimePicker.Time.Value.TotalMinutes,
                AlternativeSpeedTimeDay = DaysPicker.SelectedIndex >= 0 ? _days[DaysPicker.SelectedIndex].Value : null,
                SeedRatioLimited = StopSeedingAtRatioSwitch.IsToggled,
                SeedRatioLimit = double.Parse(RatioEntry.Text, CultureInfo.InvariantCulture),
                IdleSeedingLimitEnabled = StopSeedingIfIdleSwitch.IsToggled,
                IdleSeedingLimit = int.Parse(IdleMinutesEntry.Text),
                PeerLimitPerTorrent = int.Parse(MaxPeersPerTorrentEntry.Text),
                PeerLimitGlobal = int.Parse(MaxPeersOverallEntry.Text),
                DHTEnabled = DHTSwitch.IsToggled,
                PEXEnabled = PEXSwitch.IsToggled,
                LPDEnabled = LPDSwitch.IsToggled,
                UTPEnabled = UTPSwitch.IsToggled,
                Encryption = EncryptionPicker.SelectedIndex >= 0 ? _encryptions[EncryptionPicker.SelectedIndex].Value : null,
                PeerPort = int.Parse(PeerPortEntry.Text),
                PeerPortRandomOnStart = RandomizePortSwitch.IsToggled,
                PortForwardingEnabled = PortForwardingSwitch.IsToggled,
                BlocklistEnabled = BlocklistSwitch.IsToggled,
                BlocklistUrl = BlocklistUrlEntry.Text
            };
            // The app adds torrents paused or not by its own setting, so the switch is kept there too.
            _settings.StartAddedTorrents = StartWhenAddedSwitch.IsToggled;
            // Shows Success or Error from the client's boolean reply. The local setting above is
            // already stored either way, even if this call throws.
            Message.Text = await App.Client.SetSessionSettings(settings) ? Strings.Success : Strings.Error;
        }
        catch (Exception ex)
        {
            Message.Text = ex.Message;
        }
    }

    private async void PortTestButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            // The daemon's answer decides open or closed. An exception's message replaces the
            // result text.
            PortTestLabel.Text = await App.Client.PortTest() ? Strings.PortIsOpen : Strings.PortIsClosed;
        }
        catch (Exception ex)
        {
            PortTestLabel.Text = ex.Message;
        }
    }

    private async void BlocklistUpdateButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            // The returned rule count follows the same label rule as loading: zero or less shows
            // the not-determined text.
            var rules = await App.Client.BlocklistUpdate();
            BlocklistLabel.Text = rules > 0 ? Strings.RulesInBlocklist + ": " + rules : Strings.BlockListRulesNotDetermined;
        }
        catch (Exception ex)
        {
            BlocklistLabel.Text = ex.Message;
        }
    }
}
