/*
 * Drives the torrent list page by binding the list to the client's shared Torrents collection and
 * the page to the compact session info. It builds the sort and filter pickers and turns buttons,
 * search text, taps and context-menu items into calls on App.Client. OnAppearing owns polling: it
 * connects or reconnects the client, then stays in a PeriodicTimer loop that refreshes torrents
 * and session info on each tick. The timer, the _isTimerOn flag and _isUpdating are shared state:
 * disposing the timer ends the loop, and clearing the flag lets the next OnAppearing start a fresh
 * one. Actions on a single torrent change its row locally once the server reports success, so the
 * list reacts before the next refresh.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Maui.Storage;
using Plugin.LocalNotification;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Transmission.API.Models;
using Transmission.Manager.Helpers;
using Transmission.Manager.Models;
using Strings = Transmission.Manager.Resources.Strings;
using FilterMode = Transmission.Manager.Models.FilterMode;

namespace Transmission.Manager.Views
{
    public partial class TorrentsPage : ContentPage
    {
        /// <summary>
        /// Holds the preferences this page reads and writes: the sort mode name, the reverse-order
        /// flag, the update interval and the server list.
        /// </summary>
        private readonly AppSettings _settings = new AppSettings();
        /// <summary>
        /// Picker sources, where each entry pairs a mode with its localized label, shown through
        /// the "Name" display binding.
        /// </summary>
        private readonly ObservableCollection<TorrentSort> _sortModeList = [];
        private readonly ObservableCollection<TorrentFilter> _filterList = [];

        /// <summary>
        /// True only while the constructor runs; the picker handlers check it so that selections
        /// made during setup start no refresh.
        /// </summary>
        private readonly bool _isLoading = true;

        // What the file picker offers on each platform: .torrent files.
        private static readonly string[] FileTypeIos = ["org.bittorrent.torrent"];
        private static readonly string[] FileTypeAndroid = ["application/x-bittorrent"];
        private static readonly string[] FileTypeWinUI = [".torrent"];
        /// <summary>
        /// On Tizen the pattern accepts any file, so the picker does not narrow the choice to
        /// .torrent files there.
        /// </summary>
        private static readonly string[] FileTypeTizen = ["*/*"];
        private static readonly string[] FileTypeMacOS = ["torrent"];

        public TorrentsPage()
        {
            InitializeComponent();

            // With no client, nothing is bound and both pickers stay empty; OnAppearing and the
            // handlers then do nothing either.
            if (App.Client is not null)
            {
                BindingContext = App.Client.SessionInfoCompact;
                TorrentsList.ItemsSource = App.Client.Torrents;

                // The order in which entries are added here is the order the picker shows them.
                _sortModeList.Add(new TorrentSort(SortMode.QueuePosition, Strings.Resources.QueueOrder));
                _sortModeList.Add(new TorrentSort(SortMode.ActivityDate, Strings.Resources.Activity));
                _sortModeList.Add(new TorrentSort(SortMode.Name, Strings.Resources.Name));
                _sortModeList.Add(new TorrentSort(SortMode.PercentDone, Strings.Resources.Progress));
                _sortModeList.Add(new TorrentSort(SortMode.uploadRatio, Strings.Resources.Ratio));
                _sortModeList.Add(new TorrentSort(SortMode.TotalSize, Strings.Resources.Size));
                _sortModeList.Add(new TorrentSort(SortMode.Status, Strings.Resources.State));
                // The handler is detached while the source and selection are set, so restoring the
                // saved mode is not taken as a user change that would save the mode and re-sort.
                SortPicker.SelectedIndexChanged -= SortPicker_SelectedIndexChanged;
                SortPicker.ItemsSource = _sortModeList;
                SortPicker.ItemDisplayBinding = new Binding("Name");
                // The saved mode is kept as the enum name, so it is matched against
                // Mode.ToString(); if nothing matches, FirstOrDefault gives null and no entry is
                // selected.
                SortPicker.SelectedItem = _sortModeList.Where(p => p.Mode.ToString() == _settings.SortMode).FirstOrDefault();
                SortPicker.SelectedIndexChanged += SortPicker_SelectedIndexChanged;

                _filterList.Add(new TorrentFilter(FilterMode.All, Strings.Resources.All));
                _filterList.Add(new TorrentFilter(FilterMode.Active, Strings.Resources.Active));
                _filterList.Add(new TorrentFilter(FilterMode.Downloading, Strings.Resources.Downloading));
                _filterList.Add(new TorrentFilter(FilterMode.Seeding, Strings.Resources.Seeding));
                _filterList.Add(new TorrentFilter(FilterMode.Paused, Strings.Resources.Paused));
                _filterList.Add(new TorrentFilter(FilterMode.Finished, Strings.Resources.Finished));
                _filterList.Add(new TorrentFilter(FilterMode.Error, Strings.Resources.Error));
                FilterPicker.SelectedIndexChanged -= FilterPicker_SelectedIndexChanged;
                FilterPicker.ItemsSource = _filterList;
                FilterPicker.ItemDisplayBinding = new Binding("Name");
                // The filter always starts at All, index 0, and unlike the sort mode it is not
                // restored from settings.
                FilterPicker.SelectedIndex = 0;
                FilterPicker.SelectedIndexChanged += FilterPicker_SelectedIndexChanged;

                // The session's reverse flag is copied from settings so that
                // SortOrderButton_Clicked can flip both and keep them equal; selection mode always
                // starts off.
                App.Client.SessionInfoCompact.SortOrderReverse = _settings.SortOrderReverse;
                App.Client.SessionInfoCompact.SelectionModeEnabled = false;
                FilterPicker.SelectedIndex = 0;
            }

            // From here on the picker handlers act on changes.
            _isLoading = false;
        }

        /// <summary>
        /// RelativeOrAbsolute lets magnet links as well as http addresses through, because the
        /// string only has to parse as some kind of URI.
        /// </summary>
        private static bool CheckURLValid(string strURL) => Uri.TryCreate(strURL, UriKind.RelativeOrAbsolute, out _);

        /// <summary>
        /// Drives polling in OnAppearing; disposing it makes the pending WaitForNextTickAsync
        /// return false, which ends that loop.
        /// </summary>
        private PeriodicTimer? _timer;
        /// <summary>
        /// True while a polling loop runs; other code clears it together with disposing the timer
        /// so that the next OnAppearing starts a new loop.
        /// </summary>
        private bool _isTimerOn = false;

        /// <summary>
        /// Set by StatusButton_Clicked so that a tick arriving during its request skips the
        /// refresh.
        /// </summary>
        private bool _isUpdating = false;

        /// <summary>
        /// This async void call does not finish while polling runs: it stays in the loop below
        /// until the timer is disposed or an exception stops it.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (App.Client is not null)
            {
                try
                {
                    // Permission is requested only when notifications are off, so the prompt does
                    // not repeat once they are allowed.
                    if (await LocalNotificationCenter.Current.AreNotificationsEnabled() == false)
                    {
                        await LocalNotificationCenter.Current.RequestNotificationPermission();
                    }

                    // With no servers configured, the page shows the message panel, empties the
                    // list and returns before any timer is started.
                    if (_settings.ServersGet().Count == 0)
                    {
                        LabelMessage.Text = Strings.Resources.ThereAreNotConfiguredServers;

                        StackLayoutNoTorrents.IsVisible = true;
                        StackLayoutPanel.IsVisible = false;
                        TorrentsList.IsVisible = false;

                        App.Client.ClearTorrents();
                        return;
                    }

                    // A lost connection or a server switch made elsewhere in the app clears the
                    // old server's torrents before connecting again.
                    if (App.Client.ClientIsActive() == false || App.ServerChanged)
                    {
                        App.Client.ClearTorrents();
                        // With no arguments SetupServer connects to the saved active server.
                        App.Client.SetupServer();
                        App.ServerChanged = false;

                        // Disposing the timer ends the loop of the earlier OnAppearing call; with
                        // the flag cleared, the block below starts a new loop against the new
                        // server.
                        if (_isTimerOn)
                        {
                            _timer?.Dispose();
                            _isTimerOn = false;
                        }
                    }

                    // A new interval needs a new timer, because the period is fixed when the timer
                    // is created; the old loop is ended the same way as above.
                    if (App.IntervalChanged)
                    {
                        App.IntervalChanged = false;

                        if (_isTimerOn)
                        {
                            _timer?.Dispose();
                            _isTimerOn = false;
                        }
                    }

                    // If a loop is still running, this call ends here and the running loop goes on
                    // serving the page, so two loops never poll at once from this path.
                    if (_isTimerOn == false)
                    {
                        StackLayoutNoTorrents.IsVisible = false;
                        StackLayoutPanel.IsVisible = true;
                        TorrentsList.IsVisible = true;

                        // The first refresh happens at once, so the list fills now instead of
                        // after the first interval.
                        await App.Client.RefreshTorrents();
                        await App.Client.UpdateSessionInfo();

                        // The interval is in seconds: with an UpdateInterval of 5, the list
                        // refreshes every five seconds.
                        _timer = new PeriodicTimer(TimeSpan.FromSeconds(_settings.UpdateInterval));
                        _isTimerOn = true;

                        // An exception thrown by a refresh inside this loop is caught below and
                        // stops polling.
                        while (await _timer.WaitForNextTickAsync())
                        {
                            // A skipped tick is not made up later; the next tick refreshes as
                            // usual.
                            if (!_isUpdating)
                            {
                                await App.Client.RefreshTorrents();
                                await App.Client.UpdateSessionInfo();
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Polling stops here: the timer is released so that the next OnAppearing starts it again.
                    _timer?.Dispose();
                    _isTimerOn = false;
                    // The exception text is shown in the panel that replaces the list and the
                    // toolbar.
                    LabelMessage.Text = ex.Message;

                    StackLayoutNoTorrents.IsVisible = true;
                    StackLayoutPanel.IsVisible = false;
                    TorrentsList.IsVisible = false;
                }
            }
        }

        // Button: Add Torrent
        private async void AddTorrentButton_Clicked(object sender, EventArgs e)
        {
            if (App.Client is not null)
            {
                try
                {
                    // The action sheet returns the text of the tapped button, so the checks below
                    // compare against the same literals; Cancel matches neither, and nothing
                    // happens.
                    string action = await DisplayActionSheet(Strings.Resources.AddTorrentFrom, Strings.Resources.Cancel, null, "Address", "File");

                    if (action == "Address")
                    {
                        string newLink = await DisplayPromptAsync(Strings.Resources.NewTorrent, Strings.Resources.EnterURL,
                            initialValue: "");

                        // A cancelled prompt returns null and lands in the else branch, so it also
                        // shows the not-valid alert.
                        if (!string.IsNullOrEmpty(newLink) && CheckURLValid(newLink))
                        {
                            await App.Client.AddMagnetLink(newLink);
                        }
                        else
                        {
                            await DisplayAlert(Strings.Resources.Error, Strings.Resources.URLNotValid, Strings.Resources.OK);
                        }
                    }

                    if (action == "File")
                    {
                        // Errors from picking or uploading a file are shown here, as the outer alert does.
                        try
                        {
                            // Each platform gets its own form of file type: a type identifier on
                            // iOS, a MIME type on Android, and extensions on Windows and macOS.
                            var customFileType = new FilePickerFileType(
                                new Dictionary<DevicePlatform, IEnumerable<string>>
                                {
                                                    { DevicePlatform.iOS, FileTypeIos },
                                                    { DevicePlatform.Android, FileTypeAndroid },
                                                    { DevicePlatform.WinUI, FileTypeWinUI },
                                                    { DevicePlatform.Tizen, FileTypeTizen },
                                                    { DevicePlatform.macOS, FileTypeMacOS }
                                });

                            var pickOptions = new PickOptions
                            {
                                PickerTitle = Strings.Resources.PleaseSelectATorrentFile,
                                FileTypes = customFileType,
                            };

                            // PickAsync gives null when the picker is closed without a choice, and
                            // then nothing is added.
                            var result = await FilePicker.Default.PickAsync(pickOptions);

                            if (result != null)
                            {
                                await App.Client.AddTorrentFile(result);
                            }
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert(Strings.Resources.Error, ex.Message, Strings.Resources.OK);
                        }
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert(Strings.Resources.Error, ex.Message, Strings.Resources.OK);
                }
            }
        }

        // Button: Start Torrents
        private async void StartTorrentsButton_Clicked(object sender, EventArgs e)
        {
            if (App.Client is not null)
            {
                try
                {
                    // Errors are caught in each of these handlers because an async void method has
                    // no caller to pass them to.
                    await App.Client.StartAllTorrents();
                }
                catch (Exception ex)
                {
                    await DisplayAlert(Strings.Resources.Error, ex.Message, Strings.Resources.OK);
                }
            }
        }

        // Button: Pause Torrents
        private async void PauseTorrentsButton_Clicked(object sender, EventArgs e)
        {
            if (App.Client is not null)
            {
                try
                {
                    await App.Client.StopAllTorrents();
                }
                catch (Exception ex)
                {
                    await DisplayAlert(Strings.Resources.Error, ex.Message, Strings.Resources.OK);
                }
            }
        }

        // Button: Switch Speed Limit
        private async void SpeedLimitButton_Clicked(object sender, EventArgs e)
        {
            if (App.Client is not null)
            {
                try
                {
                    // The new value is the opposite of the one held in SessionInfoCompact; writing
                    // it there as well updates the page, whose BindingContext is that object,
                    // without waiting for UpdateSessionInfo.
                    if (!App.Client.SessionInfoCompact.AlternativeSpeedEnabled)
                    {
                        App.Client.SetSessionSettings(new SessionSettings() { AlternativeSpeedEnabled = true });
                        App.Client.SessionInfoCompact.AlternativeSpeedEnabled = true;
                    }
                    else
                    {
                        App.Client.SetSessionSettings(new SessionSettings() { AlternativeSpeedEnabled = false });
                        App.Client.SessionInfoCompact.AlternativeSpeedEnabled = false;
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert(Strings.Resources.Error, ex.Message, Strings.Resources.OK);

                }
            }
        }

        /// <summary>
        /// The sort and filter bar is hidden while the search box has focus and shown again when it
        /// loses focus; SearchBar_TextChanged also sets it from the text.
        /// </summary>
        private void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            SortAndFilterStackLayout.IsVisible = false;
        }

        private void SearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            SortAndFilterStackLayout.IsVisible = true;
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (App.Client is not null)
            {
                SearchBar searchBar = (SearchBar)sender;

                // Matching ignores case and culture, so searching "ubu" keeps a torrent named
                // "Ubuntu".
                var filteredTorrentList = App.Client.Torrents
                    .Where(torrent => torrent.Name.Contains(searchBar.Text, StringComparison.InvariantCultureIgnoreCase))
                    .ToList();

                // Walking backwards keeps the indexes of entries not yet visited valid as rows are
                // removed.
                for (int i = App.Client.Torrents.Count - 1; i >= 0; i--)
                {
                    var torrent = App.Client.Torrents[i];
                    if (!filteredTorrentList.Contains(torrent))
                    {
                        App.Client.Torrents.Remove(torrent);
                    }
                }

                foreach (var torrent in filteredTorrentList)
                {
                    if (!App.Client.Torrents.Contains(torrent))
                    {
                        App.Client.Torrents.Add(torrent);
                    }
                }

                // An empty box restores the bar and clears FilterActive on the client; any text
                // hides the bar and sets the flag.
                if (string.IsNullOrEmpty(searchBar.Text))
                {
                    SortAndFilterStackLayout.IsVisible = true;
                    App.Client.FilterActive = false;
                }
                else
                {
                    SortAndFilterStackLayout.IsVisible = false;
                    App.Client.FilterActive = true;
                }
            }
        }

        private async void FilterPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (!_isLoading)
                {
                    if (App.Client is not null)
                    {
                        // The selected filter is stored on the client, which then fetches the list
                        // again under it.
                        if (FilterPicker.SelectedItem is TorrentFilter torrentFilter)
                        {
                            App.Client.Filter = torrentFilter.Filter;
                            await App.Client.RefreshTorrents();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(Strings.Resources.Error, ex.Message, Strings.Resources.OK);
            }
        }

        private async void SortPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_isLoading)
            {
                if (App.Client is not null)
                {
                    if (SortPicker.SelectedItem is TorrentSort torrentSort)
                    {
                        // The mode is saved by its enum name, which is the form the constructor
                        // matches when restoring it.
                        _settings.SortMode = torrentSort.Mode.ToString();

                        App.Client.UpdateSorting();
                        // The collection is emptied before the refresh, so the refresh fills it
                        // again under the new sorting.
                        App.Client.Torrents.Clear();
                        await App.Client.RefreshTorrents();
                    }
                }
            }
        }

        private async void SortOrderButton_Clicked(object sender, EventArgs e)
        {
            if (App.Client is not null)
            {
                // Both flags are flipped instead of one being copied to the other; they start
                // equal in the constructor, so they stay equal.
                App.Client.SessionInfoCompact.SortOrderReverse = !App.Client.SessionInfoCompact.SortOrderReverse;
                _settings.SortOrderReverse = !_settings.SortOrderReverse;

                App.Client.UpdateSorting();
                App.Client.Torrents.Clear();
                await App.Client.RefreshTorrents();
            }
        }

        private async void TorrentsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Polling stops while the details page is open; on coming back, OnAppearing finds the
            // flag cleared and starts a new loop with an immediate refresh.
            _isTimerOn = false;
            _timer?.Dispose();

            // Items in this list are TorrentInfoCompact objects, as bound from
            // App.Client.Torrents.
            TorrentInfoCompact torrent = (TorrentInfoCompact)e.Item;
            await Navigation.PushAsync(new DetailsPage(torrent.Id, torrent.Name));
        }

        private async void StatusButton_Clicked(object sender, EventArgs e)
        {
            // The row's torrent comes from the button's BindingContext, which the list template
            // sets.
            TorrentInfoCompact torrent = (TorrentInfoCompact)((BindableObject)sender).BindingContext;

            if (torrent is not null)
            {
                if (App.Client is not null)
                {
                    // Holds back the polling refresh until the request finishes, or fails.
                    _isUpdating = true;

                    object[] torrentIds = [torrent.Id];

                    try
                    {
                        // A queued, downloading or seeding torrent is treated as running, so the button
                        // pauses it, by the rule its glyph follows; any other status starts the torrent.
                        if (Common.TorrentSymbolConverter.IsRunning(torrent.Status))
                        {
                            await App.Client.StopTorrent(torrentIds);
                        }
                        else
                        {
                            await App.Client.StartTorrent(torrentIds);
                        }
                    }
                    finally
                    {
                        _isUpdating = false;
                    }
                }
            }
        }

        // Context Menu: Pause
        private async void PauseMenu_Clicked(object sender, EventArgs e)
        {
            // Each context-menu handler reads its torrent from the menu item's BindingContext,
            // which the row template sets.
            var torrent = (TorrentInfoCompact)((MenuItem)sender).BindingContext;

            if (torrent is not null)
            {
                if (App.Client is not null)
                {
                    object[] torrentIds = [torrent.Id];
                    await App.Client.StopTorrent(torrentIds);
                }
            }
        }

        // Context Menu: Resume
        private async void ResumeMenu_Clicked(object sender, EventArgs e)
        {
            var torrent = (TorrentInfoCompact)((MenuItem)sender).BindingContext;

            if (torrent is not null)
            {
                if (App.Client is not null)
                {
                    object[] torrentIds = [torrent.Id];
                    await App.Client.StartTorrent(torrentIds);
                }
            }
        }

        // Context Menu: Resume Now
        private async void ResumeNowMenu_Clicked(object sender, EventArgs e)
        {
            var torrent = (TorrentInfoCompact)((MenuItem)sender).BindingContext;

            if (torrent is not null)
            {
                if (App.Client is not null)
                {
                    object[] torrentIds = [torrent.Id];
                    await App.Client.TorrentStartNow(torrentIds);
                }
            }
        }

        // Context Menu: Move Top
        private async void MoveTopMenu_Clicked(object sender, EventArgs e)
        {
            var torrent = (TorrentInfoCompact)((MenuItem)sender).BindingContext;

            if (torrent is not null)
            {
                if (App.Client is not null)
                {
                    int[] torrentIds = [torrent.Id];
                    // The local list is reordered only after the server confirms the queue move,
                    // and it is reordered whatever sort mode is shown.
                    var queueResult = await App.Client.TorrentQueueMoveTop(torrentIds);
                    if (queueResult is true)
                    {
                        int oldIndex = App.Client.Torrents.IndexOf(torrent);
                        App.Client.Torrents.Move(oldIndex, 0);
                    }
                }
            }
        }

        // Context Menu: Move Up
        private async void MoveUpMenu_Clicked(object sender, EventArgs e)
        {
            var torrent = (TorrentInfoCompact)((MenuItem)sender).BindingContext;

            if (torrent is not null)
            {
                if (App.Client is not null)
                {
                    int[] torrentIds = [torrent.Id];
                    var queueResult = await App.Client.TorrentQueueMoveUp(torrentIds);
                    if (queueResult is true)
                    {
                        int oldIndex = App.Client.Torrents.IndexOf(torrent);
                        // Index 0 is already the top, so there is nothing to move up.
                        if (oldIndex > 0)
                        {
                            App.Client.Torrents.Move(oldIndex, oldIndex - 1);
                        }
                    }
                }
            }
        }

        // Context Menu: Move Down
        private async void MoveDownMenu_Clicked(object sender, EventArgs e)
        {
            var torrent = (TorrentInfoCompact)((MenuItem)sender).BindingContext;

            if (torrent is not null)
            {
                if (App.Client is not null)
                {
                    int[] torrentIds = [torrent.Id];
                    var queueResult = await App.Client.TorrentQueueMoveDown(torrentIds);
                    if (queueResult is true)
                    {
                        int oldIndex = App.Client.Torrents.IndexOf(torrent);

                        // The last row cannot move down: with 5 rows and the torrent at index 4, 4
                        // + 1 < 5 is false, and the list stays as it is.
                        if (oldIndex + 1 < App.Client.Torrents.Count)
                        {
                            App.Client.Torrents.Move(oldIndex, oldIndex + 1);
                        }
                    }
                }
            }
        }

        // Context Menu: Move Bottom
        private async void MoveBottomMenu_Clicked(object sender, EventArgs e)
        {
            var torrent = (TorrentInfoCompact)((MenuItem)sender).BindingContext;

            if (torrent is not null)
            {
                if (App.Client is not null)
                {
                    int[] torrentIds = [torrent.Id];
                    var queueResult = await App.Client.TorrentQueueMoveBottom(torrentIds);
                    if (queueResult is true)
                    {
                        int oldIndex = App.Client.Torrents.IndexOf(torrent);
                        // Count - 1 is the last position, and a row already there stays in place.
                        App.Client.Torrents.Move(oldIndex, App.Client.Torrents.Count - 1);
                    }
                }
            }
        }

        // Context Menu: Remove
        private async void RemoveMenu_Clicked(object sender, EventArgs e)
        {
            var torrent = (TorrentInfoCompact)((MenuItem)sender).BindingContext;

            if (torrent is not null)
            {
                if (App.Client is not null)
                {
                    // The torrent's name goes on its own line under the question, so it is clear
                    // which torrent will be deleted.
                    bool answer = await DisplayAlert(Strings.Resources.Confirmation, Strings.Resources.WouldYouLikeToDeleteThisTorrent + "\n" + torrent.Name, Strings.Resources.Yes, Strings.Resources.No);
                    if (answer)
                    {
                        int[] torrentIds = [torrent.Id];
                        // deleteData: true removes the downloaded files on the server as well
                        // as the torrent entry.
                        var removeResult = await App.Client.TorrentRemove(torrentIds, deleteData: true);
                        if (removeResult)
                        {
                            // The row is found by Id, so it is removed even if the collection now
                            // holds a different object for that torrent.
                            var torrentToRemove = App.Client.Torrents.FirstOrDefault(t => t.Id == torrent.Id);
                            if (torrentToRemove is not null)
                            {
                                App.Client.Torrents.Remove(torrentToRemove);
                            }
                        }
                    }
                }
            }
        }

        // Context Menu: Verify
        private async void VerifyMenu_Clicked(object sender, EventArgs e)
        {
            var torrent = (TorrentInfoCompact)((MenuItem)sender).BindingContext;

            if (torrent is not null)
            {
                if (App.Client is not null)
                {
                    // The index is taken before the awaits, so UpdateTorrent targets the row where
                    // the torrent was when the menu opened.
                    int indexTorrent = App.Client.Torrents.IndexOf(torrent);
                    object[] torrentIds = [torrent.Id];
                    // The full record is fetched before verification is requested, so its status
                    // is the one from before the verify; that status is overwritten below.
                    Torrent? torrentToUpdate = await App.Client.GetTorrent(torrent.Id);
                    var verifyResult = await App.Client.TorrentVerify(torrentIds);
                    if (verifyResult && torrentToUpdate is not null)
                    {
                        // QueuedToCheckFiles is set locally so the row changes right away without waiting
                        // for the next refresh.
                        torrentToUpdate.Status = (int)TorrentStatus.QueuedToCheckFiles;
                        App.Client.UpdateTorrent(indexTorrent, torrentToUpdate);
                    }
                }
            }
        }

        // Context Menu: Set Location
        private async void SetLocationMenu_Clicked(object sender, EventArgs e)
        {
            var torrent = (TorrentInfoCompact)((MenuItem)sender).BindingContext;

            if (torrent is not null)
            {
                if (App.Client is not null)
                {
                    // As in VerifyMenu_Clicked, the row index is captured before the prompt and
                    // server calls.
                    int indexTorrent = App.Client.Torrents.IndexOf(torrent);
                    string directory = await DisplayPromptAsync(Strings.Resources.SetLocation, Strings.Resources.Location,
                        accept: Strings.Resources.OK, cancel: Strings.Resources.Cancel,
                        initialValue: torrent.DownloadDir, maxLength: 128);

                    // An empty entry or a cancelled prompt leaves the location as it was.
                    if (!string.IsNullOrEmpty(directory))
                    {
                        var locationResult = await App.Client.TorrentSetLocation(torrent.Id, directory);
                        if (locationResult is true)
                        {
                            Torrent? torrentToUpdate = await App.Client.GetTorrent(torrent.Id);
                            if (torrentToUpdate is not null)
                            {
                                // The entered directory is written into the fetched record before
                                // that record replaces the row at the saved index.
                                torrentToUpdate.DownloadDir = directory;
                                App.Client.UpdateTorrent(indexTorrent, torrentToUpdate);
                            }
                        }
                    }
                }
            }
        }

        // Context Menu: Rename
        private async void RenameMenu_Clicked(object sender, EventArgs e)
        {
            var torrent = (TorrentInfoCompact)((MenuItem)sender).BindingContext;

            // The rename runs only once MetadataPercentComplete reaches 100; while metadata is
            // still arriving, the menu item does nothing.
            if (torrent is not null && torrent.MetadataPercentComplete == 100)
            {
                if (App.Client is not null)
                {
                    int indexTorrent = App.Client.Torrents.IndexOf(torrent);
                    string newName = await DisplayPromptAsync(Strings.Resources.RenameTorrent, Strings.Resources.Name,
                        accept: Strings.Resources.OK, cancel: Strings.Resources.Cancel,
                        initialValue: torrent.Name, maxLength: 128);

                    if (!string.IsNullOrEmpty(newName))
                    {
                        // The current name is passed as the path to rename, so the top-level entry
                        // of the torrent gets the new name.
                        var renameResult = await App.Client.TorrentRenamePath(torrent.Id, torrent.Name, newName);
                        if (renameResult is true)
                        {
                            Torrent? torrentToUpdate = await App.Client.GetTorrent(torrent.Id);
                            if (torrentToUpdate is not null)
                            {
                                torrentToUpdate.Name = newName;
                                App.Client.UpdateTorrent(indexTorrent, torrentToUpdate);
                            }
                        }
                    }
                }
            }
        }

        // Context Menu: Ask Tracker
        private async void AskTrackerMenu_Clicked(object sender, EventArgs e)
        {
            var torrent = (TorrentInfoCompact)((MenuItem)sender).BindingContext;

            if (torrent is not null)
            {
                // Asks the server to announce this torrent to its trackers again.
                object[] torrentIds = [torrent.Id];
                if (App.Client is not null)
                {
                    await App.Client.ReannounceTorrents(torrentIds);
                }
            }
        }
    }
}
