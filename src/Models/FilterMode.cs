/*
 * Torrent filter choices, numbered 0 (All) to 6 (Error) in declared order.
 */
namespace Transmission.Manager.Models;

public enum FilterMode {
    All,
    Active,
    Downloading,
    Seeding,
    Paused,
    Finished,
    Error
}
