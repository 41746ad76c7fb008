/*
 * Pairs a SortMode with its display name; both are fixed once built.
 */
namespace Transmission.Manager.Models;

public class TorrentSort(SortMode mode, string name) {
    public SortMode Mode { get; } = mode;
    public string Name { get; } = name;
}
