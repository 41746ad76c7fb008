using Transmission.API.RPC;
using Transmission.Manager.Helper;
using Transmission.Manager.ViewModels;

namespace Transmission.Manager.Views;
public partial class DetailsPage : ContentPage
{
	public DetailsPage()
    {
        
        
        

        BindingContext = new TorrentDetailsViewModel();
    }

    private static DataTemplate CreateKeyLabelTemplate()
    {
        // The factory runs once per displayed item, so each entry gets its own underlined label.
        return new DataTemplate(() =>
        {
            var label = new Label
            {
                TextDecorations = TextDecorations.Underline
            };
            // Resolved against each item's own context, so list items must expose Key.
            label.SetBinding(Label.TextProperty, new Binding("Key"));
            return label;
        });
    }
}
