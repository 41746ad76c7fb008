using Transmission.Manager.Helpers;

namespace Transmission.Manager.Models;

/// <summary>
/// One peer of a torrent as the details page shows it; CountryCode is filled in after the geo-IP lookup.
/// </summary>
public class PeerCompact(bool isEncrypted, string address, string clientName, double progress, string flagStr, long rateToClient, long rateToPeer, string countryCode) : BindableObject {
    private string _countryCode = countryCode;

    public string IsEncrypted { get; } = isEncrypted ? "\U0001F512" : "";
    public string Address { get; } = address;
    public string ClientName { get; } = clientName;
    public string Progress { get; } = (progress * 100).ToString("N0") + "%";
    public string FlagStr { get; } = flagStr;
    public string RateToClient { get; } = rateToClient.HumanReadableSize() + "/s";
    public string RateToPeer { get; } = rateToPeer.HumanReadableSize() + "/s";
    public string CountryCode { get => _countryCode; set { _countryCode = value; OnPropertyChanged(); } }
}
