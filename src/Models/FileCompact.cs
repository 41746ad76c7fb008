namespace Transmission.Manager.Models;

/// <summary>
/// One file of a torrent; Id is its index in the torrent's file list, which the priority calls take.
/// </summary>
public class FileCompact(int id, string name, string size, double percentage, int priority) : BindableObject {
    private int _priority = priority;

    public int Id { get; } = id;
    public string Name { get; } = name;
    public string Size { get; } = size;
    /// <summary>0 to 1, as the progress bar takes it.</summary>
    public double PercentDone { get; } = percentage / 100;
    public int Priority { get => _priority; set { _priority = value; OnPropertyChanged(); } }
}
