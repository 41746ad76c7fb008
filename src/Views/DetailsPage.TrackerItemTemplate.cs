/*
 * Builds in code the view for one tracker row: a vertical root stack that holds a content block
 * and then a one-unit separator line. The content block stacks three address labels above a row of
 * three count labels. Each label binds its text by property name to the row's binding context,
 * using the property names of TrackerCompact. The count row's direction and spacing depend on
 * whether the app runs on a phone.
 */
namespace Transmission.Manager.Views;

/// <summary>
/// Page containing the details about a torrent.
/// </summary>
public partial class DetailsPage : ContentPage
{
    /// <summary>Builds the view shown for each tracker of the torrent.</summary>
    private sealed partial class TrackerItemTemplate
    {
        /// <summary>Data template implementation.</summary>
        internal object LoadDataTemplate()
        {
            // The idiom is read once on each call, and only the count row's layout depends on it.
            bool isPhone = Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone;

            Microsoft.Maui.Controls.StackLayout rootLayout = new Microsoft.Maui.Controls.StackLayout();

            Microsoft.Maui.Controls.StackLayout contentLayout = new Microsoft.Maui.Controls.StackLayout();
            // StartAndExpand keeps the block aligned to the start edge while asking the parent for
            // spare horizontal space.
            contentLayout.SetValue(Microsoft.Maui.Controls.View.HorizontalOptionsProperty, Microsoft.Maui.Controls.LayoutOptions.StartAndExpand);

            Microsoft.Maui.Controls.StackLayout addressLayout = new Microsoft.Maui.Controls.StackLayout();

            Microsoft.Maui.Controls.Label tierHostLabel = new Microsoft.Maui.Controls.Label();
            // The binding paths come from nameof, so renaming a TrackerCompact property also
            // changes the path here.
            tierHostLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, nameof(Transmission.Manager.Models.TrackerCompact.TierHost));
            tierHostLabel.SetValue(Microsoft.Maui.Controls.Label.FontAttributesProperty, Microsoft.Maui.Controls.FontAttributes.Bold);
            addressLayout.Children.Add(tierHostLabel);

            Microsoft.Maui.Controls.Label announceLabel = new Microsoft.Maui.Controls.Label();
            announceLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, nameof(Transmission.Manager.Models.TrackerCompact.Announce));
            addressLayout.Children.Add(announceLabel);

            Microsoft.Maui.Controls.Label scrapeLabel = new Microsoft.Maui.Controls.Label();
            scrapeLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, nameof(Transmission.Manager.Models.TrackerCompact.Scrape));
            addressLayout.Children.Add(scrapeLabel);

            contentLayout.Children.Add(addressLayout);

            Microsoft.Maui.Controls.StackLayout countLayout = new Microsoft.Maui.Controls.StackLayout();
            // On a phone the three counts stack one under another; on other idioms they sit side
            // by side, which keeps the row narrow on small screens.
            countLayout.Orientation = isPhone
                ? Microsoft.Maui.Controls.StackOrientation.Vertical
                : Microsoft.Maui.Controls.StackOrientation.Horizontal;
            // Stacked counts get no gap, while side-by-side counts get 10 units between them so
            // the numbers don't run together.
            countLayout.Spacing = isPhone ? 0d : 10d;

            Microsoft.Maui.Controls.Label seederCountLabel = new Microsoft.Maui.Controls.Label();
            seederCountLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, nameof(Transmission.Manager.Models.TrackerCompact.SeederCount));
            countLayout.Children.Add(seederCountLabel);

            Microsoft.Maui.Controls.Label leecherCountLabel = new Microsoft.Maui.Controls.Label();
            leecherCountLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, nameof(Transmission.Manager.Models.TrackerCompact.LeecherCount));
            countLayout.Children.Add(leecherCountLabel);

            Microsoft.Maui.Controls.Label downloadCountLabel = new Microsoft.Maui.Controls.Label();
            downloadCountLabel.SetBinding(Microsoft.Maui.Controls.Label.TextProperty, nameof(Transmission.Manager.Models.TrackerCompact.DownloadCount));
            countLayout.Children.Add(downloadCountLabel);

            contentLayout.Children.Add(countLayout);
            rootLayout.Children.Add(contentLayout);

            Microsoft.Maui.Controls.BoxView separator = new Microsoft.Maui.Controls.BoxView();
            // The literal is 1.0 rather than 1 because the height property holds a double, giving
            // a thin one-unit line.
            separator.SetValue(Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, 1.0);
            // End pins the line to the bottom of its slot so it marks the boundary below the row.
            separator.SetValue(Microsoft.Maui.Controls.View.VerticalOptionsProperty, Microsoft.Maui.Controls.LayoutOptions.End);
            rootLayout.Children.Add(separator);

            // Each call builds a new tree, so rows never share view instances.
            return rootLayout;
        }
    }
}
