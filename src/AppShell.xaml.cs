/*
 * Builds the shell and sets the app's user theme from the saved theme setting once, at
 * construction.
 */
using Microsoft.Maui.ApplicationModel;
using Transmission.Manager.Helpers;
using Transmission.Manager.Resources.Strings;

namespace Transmission.Manager;

public partial class AppShell : Shell
{
    private readonly AppSettings _settings = new();

    public AppShell()
    {
        InitializeComponent();

        if (Application.Current != null)
        {
            // Any value other than Light or Dark falls back to Unspecified, leaving the system
            // theme in effect.
            Application.Current.UserAppTheme = _settings.Theme switch
            {
                "Light" => AppTheme.Light,
                "Dark" => AppTheme.Dark,
                "Unspecified" => AppTheme.Unspecified,
                _ => AppTheme.Unspecified
            };
        }
    }
}
