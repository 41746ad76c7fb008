/*
 * Fills the search bar from the navigation query's searchQuery entry.
 */
namespace Transmission.Manager.Views;

using Common;

using Models;


using Resources.Strings;


public partial class TorrentsPage : ContentPage, IQueryAttributable
{

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Text already in the bar is kept, and a missing key leaves it empty.
        if (string.IsNullOrEmpty(SearchBar.Text))
            SearchBar.Text = query.ContainsKey("searchQuery") ? (string)query["searchQuery"] : string.Empty;
    }

}
