/*
 * Torrent states with explicit codes -1 to 6; the converters compare against these integer values.
 */
namespace Transmission.Manager.Models;

public enum TorrentStatus {
    Error = -1,
    Stopped = 0,
    QueuedToCheckFiles = 1,
    CheckingFiles = 2,
    QueuedToDownload = 3,
    Downloading = 4,
    QueuedToSeed = 5,
    Seeding = 6
}
