/*
 * Turns one Transmission Torrent snapshot into the shapes a details view binds to: labelled rows
 * grouped under Activity and Details, plus compact peer, tracker and file items. Every method
 * reads only the Torrent property, so it must be set before any call, and each call rebuilds its
 * output from the current snapshot. Peers and Files refill a collection the caller passes in and
 * return that same instance. UpdateFlags turns an address into a country name, checking GeoCache
 * before calling the lookup helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Threading.Tasks;
using Transmission.API.Models;
using Transmission.Manager.Helpers;
using Transmission.Manager.Models;
using Transmission.Manager.Resources.Strings;

namespace Transmission.Manager.ViewModel
{
    public class TorrentDetails
    {
        /// <summary>
        /// Single source for every builder below; assign a newer Torrent and call the builders
        /// again to refresh the view.
        /// </summary>
        public required Torrent Torrent { get; set; }

        /// <summary>
        /// Returns fifteen rows, each holding a group heading, a label and a formatted value: nine
        /// Activity rows, then six Details rows. Fractions are multiplied by 100 and formatted with
        /// "N". Availability shows PercentDone when DesiredAvailable is 0, otherwise
        /// DesiredAvailable divided by LeftUntilDone, cast to double so integers are not truncated:
        /// 300 over 400 gives 75. Running time counts from StartDate unless the torrent is Stopped.
        /// A negative ETA shows Unknown, otherwise seconds become a TimeSpan: 3725 prints 01:02:05.
        /// </summary>
        public List<TwoLinesGroup> Information()
        {
            // Activity Information & Torrent Details
            return
            [
                new TwoLinesGroup(Resources.Strings.Resources.Activity, Resources.Strings.Resources.Have, Functions.HumanReadableSize(Torrent.HaveValid) + " " + Resources.Strings.Resources.Of.ToLower() + " " + Functions.HumanReadableSize(Torrent.TotalSize) + " (" + (Torrent.PercentDone * 100).ToString("N") + "%)" + (Torrent.HaveUnchecked != 0 ? ", " + Functions.HumanReadableSize(Torrent.HaveUnchecked) + " " + Resources.Strings.Resources.Unverified : "")),
                new TwoLinesGroup(Resources.Strings.Resources.Activity, Resources.Strings.Resources.Availability, (Torrent.DesiredAvailable == 0 ? (Torrent.PercentDone * 100).ToString("N") : ((double)Torrent.DesiredAvailable / Torrent.LeftUntilDone * 100).ToString("N")) + "%"),
                new TwoLinesGroup(Resources.Strings.Resources.Activity, Resources.Strings.Resources.Uploaded, Functions.HumanReadableSize(Torrent.UploadedEver) + " (" + Resources.Strings.Resources.Ratio.ToLower() + ": " + Torrent.UploadRatio.ToString("N") + ")"),
                new TwoLinesGroup(Resources.Strings.Resources.Activity, Resources.Strings.Resources.Downloaded, Functions.HumanReadableSize(Torrent.DownloadedEver)),
                new TwoLinesGroup(Resources.Strings.Resources.Activity, Resources.Strings.Resources.State, Functions.TorrentStatusToName(Torrent.Status)),
                new TwoLinesGroup(Resources.Strings.Resources.Activity, Resources.Strings.Resources.RunningTime, Torrent.Status != (int)TorrentStatus.Stopped ? Functions.ConvertTimeSpanToRemaining(DateTime.Now.Subtract(Functions.ConvertFromUnixTimestamp(Torrent.StartDate))) : "Paused"),
                new TwoLinesGroup(Resources.Strings.Resources.Activity, Resources.Strings.Resources.RemainingTime, Torrent.ETA >= 0 ? new TimeSpan(0, 0, (int)Torrent.ETA).ToString() : Resources.Strings.Resources.Unknown),
                new TwoLinesGroup(Resources.Strings.Resources.Activity, Resources.Strings.Resources.LastActivity, Functions.ConvertFromUnixTimestamp(Torrent.ActivityDate).ToString("G")),
                new TwoLinesGroup(Resources.Strings.Resources.Activity, Resources.Strings.Resources.Error, string.IsNullOrEmpty(Torrent.ErrorString) ? Resources.Strings.Resources.None : Torrent.ErrorString),
                new TwoLinesGroup(Resources.Strings.Resources.Details, Resources.Strings.Resources.Size, Functions.HumanReadableSize(Torrent.TotalSize) + " (" + Torrent.PieceCount.ToString("N0") + " " + Resources.Strings.Resources.Pieces.ToLower() + " @ " + Functions.HumanReadableSize(Torrent.PieceSize) + ")"),
                new TwoLinesGroup(Resources.Strings.Resources.Details, Resources.Strings.Resources.Location, Torrent.DownloadDir),
                new TwoLinesGroup(Resources.Strings.Resources.Details, Resources.Strings.Resources.Hash, Torrent.HashString),
                new TwoLinesGroup(Resources.Strings.Resources.Details, Resources.Strings.Resources.Privacy, Torrent.IsPrivate ? Resources.Strings.Resources.Private : Resources.Strings.Resources.Public),
                new TwoLinesGroup(Resources.Strings.Resources.Details, Resources.Strings.Resources.Origin, string.IsNullOrEmpty(Torrent.Creator) ? Resources.Strings.Resources.Unknown : Torrent.Creator),
                new TwoLinesGroup(Resources.Strings.Resources.Details, Resources.Strings.Resources.Comment, string.IsNullOrEmpty(Torrent.Comment) ? Resources.Strings.Resources.None : Torrent.Comment)
            ];
        }

        public ObservableCollection<PeerCompact> Peers(ObservableCollection<PeerCompact> peers)
        {
            // Clearing first makes repeated calls replace the peer list rather than append to it.
            peers.Clear();
            // When the torrent carries no peer list, the collection is returned empty.
            if (Torrent.Peers != null)
            {
                foreach (TorrentPeers peer in Torrent.Peers)
                {
                    // The final argument is always an empty string; this method does not resolve
                    // it.
                    PeerCompact newPeer = new(peer.IsEncrypted, peer.Address, peer.ClientName, peer.Progress, peer.FlagStr, peer.RateToClient, peer.RateToPeer, "");
                    peers.Add(newPeer);
                }
            }
            return peers;
        }

        public List<TrackerCompact> Trackers()
        {
            // Unlike Peers and Files, a new list is built on every call.
            var trackers = new List<TrackerCompact>();

            foreach (TorrentTrackerStats t in Torrent.TrackerStats)
            {
                // Copies one tracker's tier, host, announce, scrape and swarm counts field by
                // field.
                TrackerCompact tracker = new(t.Tier, t.Host, t.LastAnnounceTime, t.LastAnnounceResult, t.LastAnnouncePeerCount, t.NextAnnounceTime, t.LastScrapeTime, t.LastScrapeResult, t.SeederCount, t.LeecherCount, t.DownloadCount);
                trackers.Add(tracker);
            }
            return trackers;
        }

        public ObservableCollection<FileCompact> Files(ObservableCollection<FileCompact> files)
        {
            // id is the file's position in Torrent.Files; it becomes the item's id and indexes
            // Torrent.Priorities, so both arrays must line up by position.
            int id = 0;
            // Cleared up front so a refresh replaces the rows in the same bound collection.
            files.Clear();
            if (Torrent.Files != null)
            {
                foreach (TorrentFiles t in Torrent.Files)
                {
                    string progress = Functions.HumanReadableSize((long)t.BytesCompleted) + " " + Resources.Strings.Resources.Of.ToLower() + " " + Functions.HumanReadableSize((long)t.Length);
                    double percentage = 0;
                    // A zero-length file keeps 0 instead of dividing by zero.
                    if (t.Length > 0)
                    {
                        percentage = (t.BytesCompleted / t.Length) * 100;
                    }
                    FileCompact file = new(id, t.Name, progress, percentage, Torrent.Priorities[id]);
                    // Incremented after use so the first file gets id 0 and priority index 0.
                    id++;
                    files.Add(file);
                }
            }
            return files;
        }

        /// <summary>
        /// A null or empty address returns an empty string without touching the cache.
        /// </summary>
        public async Task<string> UpdateFlags(string address)
        {
            string country = "";
            if (!string.IsNullOrEmpty(address))
            {
                var cache = GeoCache.Get<string>(address);
                // A missing cache entry is treated as an empty country.
                country = cache ?? "";
                // An empty cached value counts as a miss, so the lookup runs again, and whatever
                // it returns, even empty, is cached under the address.
                if (string.IsNullOrEmpty(country))
                {
                    // Get the country name from the IP address
                    country = await Functions.GetCountryFromIP(address);
                    // Cache the country for future use
                    GeoCache.Add(address, country);
                }
            }
            // The caller receives the cached or freshly looked-up name, or an empty string.
            return country;
        }
    }
}
