/*
 * Lists the servers stored in AppSettings and opens a ServerPage bound to a Server object for
 * adding, editing or selecting one. Each time the page appears, the Servers collection is rebuilt
 * from settings, so it mirrors stored state rather than keeping its own. Deleting and activating
 * go straight to settings by server name and then reload the list. When the active server changes,
 * App.ServerChanged is set to true.
 */
using System.Collections.ObjectModel;
using Transmission.Manager.Common;
using Transmission.Manager.Helpers;
using Transmission.Manager.Models;

namespace Transmission.Manager.Views;

public partial class ServersPage : ContentPage
{
    /// <summary>
    /// Kept as one instance and refilled by ReloadServers, so the list view stays bound to the same
    /// collection.
    /// </summary>
    private readonly ObservableCollection<Server> Servers = [];
    private readonly AppSettings settings = new();
    public ServersPage()
    {
        InitializeComponent();
    }

    #region Private voids

    private void ReloadServers()
    {
        Servers.Clear();

        foreach (var itemServer in settings.ServersGet())
        {
            Servers.Add(itemServer);
        }
        // The same collection is assigned each time, so the first call sets up the binding and
        // later calls leave it unchanged.
        ServersList.ItemsSource = Servers;
    }
    #endregion


    #region Events definitions

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Reloading here picks up whatever changed in settings while a ServerPage was shown.
        ReloadServers();
    }

    private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        if (ServersList.SelectedItem is Server server)
        {
            await Navigation.PushAsync(new ServerPage { BindingContext = server });
        }
    }

    private async void AddServerButton_Clicked(object sender, EventArgs e)
    {
        // A new server starts blank, with HTTP on port 9091, and inactive.
        Server server = new()
        {
            Name = "",
            Protocol = "HTTP",
            Address = "",
            Port = 9091,
            Authentication = false,
            UserName = "",
            Password = "",
            Active = false
        };
        await Navigation.PushAsync(new ServerPage { BindingContext = server });
    }

    private async void EditMenu_Clicked(object sender, EventArgs e)
    {
        if (sender is MenuItem menu)
        {
            Server server = (Server)menu.BindingContext;

            if (server != null)
            {
                await Navigation.PushAsync(new ServerPage { BindingContext = server });
            }
        }
    }

    private async void RemoveMenu_Clicked(object sender, EventArgs e)
    {
        if (sender is MenuItem menu)
        {
            Server server = (Server)menu.BindingContext;

            if (server != null)
            {
                if (await DisplayAlert(
                    Transmission.Manager.Resources.Strings.Resources.Confirmation,
                    Transmission.Manager.Resources.Strings.Resources.WouldYouLikeToDeleteThisServer + "\n" + server.Name,
                    Transmission.Manager.Resources.Strings.Resources.Yes,
                    Transmission.Manager.Resources.Strings.Resources.No)
                )
                {
                    // Servers are deleted by Name, so the name acts as the key into stored
                    // settings.
                    settings.ServerDelete(server.Name);
                    // With the active server gone, the first remaining one takes its place.
                    if (server.Active)
                    {
                        settings.ServerActivateFirst();
                        App.ServerChanged = true;
                    }
                    ReloadServers();
                }
            }
        }
    }

    private void ServerCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // Only checking the box does anything; unchecking is ignored, so a server is never
        // deactivated from here.
        if (e.Value == true)
        {
            if (sender is CheckBox cbx)
            {
                Server server = (Server)cbx.BindingContext;

                // If this server is already the active one, nothing is saved, ServerChanged stays
                // as it is, and the list is not reloaded.
                if (settings.ServerActiveGet()?.Name != server.Name)
                {
                    settings.ServerActiveSet(server.Name);
                    ReloadServers();
                    App.ServerChanged = true;
                }
            }
        }
    }


    #endregion

}
