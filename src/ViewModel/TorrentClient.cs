/*
 * Wraps a torrent server's RPC client and keeps a bindable list of compact torrent views in step
 * with it, plus a small session summary. SetupServer has to run first: it builds the client from
 * explicit arguments or from the saved active server, and until then each server-facing method
 * returns false, zero, null or an empty result, or does nothing. RefreshTorrents pulls a minimal
 * field set through GetTorrents, which filters by status and sorts by the mode cached in
 * UpdateSorting. It then merges that result into Torrents in place and shows a one-time
 * notification when a download finishes. Start and stop calls patch local status as soon as the
 * server accepts them.
 */
using Microsoft.Maui.Storage;
using Plugin.LocalNotification;
using System.Collections.ObjectModel;
using Transmission.API;
using Transmission.API.Models;
using Transmission.Manager.Helpers;
using Transmission.Manager.Models;
using Transmission.Manager.Resources.Strings;
using FilterMode = Transmission.Manager.Models.FilterMode;

namespace Transmission.Manager.ViewModel;

public class TorrentClient
{
    /// <summary>
    /// Stays null until SetupServer succeeds in building a connection URL; every server call checks
    /// it first.
    /// </summary>
    private Client? Client;

    /// <summary>
    /// Ids that have already had a "finished" notification. Entries are only ever added, so each
    /// torrent id is announced at most once for the life of this instance.
    /// </summary>
    private readonly List<int> NotifiedTorrentIDs = new();

    /// <summary>
    /// The status filter that RefreshTorrents passes to GetTorrents.
    /// </summary>
    public FilterMode Filter { get; set; }
    /// <summary>
    /// When true, RefreshTorrents skips its remove and add phases and only updates entries already
    /// in Torrents, so the set of items shown stays fixed.
    /// </summary>
    public bool FilterActive { get; set; }

    /// <summary>
    /// Sort settings are copied out of this object only by UpdateSorting; other settings, such as
    /// the start-paused and notification flags, are read here at each call.
    /// </summary>
    private readonly AppSettings Settings = new();

    /// <summary>
    /// The collection the UI binds to. RefreshTorrents updates its items in place rather than
    /// rebuilding it, which keeps item identity and selection intact.
    /// </summary>
    public ObservableCollection<TorrentInfoCompact> Torrents = new();

    /// <summary>
    /// Updated field by field by UpdateSessionInfo and never replaced, so bindings to this instance
    /// keep working.
    /// </summary>
    public SessionInfoCompact SessionInfoCompact = new();

    /// <summary>
    /// The sort key is the Torrent property named like the SortMode, in any case ("uploadRatio" is UploadRatio).
    /// </summary>
    private const System.Reflection.BindingFlags SortPropertyFlags =
        System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance;

    /// <summary>
    /// Set only by UpdateSorting; GetTorrents uses its name as the property to sort on.
    /// </summary>
    private SortMode SortingMode { get; set; }
    private bool SortOrderReverse { get; set; }
    public int UpdateInterval { get; set; }


    /// <summary>
    /// Starts unfiltered and takes the sort from saved settings; no client exists yet, so
    /// SetupServer must be called before any server work.
    /// </summary>
    public TorrentClient()
    {
        Filter = FilterMode.All;
        FilterActive = false;
        UpdateSorting();
    }

   

    /// <summary>
    /// Changing the sort settings has no effect until this runs, because GetTorrents reads only the
    /// cached values. A stored mode that is empty or not listed falls back to QueuePosition.
    /// </summary>
    public void UpdateSorting()
    {
        SortingMode = Settings.SortMode switch
        {
            "QueuePosition" => SortMode.QueuePosition,
            "ActivityDate" => SortMode.ActivityDate,
            "Name" => SortMode.Name,
            "PercentDone" => SortMode.PercentDone,
            "uploadRatio" => SortMode.uploadRatio,
            "TotalSize" => SortMode.TotalSize,
            "Status" => SortMode.Status,
            _ => SortMode.QueuePosition
        };
        SortOrderReverse = Settings.SortOrderReverse;
    }


    public void SetupServer(string serverProtocol = "", string serverAddress = "", string serverPort = "",
        string userName = "", string userPassword = "")
    {
        try
        {
            if (!string.IsNullOrEmpty(serverProtocol))
            {
                // Only the protocol is lowercased; the address is used exactly as given.
                var connectionURL = serverProtocol.ToLower() + "://" + serverAddress;
                if (!string.IsNullOrEmpty(serverPort))
                {
                    connectionURL = connectionURL + ":" + serverPort;
                }

                connectionURL += "/transmission/rpc";


                Client = new Client(connectionURL, userName, userPassword, Settings.BypassSSLValidation);
            }
            else
            {
                // Without an explicit protocol, the connection details come from whichever server
                // the settings mark as active.
                var serverActive = Settings.ServerActiveGet();
                if (serverActive != null)
                {
                    var connectionURL = serverActive.Protocol.ToLower() + "://" + serverActive.Address;
                    if (!string.IsNullOrEmpty(serverActive.Port.ToString()))
                    {
                        connectionURL = connectionURL + ":" + serverActive.Port;
                    }

                    connectionURL += "/transmission/rpc";


                    // The saved password is stored encrypted and is decrypted only here, when the
                    // client is built.
                    Client = new Client(connectionURL, serverActive.UserName,
                        Encryption.AESDecrypt(serverActive.Password), Settings.BypassSSLValidation);
                }
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    public bool ClientIsActive()
    {
        return Client != null;
    }

    public void ClearTorrents()
    {
        Torrents.Clear();
    }


    /// <summary>
    /// Reads the whole file into memory and sends it base64-encoded as metainfo. It is paused when
    /// StartAddedTorrents is off. Success means the server returned torrent info with a nonzero ID.
    /// The file is opened and read even when no client exists.
    /// </summary>
    public async Task<bool> AddTorrentFile(FileResult fileResult)
    {
        var startAddedTorrents = Settings.StartAddedTorrents;
        await using var fileStream = await fileResult.OpenReadAsync();
        await using MemoryStream memoryStream = new();

        // The copy is synchronous even though both streams are opened with async disposal.
        fileStream.CopyTo(memoryStream);

        // The whole buffer is encoded, so a 3-byte file becomes a 4-character base64 string.
        var metadata = Convert.ToBase64String(memoryStream.ToArray());

        var newTorrent = new NewTorrent
        {
            Metainfo = metadata, Paused = !startAddedTorrents
        };
        if (Client != null)
        {
            var newTorrentInfo = await Client.AddTorrent(newTorrent);
            if (newTorrentInfo == null || newTorrentInfo.ID == 0)
            {
                return false;
            }

            return true;
        }

        return false;
    }


    /// <summary>
    /// Same as AddTorrentFile, but the caller supplies the bytes. ToArray returns the stream's full
    /// contents whatever its current Position is.
    /// </summary>
    public async Task<bool> AddTorrentFileAndroid(MemoryStream memoryStream)
    {
        var startAddedTorrents = Settings.StartAddedTorrents;
        var metadata = Convert.ToBase64String(memoryStream.ToArray());

        var newTorrent = new NewTorrent
        {
            Metainfo = metadata, Paused = !startAddedTorrents
        };
        if (Client != null)
        {
            var newTorrentInfo = await Client.AddTorrent(newTorrent);
            if (newTorrentInfo == null || newTorrentInfo.ID == 0)
            {
                return false;
            }

            return true;
        }

        return false;
    }


    /// <summary>
    /// The link is sent as Filename rather than metainfo, so the server resolves it itself. A null
    /// uri is passed through unchanged.
    /// </summary>
    public async Task<bool> AddMagnetLink(string? absoluteUri)
    {
        var startAddedTorrents = Settings.StartAddedTorrents;
        var newTorrent = new NewTorrent
        {
            Filename = absoluteUri, Paused = !startAddedTorrents
        };
        if (Client != null)
        {
            var newTorrentInfo = await Client.AddTorrent(newTorrent);
            if (newTorrentInfo == null || newTorrentInfo.ID == 0)
            {
                return false;
            }

            return true;
        }

        return false;
    }


    /// <summary>
    /// Fetches every torrent with only the requested fields, then filters and sorts the returned
    /// set on the client side. With no client, or a null response, it returns an empty array.
    /// </summary>
    public async Task<Torrent[]> GetTorrents(string[] fields, FilterMode filter)
    {
        try
        {
            var torrents = Array.Empty<Torrent>();
            if (Client != null)
            {
                var allTorrentsObjects = await Client.GetTorrents(fields, Array.Empty<int>());

                if (allTorrentsObjects != null)
                {
                    // Every branch is the same except for the Where predicate. Stopped is treated
                    // as paused, and Active combines Downloading and Seeding.
                    // Finished uses the server's IsFinished flag, and Error takes any nonzero
                    // error code. An unlisted FilterMode falls through and returns the empty
                    // array.
                    switch (filter)
                    {
                        // OrderBy is stable, so torrents with equal sort keys keep the order the
                        // server returned them in.
                        case FilterMode.All:
                            if (!SortOrderReverse)
                            {
                                // The sort key is read by reflection, using the property whose
                                // name equals the enum value's name, in any case. A SortMode with no matching
                                // property on Torrent yields null for every item, so the order is
                                // left unchanged. Renaming either side silently breaks sorting.
                                torrents =
                                    allTorrentsObjects.Torrents.OrderBy(x =>
                                            x.GetType().GetProperty(SortingMode.ToString(), SortPropertyFlags)?.GetValue(x, null))
                                        .ToArray() ?? Array.Empty<Torrent>();
                            }
                            else
                            {
                                // SortOrderReverse swaps in OrderByDescending; the filter and the
                                // key are the same as in the ascending branch.
                                torrents =
                                    allTorrentsObjects.Torrents.OrderByDescending(x =>
                                            x.GetType().GetProperty(SortingMode.ToString(), SortPropertyFlags)?.GetValue(x, null))
                                        .ToArray() ?? Array.Empty<Torrent>();
                            }

                            break;
                        // A torrent that is queued or checking matches neither status, so it is
                        // left out of Active.
                        case FilterMode.Active:
                            if (!SortOrderReverse)
                            {
                                torrents = allTorrentsObjects.Torrents
                                        .Where(x => x.Status == (int)TorrentStatus.Downloading || x.Status == (int)TorrentStatus.Seeding).OrderBy(x =>
                                            x.GetType().GetProperty(SortingMode.ToString(), SortPropertyFlags)?.GetValue(x, null))
                                        .ToArray() ?? Array.Empty<Torrent>();
                            }
                            else
                            {
                                torrents = allTorrentsObjects.Torrents
                                        .Where(x => x.Status == (int)TorrentStatus.Downloading || x.Status == (int)TorrentStatus.Seeding).OrderByDescending(x =>
                                            x.GetType().GetProperty(SortingMode.ToString(), SortPropertyFlags)?.GetValue(x, null))
                                        .ToArray() ?? Array.Empty<Torrent>();
                            }

                            break;
                        case FilterMode.Downloading:
                            if (!SortOrderReverse)
                            {
                                torrents = allTorrentsObjects.Torrents
                                        .Where(x => x.Status == (int)TorrentStatus.Downloading).OrderBy(x =>
                                            x.GetType().GetProperty(SortingMode.ToString(), SortPropertyFlags)?.GetValue(x, null))
                                        .ToArray() ?? Array.Empty<Torrent>();
                            }
                            else
                            {
                                torrents = allTorrentsObjects.Torrents
                                        .Where(x => x.Status == (int)TorrentStatus.Downloading).OrderByDescending(x =>
                                            x.GetType().GetProperty(SortingMode.ToString(), SortPropertyFlags)?.GetValue(x, null))
                                        .ToArray() ?? Array.Empty<Torrent>();
                            }

                            break;
                        case FilterMode.Seeding:
                            if (!SortOrderReverse)
                            {
                                torrents = allTorrentsObjects.Torrents
                                        .Where(x => x.Status == (int)TorrentStatus.Seeding).OrderBy(x =>
                                            x.GetType().GetProperty(SortingMode.ToString(), SortPropertyFlags)?.GetValue(x, null))
                                        .ToArray() ?? Array.Empty<Torrent>();
                            }
                            else
                            {
                                torrents = allTorrentsObjects.Torrents
                                        .Where(x => x.Status == (int)TorrentStatus.Seeding).OrderByDescending(x =>
                                            x.GetType().GetProperty(SortingMode.ToString(), SortPropertyFlags)?.GetValue(x, null))
                                        .ToArray() ?? Array.Empty<Torrent>();
                            }

                            break;
                        case FilterMode.Paused:
                            if (!SortOrderReverse)
                            {
                                torrents = allTorrentsObjects.Torrents
                                        .Where(x => x.Status == (int)TorrentStatus.Stopped).OrderBy(x =>
                                            x.GetType().GetProperty(SortingMode.ToString(), SortPropertyFlags)?.GetValue(x, null))
                                        .ToArray() ?? Array.Empty<Torrent>();
                            }
                            else
                            {
                                torrents = allTorrentsObjects.Torrents
                                        .Where(x => x.Status == (int)TorrentStatus.Stopped).OrderByDescending(x =>
                                            x.GetType().GetProperty(SortingMode.ToString(), SortPropertyFlags)?.GetValue(x, null))
                                        .ToArray() ?? Array.Empty<Torrent>();
                            }

                            break;
                        case FilterMode.Finished:
                            if (!SortOrderReverse)
                            {
                                torrents = allTorrentsObjects.Torrents
                                        .Where(x => x.IsFinished).OrderBy(x =>
                                            x.GetType().GetProperty(SortingMode.ToString(), SortPropertyFlags)?.GetValue(x, null))
                                        .ToArray() ?? Array.Empty<Torrent>();
                            }
                            else
                            {
                                torrents = allTorrentsObjects.Torrents
                                        .Where(x => x.IsFinished).OrderByDescending(x =>
                                            x.GetType().GetProperty(SortingMode.ToString(), SortPropertyFlags)?.GetValue(x, null))
                                        .ToArray() ?? Array.Empty<Torrent>();
                            }

                            break;
                        case FilterMode.Error:
                            if (!SortOrderReverse)
                            {
                                torrents = allTorrentsObjects.Torrents
                                        .Where(x => x.Error != 0).OrderBy(x =>
                                            x.GetType().GetProperty(SortingMode.ToString(), SortPropertyFlags)?.GetValue(x, null))
                                        .ToArray() ?? Array.Empty<Torrent>();
                            }
                            else
                            {
                                torrents = allTorrentsObjects.Torrents
                                        .Where(x => x.Error != 0).OrderByDescending(x =>
                                            x.GetType().GetProperty(SortingMode.ToString(), SortPropertyFlags)?.GetValue(x, null))
                                        .ToArray() ?? Array.Empty<Torrent>();
                            }

                            break;
                    }
                }
            }

            return torrents;
        }
        catch (Exception)
        {
            throw;
        }
    }


    /// <summary>
    /// Requests all fields for a single id and takes the first match. It yields null when there is
    /// no client, no response or no matching torrent.
    /// </summary>
    public async Task<Torrent> GetTorrent(int id)
    {
        Torrent? torrent = null;
        if (Client != null)
        {
            var allTorrentsObjects = await Client.GetTorrents(TorrentFields.ALL_FIELDS, new[] { id });
            torrent = allTorrentsObjects?.Torrents?.FirstOrDefault();
        }

        return torrent;
    }

    /// <summary>
    /// Once the server accepts the request, matching local entries are marked Stopped so the list
    /// changes before the next refresh. Each id must be a boxed int, because the cast to int fails
    /// for any other type.
    /// </summary>
    public async Task<bool> StopTorrent(object[] ids)
    {
        var result = false;
        if (Client != null)
        {
            result = await Client.TorrentStop(ids);

            if (result)
            {
                foreach (var id in ids)
                    UpdateTorrentStatus((int)id, TorrentStatus.Stopped);
            }
        }

        return result;
    }


    /// <summary>
    /// Local entries are marked Downloading even if the server will go on to seed or queue them;
    /// the next refresh brings in the server's real status.
    /// </summary>
    public async Task<bool> StartTorrent(object[] ids)
    {
        var result = false;
        if (Client != null)
        {
            result = await Client.TorrentStart(ids);

            if (result)
            {
                foreach (var id in ids)
                    UpdateTorrentStatus((int)id, TorrentStatus.Downloading);
            }
        }

        return result;
    }


    /// <summary>
    /// Thin passthroughs from here on return false, or zero for numeric results, when no client
    /// exists, without contacting the server.
    /// </summary>
    public async Task<bool> TorrentStartNow(object[] ids)
    {
        return Client != null && await Client.TorrentStartNow(ids);
    }

    public async Task<bool> TorrentQueueMoveTop(int[] ids)
    {
        return Client != null && await Client.TorrentQueueMoveTop(ids);
    }

    public async Task<bool> TorrentQueueMoveUp(int[] ids)
    {
        return Client != null && await Client.TorrentQueueMoveUp(ids);
    }


    public async Task<bool> TorrentQueueMoveBottom(int[] ids)
    {
        return Client != null && await Client.TorrentQueueMoveBottom(ids);
    }

    public async Task<bool> TorrentQueueMoveDown(int[] ids)
    {
        return Client != null && await Client.TorrentQueueMoveDown(ids);
    }

    public async Task<bool> TorrentVerify(object[] ids)
    {
        return Client != null && await Client.TorrentVerify(ids);
    }

    /// <summary>
    /// Success requires the server to report back a name that is exactly equal to newName. Any
    /// other reply, or a null reply, counts as failure.
    /// </summary>
    public async Task<bool> TorrentRenamePath(int id, string? oldName, string? newName)
    {
        if (Client != null)
        {
            var rename = await Client.TorrentRenamePath(id, oldName, newName);
            if (rename != null)
            {
                if (newName == rename.Name)
                {
                    return true;
                }
            }

            return false;
        }

        return false;
    }

    public async Task<bool> TorrentSetLocation(int id, string location)
    {
        // Asks the server to move the existing data to the new location rather than only change
        // where it looks for it.
        var move = true;
        int[] ids = { id };
        return Client != null && await Client.TorrentSetLocation(ids, location, move);
    }

    public async Task<bool> TorrentRemove(int[] ids, bool deleteData)
    {
        return Client != null && await Client.TorrentRemove(ids, deleteData);
    }

    /// <summary>
    /// ConfigureAwait(true) resumes on the captured context, so a caller on the UI thread continues
    /// there.
    /// </summary>
    public async Task<SessionInfo?> GetSessionInfo()
    {
        SessionInfo? sessionInfo = null;
        if (Client != null)
        {
            sessionInfo = await Client.GetSession().ConfigureAwait(true);
        }

        return sessionInfo;
    }

    /// <summary>
    /// Makes two sequential requests. The summary changes only if both return data; otherwise the
    /// previous values stay. Each speed is formatted with HumanReadableSize and ends in a fixed
    /// character, one for download and a different one for upload.
    /// </summary>
    public async Task UpdateSessionInfo()
    {
        if (Client != null)
        {
            var sessionInfo = await Client.GetSession();
            var sessionStatistics = await Client.GetSessionStatistics();

            if (SessionInfoCompact != null && sessionInfo != null && sessionStatistics != null)
            {
                SessionInfoCompact.AlternativeSpeedEnabled = sessionInfo.AlternativeSpeedEnabled;
                SessionInfoCompact.DownloadSpeed =
                    sessionStatistics.DownloadSpeed.HumanReadableSize() + char.ConvertFromUtf32(0x25BC);
                SessionInfoCompact.UploadSpeed =
                    sessionStatistics.UploadSpeed.HumanReadableSize() + char.ConvertFromUtf32(0x25B2);
            }
        }
    }


    /// <summary>
    /// Merges the server list into Torrents in three ordered phases: remove missing items, update
    /// existing ones, append new ones. Removing first means the indexes used in the update phase
    /// refer to the collection as it is after removal.
    /// </summary>
    public async Task RefreshTorrents()
    {
        try
        {
            if (Client != null)
            {
                // The result is already filtered, so with FilterActive off, the removal phase also
                // drops items that no longer match Filter.
                var allTorrents = await GetTorrents(TorrentFields.MIN_FIELDS, Filter).ConfigureAwait(true);

                if (allTorrents != null)
                {
                    // Remove torrent in list if it's not in the update
                    // -------------------------------------------------------------------------
                    if (!FilterActive)
                    {
                        // Snapshotting with ToList is required because removing items from the
                        // collection while it is being enumerated throws.
                        foreach (var item in Torrents.Where(e => !allTorrents.Any(u => e.Id == u.Id)).ToList())
                        {
                            Torrents.Remove(item);
                        }
                    }

                    // Update all torrents in existing list
                    // -------------------------------------------------------------------------
                    foreach (var torrent in Torrents.ToList())
                    {
                        // The index is looked up after removals, so it is the item's current
                        // position; UpdateTorrent ignores -1.
                        var indexTorrent = Torrents.IndexOf(torrent);
                        var updatedTorrent = allTorrents.Where(t => t.Id == torrent.Id).FirstOrDefault();
                        if (updatedTorrent != null)
                        {
                            // Check if a torrent finalized to display a notification
                            // Don't display a notification twice
                            // --------------------------------------------------------------
                            if (torrent.Status != (int)TorrentStatus.Seeding && updatedTorrent.Status == (int)TorrentStatus.Seeding &&
                                !NotifiedTorrentIDs.Contains(torrent.Id) && Settings.NotificationsEnabled)
                            {
                                var notification = new NotificationRequest
                                {
                                     NotificationId = torrent.Id,
                                     Title = @"Transmission Manager",
                                     Subtitle = Resources.Strings.Resources.TorrentFinalized,
                                     Description = torrent.Name + " 😀",
                                     BadgeNumber = 1
                                };
                                await LocalNotificationCenter.Current.Show(notification);
                                // The id is recorded only after the notification is shown, and
                                // only when notifications are enabled. Turning notifications on
                                // later can still announce torrents that finished while they were
                                // off.
                                NotifiedTorrentIDs.Add(torrent.Id);
                            }

                            // Torrent has the status "Download Pending" if there is no free space. Display an error instead of this status
                            // ------------------------------------------------------------------------------------------------------------
                            if (Settings.DisableFreeSpaceCheck == false)
                            {
                                // Makes one free-space request per matching torrent on each
                                // refresh. Example: 2 GB free in DownloadDir against a TotalSize
                                // of 5 GB replaces the error text with the low-disk message.
                                if (await FreeSpace(updatedTorrent.DownloadDir) < updatedTorrent.TotalSize)
                                {
                                    updatedTorrent.ErrorString = Resources.Strings.Resources.NoEnoughDiskSpace;
                                }
                            }

                            UpdateTorrent(indexTorrent, updatedTorrent);
                        }
                    }

                    // Add new torrent in the collection if the filter option is not active
                    // -------------------------------------------------------------------------
                    if (FilterActive == false)
                    {
                        // New torrents are appended at the end, and existing entries are never
                        // reordered. The order from GetTorrents therefore shows fully only in a
                        // list filled from empty, for example after ClearTorrents.
                        foreach (var torrent in allTorrents.Where(u => Torrents.Any(e => e.Id == u.Id) == false)
                                     .ToList())
                        {
                            var torrentWrapped = new TorrentInfoCompact(torrent);
                            Torrents.Add(torrentWrapped);
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            throw;
        }
    }


    /// <summary>
    /// IsSelected is saved and restored around Update so that a refresh does not change the user's
    /// selection. An index outside the collection, including -1, is ignored.
    /// </summary>
    public void UpdateTorrent(int indexTorrent, Torrent updatedTorrent)
    {
        if (indexTorrent >= 0 && indexTorrent < Torrents.Count)
        {
            var isSelected = Torrents[indexTorrent].IsSelected;
            Torrents[indexTorrent].Update(updatedTorrent);
            Torrents[indexTorrent].IsSelected = isSelected;
        }
    }

    /// <summary>
    /// Sets both the numeric status and its display name; an id that is not in the list is ignored.
    /// </summary>
    private void UpdateTorrentStatus(int id, TorrentStatus status)
    {
        var t = Torrents.Where(t => t.Id == id).FirstOrDefault();
        if(t != null)
        {
            t.Status = (int)status;
            t.Information = ((int)status).TorrentStatusToName();
        }   
    }

    /// <summary>
    /// Builds a flat list of rows grouped by the literal keys "Current session" and "Cumulative".
    /// It is empty when there is no client or no statistics. "N0" adds culture group separators, so
    /// 12345 shows as "12,345" under an English culture. Seconds become a TimeSpan, so 90061 shows
    /// as "1.01:01:01".
    /// </summary>
    public async Task<List<TwoLinesGroup>> Statistics()
    {
        List<TwoLinesGroup> StatisticsChunk = new();

        if (Client != null)
        {
            var stats = await Client.GetSessionStatistics();
            if (stats != null)
            {
                StatisticsChunk.Add(new TwoLinesGroup("Current session",
                    Resources.Strings.Resources.ActiveTorrentCount, stats.ActiveTorrentCount.ToString("N0")));
                StatisticsChunk.Add(new TwoLinesGroup("Current session",
                    Resources.Strings.Resources.PausedTorrentCount, stats.PausedTorrentCount.ToString("N0")));
                StatisticsChunk.Add(new TwoLinesGroup("Current session",
                    Resources.Strings.Resources.TorrentCount, stats.TorrentCount.ToString("N0")));
                StatisticsChunk.Add(new TwoLinesGroup("Current session",
                    Resources.Strings.Resources.DownloadedBytes, stats.CurrentStats.DownloadedBytes.HumanReadableSize()));
                StatisticsChunk.Add(new TwoLinesGroup("Current session",
                    Resources.Strings.Resources.FilesAdded, stats.CurrentStats.FilesAdded.ToString()));
                StatisticsChunk.Add(new TwoLinesGroup("Current session", Resources.Strings.Resources.TimeActive,
                    new TimeSpan(0, 0, stats.CurrentStats.SecondsActive).ToString()));
                StatisticsChunk.Add(new TwoLinesGroup("Current session",
                    Resources.Strings.Resources.SessionCount, stats.CurrentStats.SessionCount.ToString("N0")));
                StatisticsChunk.Add(new TwoLinesGroup("Current session",
                    Resources.Strings.Resources.UploadedBytes, stats.CurrentStats.UploadedBytes.HumanReadableSize()));
                StatisticsChunk.Add(new TwoLinesGroup("Cumulative",
                    Resources.Strings.Resources.DownloadedBytes, stats.CumulativeStats.DownloadedBytes.HumanReadableSize()));
                StatisticsChunk.Add(new TwoLinesGroup("Cumulative",
                    Resources.Strings.Resources.FilesAdded, stats.CumulativeStats.FilesAdded.ToString("N0")));
                StatisticsChunk.Add(new TwoLinesGroup("Cumulative", Resources.Strings.Resources.TimeActive,
                    new TimeSpan(0, 0, stats.CumulativeStats.SecondsActive).ToString()));
                StatisticsChunk.Add(new TwoLinesGroup("Cumulative",
                    Resources.Strings.Resources.SessionCount, stats.CumulativeStats.SessionCount.ToString("N0")));
                StatisticsChunk.Add(new TwoLinesGroup("Cumulative",
                    Resources.Strings.Resources.UploadedBytes, stats.CumulativeStats.UploadedBytes.HumanReadableSize()));
            }
        }

        return StatisticsChunk;
    }

    public async Task<bool> SetSessionSettings(SessionSettings settings)
    {
        return Client != null && await Client.SetSessionSettings(settings);
    }

    /// <summary>
    /// Any result whose string form is non-empty counts as success.
    /// </summary>
    public async Task<bool> StartAllTorrents()
    {
        if (Client != null)
        {
            var result = await Client.StartAllTorrents();
            if (!string.IsNullOrEmpty(result.ToString()))
            {
                return true;
            }
        }

        return false;
    }


    public async Task<bool> StopAllTorrents()
    {
        if (Client != null)
        {
            var result = await Client.StopAllTorrents();
            if (!string.IsNullOrEmpty(result.ToString()))
            {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Reachability here means a session query returned a non-null result.
    /// </summary>
    public async Task<bool> GetServerConnectivity()
    {
        if (Client == null) return false;
        
        var session = await Client.GetSession();
        if (session != null)
        {
            return true;
        }

        return false;
    }


    public async Task<long> FreeSpace(string path)
    {
        return Client == null ? 0 : await Client.FreeSpace(path);
    }

    public async Task<bool> PortTest()
    {
        return Client != null && await Client.PortTest();
    }

    public async Task<int> BlocklistUpdate()
    {
        return Client == null ? 0 : await Client.BlocklistUpdate();
    }

    public async Task<bool> ReannounceTorrents(object[]? ids)
    {
        return Client != null && await Client.ReannounceTorrents(ids);
    }


    /// <summary>
    /// Normal and High map to their own lists; any other value, including Low, sets PriorityLow.
    /// Exactly one file index is changed for one torrent id.
    /// </summary>
    public async Task<bool> TorrentFilePrioritySet(int id, int fileIndex, TorrentFilePriority priority)
    {
        var torrentSettings = priority switch
        {
            TorrentFilePriority.Normal => new TorrentSettings
                { IDs = new object[] { id }, PriorityNormal = new[] { fileIndex } },
            TorrentFilePriority.High => new TorrentSettings
                { IDs = new object[] { id }, PriorityHigh = new[] { fileIndex } },
            _ => new TorrentSettings { IDs = new object[] { id }, PriorityLow = new[] { fileIndex } }
        };
        // The settings object is built even when no client exists; it is simply not sent.
        return Client != null && await Client.TorrentSet(torrentSettings);
    }
}
