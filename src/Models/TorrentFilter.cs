/*
 * Pairs a FilterMode with its display name; both are fixed once built.
 */
namespace Transmission.Manager.Models;

public class TorrentFilter(FilterMode filter, string name) {
    public FilterMode Filter { get; } = filter;
    public string Name { get; } = name;
}
