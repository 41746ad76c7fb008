/*
 * Shows one torrent's details: the constructor puts grouped information, peer and tracker lists
 * above the page's file list and binds the page to itself. Each time the page appears it reloads
 * the torrent from the client, refills the four collections, then looks up peer country codes one
 * at a time. The priority buttons send a file's new priority to the client and change the row only
 * after the client reports success.
 */
using System.Collections.ObjectModel;
using Transmission.API.Models;
using Transmission.Manager.Helpers;
using Transmission.Manager.Models;
using Transmission.Manager.ViewModel;

namespace Transmission.Manager.Views;
public partial class DetailsPage : ContentPage
{
    private readonly int _id;
    /// <summary>
    /// Setting ShowPriorities raises a change notification so bound views update;
    /// TogglePriorityFilterCommand flips it.
    /// </summary>
    private bool _showPriorities = true;

    public ObservableCollection<IGrouping<string, TwoLinesGroup>> Information { get; } = [];
    public ObservableCollection<PeerCompact> Peers { get; } = [];
    public ObservableCollection<TrackerCompact> Trackers { get; } = [];
    public ObservableCollection<FileCompact> Files { get; } = [];
    public bool ShowPriorities { get => _showPriorities; set { _showPriorities = value; OnPropertyChanged(); } }
    public Command TogglePriorityFilterCommand { get; }

	public DetailsPage(int id, string name) : this()
    {
        _id = id;
        Title = name;
        TogglePriorityFilterCommand = new Command(() => ShowPriorities = !ShowPriorities);

        // The information, peers and trackers lists stand above the XAML's files list.
        var content = (Layout)Content;
        // Insert positions 0, 1 and 2 keep information, peers and trackers in that order, ahead of
        // everything the layout already holds.
        content.Insert(0, new CollectionView { ItemsSource = Information, IsGrouped = true, GroupHeaderTemplate = CreateKeyLabelTemplate(), ItemTemplate = CreateFieldValueTemplate() });
        // Passing this page as parentValues lets the peer template's StaticResource lookups search
        // the page's resources.
        content.Insert(1, new CollectionView { ItemsSource = Peers, ItemTemplate = new DataTemplate(new PeerItemTemplate { parentValues = [this] }.LoadDataTemplate) });
        content.Insert(2, new CollectionView { ItemsSource = Trackers, ItemTemplate = new DataTemplate(new TrackerItemTemplate().LoadDataTemplate) });

        BindingContext = this;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            // Exceptions here are caught below and shown in an alert; a null torrent leaves all
            // lists as they were.
            Torrent? torrent = await App.Client.GetTorrent(_id);
            if (torrent is null)
                return;

            var details = new TorrentDetails { Torrent = torrent };
            Information.Clear();
            // Rows are grouped by Category in first-seen order, and each group's Key becomes the
            // underlined header.
            foreach (var group in details.Information().GroupBy(row => row.Category))
                Information.Add(group);
            details.Peers(Peers);
            Trackers.Clear();
            foreach (var tracker in details.Trackers())
                Trackers.Add(tracker);
            details.Files(Files);

            // ToList takes a snapshot so the loop does not read Peers directly while awaiting, and
            // each lookup finishes before the next starts.
            foreach (var peer in Peers.ToList())
                peer.CountryCode = await details.UpdateFlags(peer.Address);
        }
        catch (Exception ex)
        {
            await DisplayAlert(Transmission.Manager.Resources.Strings.Resources.Error, ex.Message, Transmission.Manager.Resources.Strings.Resources.OK);
        }
    }

    private void PriorityLowButton_Clicked(object sender, EventArgs e) => SetPriority(sender, TorrentFilePriority.Low);
    private void PriorityNormalButton_Clicked(object sender, EventArgs e) => SetPriority(sender, TorrentFilePriority.Normal);
    private void PriorityHighButton_Clicked(object sender, EventArgs e) => SetPriority(sender, TorrentFilePriority.High);

    private async void SetPriority(object sender, TorrentFilePriority priority)
    {
        // The clicked button's BindingContext is the file row; if it is not a FileCompact or the
        // client returns false, the row keeps its old priority.
        if (((BindableObject)sender).BindingContext is FileCompact file && await App.Client.TorrentFilePrioritySet(_id, file.Id, priority))
            file.Priority = (int)priority;
    }

    private static DataTemplate CreateKeyLabelTemplate()
    {
        return new DataTemplate(() =>
        {
            var label = new Label
            {
                TextDecorations = TextDecorations.Underline
            };
            label.SetBinding(Label.TextProperty, new Binding("Key"));
            return label;
        });
    }

    private static DataTemplate CreateFieldValueTemplate()
    {
        return new DataTemplate(() =>
        {
            var field = new Label { FontAttributes = FontAttributes.Bold };
            // Bindings use property names, so renaming Field or Value changes them too.
            field.SetBinding(Label.TextProperty, nameof(TwoLinesGroup.Field));
            var value = new Label();
            value.SetBinding(Label.TextProperty, nameof(TwoLinesGroup.Value));
            return new HorizontalStackLayout { Spacing = 10, Children = { field, value } };
        });
    }

    private sealed partial class PeerItemTemplate
    {
        /// <summary>The elements whose resources the template's StaticResource lookups search.</summary>
        internal object[]? parentValues;
    }
}
