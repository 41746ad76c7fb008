/*
 * Builds the torrents page in code: a no-torrents message, a panel with sort, filter, search,
 * selection and global buttons, and a pull-to-refresh list. Converters go into the page's
 * resources under the keys the row markup uses. Rows come from a DataTemplate taken from the
 * page's embedded XAML on first use, so row markup, handlers and converters are shared with the
 * page. The panel and the list start hidden.
 */
using System.Xml.Linq;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Transmission.Manager.Common;
using AppResources = Transmission.Manager.Resources.Strings.Resources;

namespace Transmission.Manager.Views;

public partial class TorrentsPage : ContentPage
{
    /// <summary>
    /// All icon glyphs on this page use this font family.
    /// </summary>
    private const string IconFontFamily = "SegoeFluentIcons";

    /// <summary>
    /// Set by InitializeComponent; null until it has run.
    /// </summary>
    private Label LabelMessage;
    private StackLayout StackLayoutNoTorrents;
    private Picker SortPicker;
    private ImageButton SortOrderButton;
    private Picker FilterPicker;
    private StackLayout SortAndFilterStackLayout;
    private SearchBar SearchBar;
    private ImageButton SelectionModeButton;
    private ImageButton MarkAllAppBarButton;
    private ImageButton ResumeAppBarButton;
    private ImageButton PauseAppBarButton;
    private ImageButton DeleteAppBarButton;
    private ImageButton StartTorrentsButton;
    private ImageButton PauseTorrentsButton;
    private ImageButton AddTorrentButton;
    private ImageButton SpeedLimitButton;
    private StackLayout GlobalButtons;
    private StackLayout StackLayoutPanel;
    /// <summary>
    /// Built with a loader callback, so the XAML is read only when the list first creates a row.
    /// </summary>
    private DataTemplate TorrentTemplate;
    private ListView TorrentsList;

    /// <summary>
    /// Builds the page in code and assigns the named fields. Bindings such as DownloadSpeed and
    /// SortOrderReverse resolve against the BindingContext, which this method never sets.
    /// </summary>
    private void InitializeComponent()
    {
        Title = AppResources.Torrents;

        var speedLimitConverter = new SpeedLimitConverter();
        var sortOrderSymbolConverter = new SortOrderSymbolConverter();

        Resources.Add("PercentageConverter", new PercentageConverter());
        Resources.Add("InverseBooleanConverter", new InverseBooleanConverter());
        Resources.Add("SpeedLimitConverter", speedLimitConverter);
        Resources.Add("TorrentColorConverter", new TorrentColorConverter());
        Resources.Add("SymbolConverterStatus", new TorrentSymbolConverter());
        Resources.Add("SortOrderSymbolConverter", sortOrderSymbolConverter);
        Resources.Add("TorrentEnableMenuStatus",
            new TorrentEnableMenuStatusConverter { FalseValue = true, TrueValue = false, IsResumeNow = false });
        Resources.Add("TorrentDisableMenuStatus",
            new TorrentEnableMenuStatusConverter { FalseValue = false, TrueValue = true, IsResumeNow = false });
        Resources.Add("TorrentDisableMenuResumeStatus",
            new TorrentEnableMenuStatusConverter { FalseValue = false, TrueValue = true, IsResumeNow = true });

        var orientation = DeviceInfo.Idiom == DeviceIdiom.Phone ? StackOrientation.Vertical : StackOrientation.Horizontal;

        LabelMessage = new Label
        {
            Text = AppResources.ThereAreNotConfiguredServers,
            HorizontalOptions = LayoutOptions.CenterAndExpand
        };

        StackLayoutNoTorrents = new StackLayout
        {
            Orientation = orientation,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Children = { LabelMessage }
        };

        SortPicker = new Picker { VerticalTextAlignment = TextAlignment.Center, HeightRequest = 50 };
        SortPicker.SelectedIndexChanged += SortPicker_SelectedIndexChanged;

        var sortOrderIcon = new FontImageSource { FontFamily = IconFontFamily };
        sortOrderIcon.SetBinding(FontImageSource.GlyphProperty, new Binding("SortOrderReverse", converter: sortOrderSymbolConverter));
        sortOrderIcon.SetAppThemeColor(FontImageSource.ColorProperty, Colors.Black, Colors.White);
        SortOrderButton = CreateIconButton(sortOrderIcon, SortOrderButton_Clicked, centered: true);

        FilterPicker = new Picker { VerticalTextAlignment = TextAlignment.Center, HeightRequest = 50 };
        FilterPicker.SelectedIndexChanged += FilterPicker_SelectedIndexChanged;

        SortAndFilterStackLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.Start,
            Spacing = 10,
            Children = { SortPicker, SortOrderButton, FilterPicker }
        };

        SearchBar = new SearchBar { HorizontalOptions = LayoutOptions.EndAndExpand };
        SearchBar.TextChanged += SearchBar_TextChanged;
        SearchBar.Focused += SearchBar_Focused;
        SearchBar.Unfocused += SearchBar_Unfocused;

        var searchStackLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            Spacing = 10,
            Margin = new Thickness(5, 0, 5, 0),
            HeightRequest = 50,
            Children = { SortAndFilterStackLayout, SearchBar }
        };

        var selectionModeIcon = new FontImageSource { Glyph = "\uE9D5", FontFamily = IconFontFamily };
        selectionModeIcon.SetBinding(FontImageSource.ColorProperty,
            new Binding("SelectionModeEnabled", BindingMode.OneWay, speedLimitConverter));
        SelectionModeButton = CreateIconButton(selectionModeIcon, SelectionModeButton_Clicked);

        MarkAllAppBarButton = CreateIconButton(CreateThemedIcon("\uE8FB"), MarkAllAppBarButton_Clicked, isVisible: false);
        ResumeAppBarButton = CreateIconButton(CreateThemedIcon("\uE768"), ResumeAppBarButton_Clicked, isVisible: false);
        PauseAppBarButton = CreateIconButton(CreateThemedIcon("\uE769"), PauseAppBarButton_Clicked, isVisible: false);
        DeleteAppBarButton = CreateIconButton(CreateThemedIcon("\uE74D"), DeleteAppBarButton_Clicked, isVisible: false);

        var selectionButtons = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.Start,
            Spacing = 10,
            Children = { SelectionModeButton, MarkAllAppBarButton, ResumeAppBarButton, PauseAppBarButton, DeleteAppBarButton }
        };

        var downloadSpeedLabel = new Label { TextColor = Colors.LimeGreen, HorizontalOptions = LayoutOptions.EndAndExpand };
        downloadSpeedLabel.SetBinding(Label.TextProperty, "DownloadSpeed");

        var uploadSpeedLabel = new Label { TextColor = Colors.OrangeRed, HorizontalOptions = LayoutOptions.EndAndExpand };
        uploadSpeedLabel.SetBinding(Label.TextProperty, "UploadSpeed");

        var speedStackLayout = new StackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            Children = { downloadSpeedLabel, uploadSpeedLabel }
        };

        StartTorrentsButton = CreateIconButton(CreateThemedIcon("\uE768"), StartTorrentsButton_Clicked, centered: true);
        PauseTorrentsButton = CreateIconButton(CreateThemedIcon("\uE769"), PauseTorrentsButton_Clicked, centered: true);
        AddTorrentButton = CreateIconButton(CreateThemedIcon("\uE948"), AddTorrentButton_Clicked, centered: true);

        var speedLimitIcon = new FontImageSource { Glyph = "\uEA79", FontFamily = IconFontFamily };
        speedLimitIcon.SetBinding(FontImageSource.ColorProperty,
            new Binding("AlternativeSpeedEnabled", BindingMode.OneWay, speedLimitConverter));
        SpeedLimitButton = CreateIconButton(speedLimitIcon, SpeedLimitButton_Clicked, centered: true);

        GlobalButtons = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            Spacing = 10,
            Children = { speedStackLayout, StartTorrentsButton, PauseTorrentsButton, AddTorrentButton, SpeedLimitButton }
        };

        var buttonsStackLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Margin = new Thickness(5, 0, 5, 0),
            HeightRequest = 50,
            Children = { selectionButtons, GlobalButtons }
        };

        StackLayoutPanel = new StackLayout
        {
            Orientation = orientation,
            IsVisible = false,
            Children = { searchStackLayout, buttonsStackLayout }
        };

        var templateLoader = new TorrentTemplateLoader { root = this };
        TorrentTemplate = new DataTemplate(templateLoader.LoadDataTemplate);

        TorrentsList = new ListView
        {
            HasUnevenRows = true,
            SelectionMode = ListViewSelectionMode.None,
            IsVisible = false,
            ItemTemplate = TorrentTemplate,
            IsPullToRefreshEnabled = true
        };
        TorrentsList.RefreshCommand = new Command(async () =>
        {
            try
            {
                await App.Client.RefreshTorrents();
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
            }
            finally
            {
                TorrentsList.IsRefreshing = false;
            }
        });
        TorrentsList.ItemTapped += TorrentsList_ItemTapped;

        Content = new StackLayout
        {
            Children = { StackLayoutNoTorrents, StackLayoutPanel, TorrentsList }
        };
    }

    /// <summary>
    /// Glyph turns black in light theme and white in dark theme.
    /// </summary>
    private static FontImageSource CreateThemedIcon(string glyph)
    {
        var icon = new FontImageSource { Glyph = glyph, FontFamily = IconFontFamily };
        icon.SetAppThemeColor(FontImageSource.ColorProperty, Colors.Black, Colors.White);
        return icon;
    }

    /// <summary>
    /// Buttons start visible unless told otherwise. Centered ones sit in the middle of their row
    /// both ways.
    /// </summary>
    private static ImageButton CreateIconButton(ImageSource icon, EventHandler clicked, bool isVisible = true, bool centered = false)
    {
        var button = new ImageButton
        {
            BackgroundColor = Colors.Transparent,
            IsVisible = isVisible,
            Source = icon
        };

        // Buttons that are not centered keep the default layout options.
        if (centered)
        {
            button.HorizontalOptions = LayoutOptions.Center;
            button.VerticalOptions = LayoutOptions.Center;
        }

        button.Clicked += clicked;
        return button;
    }

    /// <summary>
    /// Builds the list rows from the DataTemplate in TorrentsPage.xaml. The XAML is read once into the page, as
    /// its own XAML would be, so that the row's handlers, converters and x:Reference find the page's; the page
    /// and list elements' own attributes stay behind, since the page binds its list in code.
    /// </summary>
    private sealed class TorrentTemplateLoader
    {
        internal TorrentsPage root;
        /// <summary>
        /// Cached after the first call; later calls reuse it.
        /// </summary>
        private DataTemplate template;

        internal object LoadDataTemplate()
        {
            if (template == null)
            {
                using var stream = typeof(TorrentsPage).Assembly.GetManifestResourceStream("TorrentsPage.template");
                var page = XDocument.Load(stream).Root;
                // Namespace declarations are kept so that prefixed element names in the XAML still
                // resolve.
                page.Attributes().Where(a => !a.IsNamespaceDeclaration).Remove();
                // First throws if the root has no ListView child.
                page.Elements().First(e => e.Name.LocalName == nameof(ListView)).Attributes().Remove();

                // LoadFromXaml replaces the page's Content, so the code-built content is saved
                // here. It is put back after the template is taken from the parsed ListView.
                var content = root.Content;
                root.LoadFromXaml(page.ToString());
                template = ((ListView)root.Content).ItemTemplate;
                root.Content = content;
                // MarkAllAppBarButton is built in code, so it is not in the name scope until it is
                // registered here, before any row content is created from the template.
                NameScope.GetNameScope(root).RegisterName(nameof(MarkAllAppBarButton), root.MarkAllAppBarButton);
            }

            // Each call makes a fresh row view.
            return template.CreateContent();
        }
    }
}
