/*
 * Turns a daemon Torrent into display-ready row values: percentages scaled to 0 to 100, byte
 * counts and rates as readable text with arrow marks, a remaining-time text, and one information
 * line. The constructor fixes Id and then runs Update. Later refreshes call Update on the same
 * object, so bindings see each field change in place rather than getting a new row. Inside Update,
 * later steps read properties that earlier steps set, so the order of its lines matters.
 */
using Transmission.API.Models;
using Transmission.Manager.Helpers;

namespace Transmission.Manager.Models;

/// <summary>
/// One row of the torrents list, built from a Torrent and refreshed by Update; every change is raised so the
/// row follows.
/// </summary>
public class TorrentInfoCompact : BindableObject {
    private string _name = "";
    private int _status;
    private string _information = "";
    private bool _isSelected;
    private string _downloadDir = "";
    private double _metadataPercentComplete;
    private double _percentDone;
    private string _rateDownload = "";
    private string _rateUpload = "";
    private string _remaining = "";
    private string _downloaded = "";
    private string _uploaded = "";

    /// <summary>
    /// Id is taken only here. Update never touches it, so a row stays tied to the torrent it was
    /// built from.
    /// </summary>
    public TorrentInfoCompact(Torrent torrent) {
        Id = torrent.Id;
        Update(torrent);
    }

    public int Id { get; }
    public string Name { get => _name; set { _name = value; OnPropertyChanged(); } }
    /// <summary>The daemon's status code (TorrentStatus), which the converters switch on.</summary>
    public int Status { get => _status; set { _status = value; OnPropertyChanged(); } }
    /// <summary>The state, or the error when there is one.</summary>
    public string Information { get => _information; set { _information = value; OnPropertyChanged(); } }
    public bool IsSelected { get => _isSelected; set { _isSelected = value; OnPropertyChanged(); } }
    public string DownloadDir { get => _downloadDir; set { _downloadDir = value; OnPropertyChanged(); } }
    /// <summary>0 to 100.</summary>
    public double MetadataPercentComplete { get => _metadataPercentComplete; set { _metadataPercentComplete = value; OnPropertyChanged(); } }
    /// <summary>0 to 100.</summary>
    public double PercentDone { get => _percentDone; set { _percentDone = value; OnPropertyChanged(); } }
    public string RateDownload { get => _rateDownload; set { _rateDownload = value; OnPropertyChanged(); } }
    public string RateUpload { get => _rateUpload; set { _rateUpload = value; OnPropertyChanged(); } }
    public string Remaining { get => _remaining; set { _remaining = value; OnPropertyChanged(); } }
    public string Downloaded { get => _downloaded; set { _downloaded = value; OnPropertyChanged(); } }
    public string Uploaded { get => _uploaded; set { _uploaded = value; OnPropertyChanged(); } }

    public void Update(Torrent torrent) {
        Name = torrent.Name;
        Status = torrent.Status;
        DownloadDir = torrent.DownloadDir;
        // Multiplied by 100 to reach the 0-to-100 range, so 0.425 becomes 42.5. Information below
        // compares this scaled value with 100.
        MetadataPercentComplete = torrent.MetadataPercentComplete * 100;
        PercentDone = torrent.PercentDone * 100;
        // U+25BC is a down-pointing triangle that marks download. The upload line uses U+25B2, an
        // up-pointing one.
        RateDownload = torrent.RateDownload.HumanReadableSize() + "/s " + char.ConvertFromUtf32(0x25BC);
        RateUpload = torrent.RateUpload.HumanReadableSize() + "/s " + char.ConvertFromUtf32(0x25B2);
        // A negative ETA gives an empty text instead of a time.
        Remaining = torrent.ETA >= 0 ? Functions.ConvertTimeSpanToRemaining(TimeSpan.FromSeconds(torrent.ETA)) : "";
        // Reads the already scaled PercentDone, so it must stay after the line that sets it. "N"
        // formats with two decimals in the current culture, so 42.5 shows as 42.50.
        Downloaded = Resources.Strings.Resources.Downloaded + ": " + torrent.DownloadedEver.HumanReadableSize() + " (" + PercentDone.ToString("N") + "%)";
        Uploaded = Resources.Strings.Resources.Uploaded + ": " + torrent.UploadedEver.HumanReadableSize() + " (" + Resources.Strings.Resources.Ratio + ": " + torrent.UploadRatio.ToString("N") + ")";
        // An error string wins. Without one, metadata below 100 shows the retrieving text whatever
        // the status is: a fraction of 0.5, scaled to 50, shows that text. Only complete metadata
        // shows the status name.
        Information = !string.IsNullOrEmpty(torrent.ErrorString) ? torrent.ErrorString
            : MetadataPercentComplete < 100 ? Resources.Strings.Resources.RetrievingMetadata
            : torrent.Status.TorrentStatusToName();
    }
}
