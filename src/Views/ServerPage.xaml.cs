/*
 * Edits one server entry handed to the page as its BindingContext. When the page appears, it
 * decrypts the stored password into the form and shows or hides controls according to the entry's
 * name and Active flag. Saving first decides the Active flag, then tests the form values with a
 * fresh TorrentClient. The entry is stored, and the page closes, only when that test succeeds.
 * Deleting asks for confirmation and removes the entry by name.
 */
using Transmission.Manager.Helpers;
using Transmission.Manager.Models;
using Transmission.Manager.ViewModel;

namespace Transmission.Manager.Views;

public partial class ServerPage : ContentPage
{
    Models.Server _server;
    readonly AppSettings _settings = new AppSettings();

    public ServerPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Returns an empty string when the server answers and an error text otherwise, so the caller
    /// tests success with string.IsNullOrEmpty; any exception, including one from a missing
    /// protocol selection, comes back as its message.
    /// </summary>
    private async Task<string> ServerConnect()
    {
        try
        {
            TorrentClient tc = new TorrentClient();
            tc.SetupServer(serverProtocol.SelectedItem.ToString(), serverAddress.Text, serverPort.Text, serverUserName.Text, serverPassword.Text);
            if (await tc.GetServerConnectivity())
                return "";
            else
                return Transmission.Manager.Resources.Strings.Resources.AConnectionWithTheServerCouldNotBeEstablished;
        }
        catch (Exception e)
        {
            return e.Message;
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (BindingContext != null)
        {
            _server = (Models.Server)BindingContext;            
            // A saved server keeps its password encrypted; the page shows, tests and saves the plain one.
            serverPassword.Text = Encryption.AESDecrypt(_server.Password);
            // With an empty name the entry has no name to delete by, so Delete is hidden and the
            // credential fields start disabled until the authentication switch turns them on.
            if (_server.Name == "")
            {
                serverUserName.IsEnabled = false;
                serverPassword.IsEnabled = false;
                DeleteButton.IsVisible = false;
            }
            else
            if (_server.Active)
                DeleteButton.IsVisible = false;
        }
    }

    private async void SaveButton_Clicked(object sender, EventArgs e)
    {
        ProgressIndicator.IsRunning = true;
        SaveButton.IsEnabled = false;

        // The first server saved while no server counts as active becomes the default, and the active
        // server stays active when edited; every other save stores this one as inactive.
        if (_settings.ServersCount(true) == 0)
            _server.Active = true;
        else
            _server.Active = _settings.ServerActiveGet()?.Name == _server.Name;

        string msg = await ServerConnect();
        // On a failed test nothing is stored; the message is shown and the page stays open with
        // Save enabled again.
        if (string.IsNullOrEmpty(msg))
        {
            _settings.ServerSet(_server);
            // The pages reconnect to the saved values of the active server.
            if (_server.Active)
                App.ServerChanged = true;

            await this.Navigation.PopAsync();
        }
        else
            Message.Text = msg;

        ProgressIndicator.IsRunning = false;
        SaveButton.IsEnabled = true;
    }

    /// <summary>
    /// Runs on every property change of the switch, so the credential fields always follow
    /// IsToggled, whichever property changed.
    /// </summary>
    void ServerAuthentication_PropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (serverAuthentication != null)
        {
            if (serverAuthentication.IsToggled)
            {
                serverUserName.IsEnabled = true;
                serverPassword.IsEnabled = true;
            }
            else
            {
                serverUserName.IsEnabled = false;
                serverPassword.IsEnabled = false;
            }
        }
    }

    private async void DeleteButton_Clicked(object sender, EventArgs e)
    {
        if (await this.DisplayAlert(Transmission.Manager.Resources.Strings.Resources.Confirmation, Transmission.Manager.Resources.Strings.Resources.WouldYouLikeToDeleteThisServer, Transmission.Manager.Resources.Strings.Resources.Yes, Transmission.Manager.Resources.Strings.Resources.No))
        {
            _settings.ServerDelete(_server.Name);
            await this.Navigation.PopAsync();
        }
    }
}
