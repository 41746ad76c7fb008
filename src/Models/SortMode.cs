/*
 * Torrent sort keys, numbered 0 to 6 in declared order.
 */
namespace Transmission.Manager.Models;

public enum SortMode {
    QueuePosition,
    ActivityDate,
    Name,
    PercentDone,
    uploadRatio,
    TotalSize,
    Status
}
