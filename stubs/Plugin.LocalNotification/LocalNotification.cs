// Stand-in for the local-notification plug-in (no package of it is served): the calls the app makes. It keeps
// each notification it is shown and prints it, as the phone's notification shade would show it.
using Microsoft.Maui.Hosting;

namespace Plugin.LocalNotification;

public class NotificationRequest
{
    public int NotificationId { get; set; }
    public string Title { get; set; } = "";
    public string Subtitle { get; set; } = "";
    public string Description { get; set; } = "";
    public int BadgeNumber { get; set; }
}

public class LocalNotificationCenter
{
    public static LocalNotificationCenter Current { get; } = new();

    /// <summary>What the user has allowed; the permission request allows it.</summary>
    public bool Enabled { get; set; }
    public List<NotificationRequest> Shown { get; } = [];

    public Task<bool> Show(NotificationRequest request)
    {
        Shown.Add(request);
        Console.WriteLine($"[notification] {request.Title}: {request.Subtitle} - {request.Description}");
        return Task.FromResult(true);
    }

    public Task<bool> AreNotificationsEnabled() => Task.FromResult(Enabled);

    public Task<bool> RequestNotificationPermission()
    {
        Enabled = true;
        return Task.FromResult(true);
    }
}

public static class LocalNotificationExtensions
{
    public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder) => builder;
}
