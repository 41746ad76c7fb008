// Stand-in for the Transmission RPC client library the app names: only the calls the app makes, as real
// JSON-RPC over HTTP to transmission-daemon (session-id handshake, basic auth, the bypass-SSL flag).
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Transmission.API.Models;

namespace Transmission.API;

public class Client
{
    private const string SessionIdHeader = "X-Transmission-Session-Id";
    private static readonly JsonSerializerOptions JsonOptions = new() { DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };
    private readonly HttpClient _http;
    private readonly string _url;
    private string? _sessionId;

    public Client(string url, string login, string password, bool bypassSslValidation)
    {
        _url = url;
        var handler = new HttpClientHandler();
        if (bypassSslValidation)
            handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
        _http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
        if (!string.IsNullOrEmpty(login))
            _http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password)));
    }

    /// <summary>
    /// Sends one request; a 409 hands over the session id and the request is sent again. Returns the
    /// "arguments" object, or null when the daemon's result is not "success". A failed connection throws.
    /// </summary>
    private async Task<JsonNode?> Request(string method, object? arguments = null)
    {
        var body = JsonSerializer.Serialize(new { method, arguments }, JsonOptions);
        for (int attempt = 0; ; attempt++)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, _url) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            if (_sessionId != null) request.Headers.Add(SessionIdHeader, _sessionId);
            using var response = await _http.SendAsync(request);
            if (response.StatusCode == HttpStatusCode.Conflict && attempt == 0 &&
                response.Headers.TryGetValues(SessionIdHeader, out var ids))
            {
                _sessionId = ids.First();
                continue;
            }
            // A server that answers but refuses (wrong credentials, not an RPC address) gives null like a failed call.
            if (!response.IsSuccessStatusCode) return null;
            var reply = JsonNode.Parse(await response.Content.ReadAsStringAsync());
            return (string?)reply?["result"] == "success" ? reply!["arguments"] ?? new JsonObject() : null;
        }
    }

    private async Task<T?> Request<T>(string method, object? arguments = null) where T : class =>
        (await Request(method, arguments))?.Deserialize<T>();

    private async Task<bool> Action(string method, object? ids, object? more = null)
    {
        var arguments = JsonSerializer.SerializeToNode(more ?? new { }, JsonOptions)!.AsObject();
        // An empty or missing ids list means all torrents: the daemon reads "ids": [] as none.
        if (ids is Array { Length: > 0 } array) arguments["ids"] = JsonSerializer.SerializeToNode(array);
        return await Request(method, arguments) != null;
    }

    public async Task<NewTorrentInfo?> AddTorrent(NewTorrent torrent)
    {
        var reply = await Request("torrent-add", torrent);
        return (reply?["torrent-added"] ?? reply?["torrent-duplicate"])?.Deserialize<NewTorrentInfo>();
    }

    public async Task<TransmissionTorrents?> GetTorrents(string[] fields, int[] ids)
    {
        var arguments = new JsonObject { ["fields"] = JsonSerializer.SerializeToNode(fields) };
        if (ids.Length > 0) arguments["ids"] = JsonSerializer.SerializeToNode(ids);
        return await Request<TransmissionTorrents>("torrent-get", arguments);
    }

    public Task<bool> TorrentStart(object[]? ids) => Action("torrent-start", ids);
    public Task<bool> TorrentStop(object[]? ids) => Action("torrent-stop", ids);
    public Task<bool> TorrentStartNow(object[]? ids) => Action("torrent-start-now", ids);
    public Task<bool> TorrentVerify(object[]? ids) => Action("torrent-verify", ids);
    public Task<bool> ReannounceTorrents(object[]? ids) => Action("torrent-reannounce", ids);
    public Task<bool> TorrentQueueMoveTop(int[] ids) => Action("queue-move-top", ids);
    public Task<bool> TorrentQueueMoveUp(int[] ids) => Action("queue-move-up", ids);
    public Task<bool> TorrentQueueMoveDown(int[] ids) => Action("queue-move-down", ids);
    public Task<bool> TorrentQueueMoveBottom(int[] ids) => Action("queue-move-bottom", ids);

    public Task<bool> TorrentRemove(int[] ids, bool deleteData) =>
        Action("torrent-remove", ids, new Dictionary<string, object> { ["delete-local-data"] = deleteData });

    public Task<bool> TorrentSetLocation(int[] ids, string location, bool move) =>
        Action("torrent-set-location", ids, new { location, move });

    public Task<bool> TorrentSet(TorrentSettings settings) => Action("torrent-set", settings.IDs, settings with { IDs = null });

    public Task<RenamedTorrent?> TorrentRenamePath(int id, string? path, string? name) =>
        Request<RenamedTorrent>("torrent-rename-path", new { ids = new[] { id }, path, name });

    public Task<bool> StartAllTorrents() => TorrentStart(null);
    public Task<bool> StopAllTorrents() => TorrentStop(null);

    /// <summary>
    /// The session's settings; also what callers probe the connection with, so a failed connection gives null.
    /// </summary>
    public async Task<SessionInfo?> GetSession()
    {
        try
        {
            return await Request<SessionInfo>("session-get");
        }
        catch (HttpRequestException)
        {
            return null;
        }
    }

    public Task<Statistic?> GetSessionStatistics() => Request<Statistic>("session-stats");

    public async Task<bool> SetSessionSettings(SessionSettings settings) => await Request("session-set", settings) != null;

    public async Task<long> FreeSpace(string path) =>
        (long?)(await Request("free-space", new { path }))?["size-bytes"] ?? 0;

    public async Task<bool> PortTest() => (bool?)(await Request("port-test"))?["port-is-open"] ?? false;

    public async Task<int> BlocklistUpdate() => (int?)(await Request("blocklist-update"))?["blocklist-size"] ?? 0;
}
