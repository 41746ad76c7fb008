/*
 * Holds the page-wide values that the torrents page binds to by these property names:
 * alternative-speed mode, total speeds as display text, sort direction, and whether rows are being
 * selected. Each setter raises PropertyChanged even when the new value equals the old one.
 */
namespace Transmission.Manager.Models;

/// <summary>
/// The session values the torrents page binds to; every change is raised.
/// </summary>
public class SessionInfoCompact : BindableObject {
    private bool _alternativeSpeedEnabled;
    private string _downloadSpeed = "";
    private string _uploadSpeed = "";
    private bool _sortOrderReverse;
    private bool _selectionModeEnabled;

    public bool AlternativeSpeedEnabled { get => _alternativeSpeedEnabled; set { _alternativeSpeedEnabled = value; OnPropertyChanged(); } }
    public string DownloadSpeed { get => _downloadSpeed; set { _downloadSpeed = value; OnPropertyChanged(); } }
    public string UploadSpeed { get => _uploadSpeed; set { _uploadSpeed = value; OnPropertyChanged(); } }
    public bool SortOrderReverse { get => _sortOrderReverse; set { _sortOrderReverse = value; OnPropertyChanged(); } }
    public bool SelectionModeEnabled { get => _selectionModeEnabled; set { _selectionModeEnabled = value; OnPropertyChanged(); } }
}
