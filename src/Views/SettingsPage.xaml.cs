using System.Collections.ObjectModel;
using Transmission.Manager.Helpers;
using Transmission.Manager.Models;

namespace Transmission.Manager.Views;

/// <summary>
/// Represents the settings page, allowing the user to configure various application settings.
/// </summary>
public partial class SettingsPage : ContentPage
{
    private readonly AppSettings _settings = new AppSettings();
    private readonly ObservableCollection<Language> _languageList = new ObservableCollection<Language>();
    private readonly bool _isLoading = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsPage"/> class.
    /// </summary>
    public SettingsPage()
    {
        InitializeComponent();

        // Display the current app version in the label.
        VersionLabel.Text = Transmission.Manager.Resources.Strings.Resources.Version + ": " + VersionTracking.CurrentVersion;

        // The "System" entry stays first, and its empty code is what gets saved and later matched
        // against the stored setting.
        _languageList.Add(new Language(Transmission.Manager.Resources.Strings.Resources.System, ""));
        _languageList.Add(new Language("中文 (" + Transmission.Manager.Resources.Strings.Resources.Chinese + ")", "zh"));
        _languageList.Add(new Language("English (" + Transmission.Manager.Resources.Strings.Resources.English + ")", "en"));
        _languageList.Add(new Language("Français (" + Transmission.Manager.Resources.Strings.Resources.French + ")", "fr"));
        _languageList.Add(new Language("Deutsch (" + Transmission.Manager.Resources.Strings.Resources.German + ")", "de"));
        _languageList.Add(new Language("Italiano (" + Transmission.Manager.Resources.Strings.Resources.Italian + ")", "it"));
        _languageList.Add(new Language("Português (" + Transmission.Manager.Resources.Strings.Resources.Portuguese + ")", "pt"));
        _languageList.Add(new Language("Русский (" + Transmission.Manager.Resources.Strings.Resources.Russian + ")", "ru"));
        _languageList.Add(new Language("Español (" + Transmission.Manager.Resources.Strings.Resources.Spanish + ")", "es"));

        // Ensure the event handler is not triggered when setting the ItemsSource and ItemDisplayBinding.
        LanguagePicker.SelectedIndexChanged -= LanguagePicker_SelectedIndexChanged;

        // Set the data source and display binding for the LanguagePicker.
        LanguagePicker.ItemsSource = _languageList;
        LanguagePicker.ItemDisplayBinding = new Binding("Name");

        // Select the appropriate language based on the current setting.
        LanguagePicker.SelectedItem = _languageList.Where(p => p.Code == _settings.Language).FirstOrDefault();

        // The handler is reattached only after ItemsSource and SelectedItem are set, so building
        // the list and restoring the saved choice never counts as a user change.
        LanguagePicker.SelectedIndexChanged += LanguagePicker_SelectedIndexChanged;

        // End of the loading phase.
        _isLoading = false;
    }

    /// <summary>
    /// Occurs when the settings page is about to appear on the screen.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Load settings from the saved configuration.
        NotificationsToggle.IsToggled = _settings.NotificationsEnabled;
        BypassSSLValidationToggle.IsToggled = _settings.BypassSSLValidation;
        // The picker items must be strings equal to UpdateInterval.ToString(), or the saved
        // interval is not shown as selected.
        UpdateIntervalComboBox.SelectedItem = _settings.UpdateInterval.ToString();
        DisableFreeSpaceToggle.IsToggled = _settings.DisableFreeSpaceCheck;

        // Set the theme selection based on user preference.
        if (Application.Current is not null)
        {
            // Setting IsChecked here can raise the radio buttons' CheckedChanged handlers, which
            // write the same theme back into the settings and reapply it.
            switch (_settings.Theme)
            {
                case "Light":
                    LightRadioButton.IsChecked = true;
                    Application.Current.UserAppTheme = AppTheme.Light;
                    break;
                case "Dark":
                    DarkRadioButton.IsChecked = true;
                    Application.Current.UserAppTheme = AppTheme.Dark;
                    break;
                case "Unspecified":
                    DefaultRadioButton.IsChecked = true;
                    Application.Current.UserAppTheme = AppTheme.Unspecified;
                    break;
                default:
                    DefaultRadioButton.IsChecked = true;
                    Application.Current.UserAppTheme = AppTheme.Unspecified;
                    break;
            }
        }
    }

    /// <summary>
    /// Triggered when the toggle value of the NotificationsToggle changes.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event arguments.</param>
    private void NotificationsToggle_Toggled(object sender, ToggledEventArgs e)
    {
        _settings.NotificationsEnabled = NotificationsToggle.IsToggled;
    }

    /// <summary>
    /// Triggered when the toggle value of the BypassSSLValidationToggle changes.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event arguments.</param>
    private void BypassSSLValidationToggle_Toggled(object sender, ToggledEventArgs e)
    {
        _settings.BypassSSLValidation = BypassSSLValidationToggle.IsToggled;
    }

    /// <summary>
    /// Occurs when the selected item in the update interval combo box is changed.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event arguments.</param>
    private void UpdateIntervalComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Convert.ToInt32 turns a null selection into 0 and throws FormatException for non-numeric
        // text, so the picker items must stay numeric strings.
        _settings.UpdateInterval = Convert.ToInt32(UpdateIntervalComboBox.SelectedItem);
        // This raises a flag for other parts of the app to react to the new interval; the page
        // itself does not restart any timer.
        App.IntervalChanged = true;
    }

    private void DisableFreeSpaceToggle_Toggled(object sender, ToggledEventArgs e)
    {
        _settings.DisableFreeSpaceCheck = DisableFreeSpaceToggle.IsToggled;
    }

    /// <summary>
    /// Occurs when the checked state of the LightRadioButton changes.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event arguments.</param>
    private void LightRadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (Application.Current is not null)
        {
            Application.Current.UserAppTheme = AppTheme.Light;
            _settings.Theme = "Light";
        }
    }

    /// <summary>
    /// Occurs when the checked state of the DarkRadioButton changes.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event arguments.</param>
    private void DarkRadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (Application.Current is not null)
        {
            Application.Current.UserAppTheme = AppTheme.Dark;
            _settings.Theme = "Dark";
        }
    }

    /// <summary>
    /// Occurs when the checked state of the DefaultRadioButton changes.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event arguments.</param>
    private void DefaultRadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (Application.Current is not null)
        {
            Application.Current.UserAppTheme = AppTheme.Unspecified;
            _settings.Theme = "Unspecified";
        }
    }

    /// <summary>
    /// Occurs when the selected item in the language picker is changed.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event arguments.</param>
    private async void LanguagePicker_SelectedIndexChanged(object? sender, EventArgs e)
    {
        try
        {

            // _isLoading is readonly and is false once the constructor ends, so this check only
            // matters for events raised during construction.
            if (!_isLoading)
                if (LanguagePicker.SelectedItem is Language language)
                {
                    // The code is stored before the cultures are applied, so the choice is kept
                    // even if creating a CultureInfo throws below.
                    _settings.Language = language.Code;

                    // Both the current thread and the defaults for new threads are set, so
                    // resource lookups on later threads also use the chosen language.
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(language.Code);
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(language.Code);
                    System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo(language.Code);
                    System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo(language.Code);

                    var app = Application.Current as App;
                    // Replacing MainPage with a new AppShell rebuilds every page, so the localized
                    // strings are read again in the new culture. The swap is dispatched so it runs
                    // after this event handler returns.
                    app.MainPage.Dispatcher.Dispatch(() => { app.MainPage = new AppShell(); });
                }
        }
        catch (Exception ex)
        {
            // The handler is async void, so any exception not caught here would be unobserved; it
            // is shown to the user instead.
            await DisplayAlert(Transmission.Manager.Resources.Strings.Resources.Error, ex.Message, Transmission.Manager.Resources.Strings.Resources.OK);
        }
    }

    /// <summary>
    /// Sends an email composed by the user to the specified email addresses.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event arguments.</param>
    /// <remarks>
    /// This method opens an email composition dialog and sends the email if the Email compose feature is supported on the device. 
    /// The email subject, recipients, and body are predefined in the method. 
    /// The body of the email is composed by the user through a prompt dialog before sending.
    /// </remarks>
    private async void Button_Clicked(object sender, EventArgs e)
    {
        // On devices without compose support, the button does nothing and gives no message.
        if (Email.Default.IsComposeSupported)
        {
            string subject = "Transmission Manager";
            // If the user cancels the prompt, DisplayPromptAsync returns null and the compose
            // screen still opens with an empty body.
            string body = await DisplayPromptAsync(Transmission.Manager.Resources.Strings.Resources.ComposeMessage, Transmission.Manager.Resources.Strings.Resources.EnterFeedback);
            string[] recipients = new[] { "feedback@mail.example" };

            var message = new EmailMessage
            {
                Subject = subject,
                Body = body,
                BodyFormat = EmailBodyFormat.PlainText,
                To = new List<string>(recipients)
            };

            // ComposeAsync only opens the mail app with the message filled in; the user decides
            // whether it is actually sent.
            await Email.Default.ComposeAsync(message);
        }
    }
}
