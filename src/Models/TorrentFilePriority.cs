/*
 * File priorities with Low at -1, so Normal is 0 and High is 1.
 */
namespace Transmission.Manager.Models;

public enum TorrentFilePriority {
    Low = -1,
    Normal,
    High
}
