/*
 * Fetches transfer statistics from the active server each time the page appears and splits them
 * into two bound collections, one for the current session and one for cumulative totals. The page
 * is its own binding context, so the XAML reads CurrentSession and CumulativeSession directly.
 * With no configured servers, or when any step fails, the message panel replaces both frames.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Transmission.Manager.Helpers;
using Transmission.Manager.Models;
using Strings = Transmission.Manager.Resources.Strings.Resources;

namespace Transmission.Manager.Views;

public partial class StatisticsPage
{
    /// <summary>
    /// Holds only entries whose Category is exactly "Current session"; entries of any other
    /// category appear in neither collection.
    /// </summary>
    public ObservableCollection<TwoLinesGroup> CurrentSession { get; set; } = [];
    public ObservableCollection<TwoLinesGroup> CumulativeSession { get; set; } = [];

    private readonly AppSettings _settings = new();

    public StatisticsPage()
    {
        InitializeComponent();

        BindingContext = this;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        try
        {
            if (_settings.ServersGet().Count == 0)
            {
                LabelMessage.Text = Strings.ThereAreNotConfiguredServers;
                
                StackLayoutNoTorrents.IsVisible = true;
                CurrentSessionFrame.IsVisible = false;
                CumulativeFrame.IsVisible = false;

                return;
            }

            // Connects as TorrentsPage does; that page clears ServerChanged when it reconnects.
            if (App.Client.ClientIsActive() == false || App.ServerChanged)
                App.Client.SetupServer();

            StackLayoutNoTorrents.IsVisible = false;
            LoadingIndicator.IsVisible = true;

            // Entries are fetched afresh on every appearance.
            var statistics = await App.Client.Statistics();

            var newCurrent = statistics.Where(s => s.Category is "Current session");

            // The collection is cleared and refilled rather than reassigned, so the bound views
            // keep observing the same instance.
            CurrentSession.Clear();

            foreach (var stat in newCurrent)
            {
                CurrentSession.Add(stat);
            }
            
            var newCumulative = statistics.Where(s => s.Category is "Cumulative");

            CumulativeSession.Clear();

            foreach (var cumulativeStatistics in newCumulative)
            {
                CumulativeSession.Add(cumulativeStatistics);
            }

            CurrentSessionFrame.IsVisible = true;
            CumulativeFrame.IsVisible = true;
        }
        catch (Exception ex)
        {
            // The exception's own message is shown to the user as is.
            LabelMessage.Text = ex.Message;

            StackLayoutNoTorrents.IsVisible = true;
            CurrentSessionFrame.IsVisible = false;
            CumulativeFrame.IsVisible = false;
        }
        finally
        {
            // Runs on every path, including the early return for no servers.
            LoadingIndicator.IsVisible = false;
        }
    }
}
