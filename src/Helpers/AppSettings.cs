/*
 * Exposes app settings as typed properties that read and write straight through the default MAUI
 * preferences store, each falling back to a fixed default when its key is absent. The server list
 * has no property of its own: it lives as one JSON string under a single key. Each server method
 * deserializes the whole list, changes it in memory and serializes it back, so no list is held
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Transmission.Manager.Models;

namespace Transmission.Manager.Helpers;

public class AppSettings {
    /// <summary>
    /// Nothing is cached in this object, so each property getter reads storage again and each
    /// setter writes immediately.
    /// </summary>
    private readonly Microsoft.Maui.Storage.IPreferences localSettings = Microsoft.Maui.Storage.Preferences.Default;

    #region Keys
    /// <summary>
    /// Most keys reuse the property names, so renaming a property changes its storage key and
    /// leaves values saved under the old name unread.
    /// </summary>
    private const string UpdateIntervalKeyName = nameof(UpdateInterval);
    private const string NotificationsEnabledKeyName = nameof(NotificationsEnabled);
    private const string BypassSSLValidationKeyName = nameof(BypassSSLValidation);
    private const string DisableFreeSpaceCheckKeyName = nameof(DisableFreeSpaceCheck);

    private const string ServersKeyName = "Servers";
    private const string ThemeKeyName = nameof(Theme);
    private const string LanguageKeyName = nameof(Language);
    private const string StartAddedTorrentsKeyName = nameof(StartAddedTorrents);
    private const string SortModeKeyName = nameof(SortMode);
    private const string SortOrderReverseKeyName = nameof(SortOrderReverse);
    #endregion Keys

    #region Defaults
    private const int   UpdateIntervalDefault        = 5;
    private const bool  NotificationsEnableDefault   = true;
    private const bool  BypassSSLValidationDefault   = false;
    private const bool  DisableFreeSpaceCheckDefault = false;

    /// <summary>
    /// An empty string is not valid JSON, so on first run ServersGet's deserialization throws and
    /// its catch returns an empty list.
    /// </summary>
    private const string ServersDefault              = "";
    private const string ThemeDefault                = "Unspecified";
    private const string LanguageDefault              = "";
    private const bool  StartAddedTorrentsDefault  = false;
    private const string SortModeDefault             = "QueuePosition";
    private const bool  SortOrderReverseDefault      = false;
    #endregion Defaults

    public AppSettings() {
    }

    #region Helpers

    private void AddOrUpdateValueBool(string Key, bool value) {
        localSettings.Set(Key, value);
    }

    private void AddOrUpdateValueInt(string Key, int value) {
        localSettings.Set(Key, value);
    }

    private void AddOrUpdateValueString(string Key, string value) {
        localSettings.Set(Key, value);
    }

    /// <summary>
    /// An absent key returns the supplied default without a typed read from the store; for a
    /// present key, T must be a type the preferences store supports.
    /// </summary>
    private T GetValueOrDefault<T>(string Key, T defaultValue) {
        return localSettings.ContainsKey(Key) ? localSettings.Get(Key, defaultValue) : defaultValue;
    }

    #endregion Helpers

    #region Properties

    #region Public setting

    public int UpdateInterval {
        get => GetValueOrDefault(UpdateIntervalKeyName, UpdateIntervalDefault);
        set => AddOrUpdateValueInt(UpdateIntervalKeyName, value);
    }

    public bool NotificationsEnabled {
        get => GetValueOrDefault(NotificationsEnabledKeyName, NotificationsEnableDefault);
        set => AddOrUpdateValueBool(NotificationsEnabledKeyName, value);
    }

    public bool BypassSSLValidation {
        get => GetValueOrDefault(BypassSSLValidationKeyName, BypassSSLValidationDefault);
        set => AddOrUpdateValueBool(BypassSSLValidationKeyName, value);
    }

    public bool DisableFreeSpaceCheck {
        get => GetValueOrDefault(DisableFreeSpaceCheckKeyName, DisableFreeSpaceCheckDefault);
        set => AddOrUpdateValueBool(DisableFreeSpaceCheckKeyName, value);
    }
    #endregion Public setting


    #region Servers

    /// <summary>
    /// Upserts by Name: reads the stored list, replaces the first entry with the same Name or
    /// appends, then rewrites the whole JSON string. A null server is ignored. The Password of the
    /// passed object itself is replaced by Encryption.AESEncrypt's result, so the caller's instance
    /// is changed, and an empty or null password is stored as is.
    /// </summary>
    public void ServerSet(Server server) {
        if (server is not null) {
            List<Server> servers = ServersGet();

            // Encrypt
            if (!string.IsNullOrEmpty(server.Password)) {
                server.Password = Encryption.AESEncrypt(server.Password);
            }

            // Names compare case-sensitively with ==, so "Home" and "home" are kept as two
            // servers.
            var index = servers.FindIndex(s => s.Name == server.Name);
            if (index >= 0) {
                servers[index] = server;
            }
            else {
                servers.Add(server);
            }

            string jsonString = JsonSerializer.Serialize(servers);
            AddOrUpdateValueString(ServersKeyName, jsonString);
        }
    }

    /// <summary>
    /// Never returns null: empty or malformed stored JSON, or a JSON null, gives an empty list.
    /// Each call builds a fresh list, so edits to it are lost unless serialized back.
    /// </summary>
    public List<Server> ServersGet() {
        List<Server> servers = new();
        try {
            servers = JsonSerializer.Deserialize<List<Server>>(GetValueOrDefault(ServersKeyName, ServersDefault)) ?? [];
            return servers;
        }
        catch (Exception) {
            return servers;
        }
    }

    /// <summary>
    /// Returns the first server flagged Active, or null when none is flagged or nothing is stored.
    /// </summary>
    public Server? ServerActiveGet() {
        Server? activeServer = null;
        try {
            activeServer = ServersGet().FirstOrDefault(server => server.Active);
            return activeServer;
        }
        catch (Exception) {
            return activeServer;
        }
    }

    /// <summary>
    /// Removes only the first entry with a matching Name and then rewrites the list; an unknown
    /// name leaves storage untouched.
    /// </summary>
    public void ServerDelete(string serverName) {
        try {
            List<Server> servers = ServersGet();
            Server? server = servers.FirstOrDefault(s => s.Name == serverName);
            if (server != null) {
                servers.Remove(server);

                string jsonString = JsonSerializer.Serialize(servers);
                AddOrUpdateValueString(ServersKeyName, jsonString);
            }
        }
        catch (Exception) {
            throw;
        }
    }

    /// <summary>
    /// Counts over a fresh read, so an empty or unreadable store gives 0 for both modes.
    /// </summary>
    public int ServersCount(bool onlyActive = false) {
        int count = 0;
        try {
            List<Server> servers = ServersGet();
            if(onlyActive) {
               count = servers.Count(server => server.Active);
            }
            else {
                count = servers.Count;
            }
            return count;
        }
        catch (Exception) {
            return count;
        }
    }

    /// <summary>
    /// Sets Active on the server named serverName and clears it on every other entry, then writes
    /// the list back; an unknown name leaves all servers inactive.
    /// </summary>
    public void ServerActiveSet(string serverName) {
        try {
            List<Server> servers = ServersGet();
            foreach (Server server in servers) {
                // Locates the current entry's position by name; with unique names this is the
                // loop's own entry.
                var index = servers.FindIndex(s => s.Name == server.Name);
                if (server.Name == serverName) {
                    servers[index].Active = true;
                }
                else {
                    servers[index].Active = false;
                }
            }

            string jsonString = JsonSerializer.Serialize(servers);
            AddOrUpdateValueString(ServersKeyName, jsonString);
        }
        catch (Exception) {
            throw;
        }
    }

    /// <summary>
    /// Flags the first stored server active without clearing the flag on the others, writing back
    /// only when the list is non-empty; false is returned on every path.
    /// </summary>
    public bool ServerActivateFirst() {
        try {
            List<Server> servers = ServersGet();
            if(servers.Count > 0) {
                servers[0].Active = true;

                string jsonString = JsonSerializer.Serialize(servers);
                AddOrUpdateValueString(ServersKeyName, jsonString);
            }
            return false;
        }
        catch (Exception) {
            return false;
        }
    }

    #endregion Servers

    #region Private setting

    // Theme
    public string? Theme {
        // Defaults to the text "Unspecified" when no theme has been saved.
        get => GetValueOrDefault(ThemeKeyName, ThemeDefault);
        set => AddOrUpdateValueString(ThemeKeyName, value);
    }

    public string Language {
        // An empty string is returned when no language has been saved.
        get => GetValueOrDefault(LanguageKeyName, LanguageDefault);
        set => AddOrUpdateValueString(LanguageKeyName, value);
    }

    // Side panel
    public bool StartAddedTorrents {
        get => GetValueOrDefault(StartAddedTorrentsKeyName, StartAddedTorrentsDefault);
        set => AddOrUpdateValueBool(StartAddedTorrentsKeyName, value);
    }

    public string SortMode {
        // Stored as text; the default is the member name of SortMode.QueuePosition.
        get => GetValueOrDefault(SortModeKeyName, SortModeDefault);
        set => AddOrUpdateValueString(SortModeKeyName, value);
    }

    public bool SortOrderReverse {
        get => GetValueOrDefault(SortOrderReverseKeyName, SortOrderReverseDefault);
        set => AddOrUpdateValueBool(SortOrderReverseKeyName, value);
    }
    #endregion Private setting


    #endregion Properties
}
