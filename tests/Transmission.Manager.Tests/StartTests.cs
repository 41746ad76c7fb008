/*
 * Starts the app with no server configured and checks the shell's five flyout routes in order, the
 * no-server message on the opening torrents page, and that each other route opens its page.
 */
namespace Transmission.Manager.Tests;

public class StartTests
{
    [Fact]
    public void AppOpensTheTorrentsPageInTheShellWithItsFlyoutPages()
    {
        var host = TestApp.Start(withServer: false);

        var shell = Assert.IsType<AppShell>(host.Window.Page);
        // Each flyout item nests a section and a content item, so the route is read two levels
        // down.
        Assert.Equal(["TorrentsPage", "ServersPage", "StatisticsPage", "PreferencesPage", "SettingsPage"],
            shell.Items.Select(i => i.CurrentItem.CurrentItem.Route));
        Assert.IsType<Views.TorrentsPage>(host.CurrentPage);
        Assert.Contains("There are not configured servers", host.Screen());
        foreach (var route in new[] { "ServersPage", "StatisticsPage", "PreferencesPage", "SettingsPage" })
        {
            host.Go(route);
            Assert.Equal(route, host.CurrentPage!.GetType().Name);
        }
    }
}
