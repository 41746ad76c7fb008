/*
 * Builds, in code, the visual tree for one peer row on the details page. The tree is a two-column
 * grid with a flag image on the left and two alternative layouts in the right column: a wide one
 * and a phone one, with only one made visible according to the device idiom. Labels bind by
 * property path to the row's binding context. The flag image goes through a value converter looked
 * up by key, first in parent elements' resources and then in application resources. A line one
 * unit high, spanning both columns, closes each row.
 */
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace Transmission.Manager.Views {
    public partial class DetailsPage : ContentPage {
        private sealed partial class PeerItemTemplate
        {
            /// <summary>
            /// Each call builds and returns a new root Grid. Column 0 is 70 wide on phones and 60
            /// otherwise, and row 1 has a fixed height of 1 to hold the separator line.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The idiom is read once per built row, so both layouts are created but the unused
                // one is hidden, not omitted.
                bool isPhone = DeviceInfo.Current.Idiom == DeviceIdiom.Phone;

                var root = new Grid();
                root.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(isPhone ? 70 : 60)));
                root.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                root.RowDefinitions.Add(new RowDefinition(GridLength.Star));
                root.RowDefinitions.Add(new RowDefinition(new GridLength(1)));

                var flagImage = new Image
                {
                    HorizontalOptions = LayoutOptions.Start,
                    MaximumWidthRequest = isPhone ? 64 : 48
                };
                // FindResource throws KeyNotFoundException when "FlagImage" is missing, so the
                // converter must be registered before rows are built; a resource of another type
                // makes the cast throw InvalidCastException.
                flagImage.SetBinding(Image.SourceProperty, new Binding("CountryCode", BindingMode.OneWay, (IValueConverter)FindResource("FlagImage")));
                var flagGrid = new Grid();
                flagGrid.Add(flagImage);
                root.Add(flagGrid, 0, 0);

                // Two star rows split the height evenly; the top grid aligns to the bottom of its
                // row and the bottom grid to the top of its row, so the two lines of text meet in
                // the middle.
                var wideGrid = new Grid { IsVisible = !isPhone };
                wideGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
                wideGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));

                var topGrid = new Grid { VerticalOptions = LayoutOptions.End };
                topGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(100)));
                topGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(70)));
                topGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                // CreateBoundLabel has already set the Grid.Column attached property, so Add
                // without coordinates places the rate in the 100-wide column 0, the flag string in
                // the 70-wide column 1 and the client name in the remaining width.
                var wideRateToClient = CreateBoundLabel("RateToClient", 0);
                wideRateToClient.TextColor = Colors.LimeGreen;
                topGrid.Add(wideRateToClient);
                topGrid.Add(CreateBoundLabel("FlagStr", 1));
                topGrid.Add(CreateBoundLabel("ClientName", 2));
                Grid.SetRow(topGrid, 0);
                wideGrid.Add(topGrid);

                var bottomGrid = new Grid { VerticalOptions = LayoutOptions.Start };
                bottomGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(100)));
                bottomGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(50)));
                bottomGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(20)));
                bottomGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
                var wideRateToPeer = CreateBoundLabel("RateToPeer", 0);
                wideRateToPeer.TextColor = Colors.OrangeRed;
                bottomGrid.Add(wideRateToPeer);
                bottomGrid.Add(CreateBoundLabel("Progress", 1));
                // The encryption text sits right-aligned in a 20-wide column, directly beside the
                // address.
                var wideEncrypted = CreateBoundLabel("IsEncrypted", 2);
                wideEncrypted.HorizontalOptions = LayoutOptions.End;
                bottomGrid.Add(wideEncrypted);
                bottomGrid.Add(CreateBoundLabel("Address", 3));
                Grid.SetRow(bottomGrid, 1);
                wideGrid.Add(bottomGrid);

                root.Add(wideGrid, 1, 0);

                // The phone layout stacks three horizontal lines: a bold address; encryption, flag
                // string and client name; then progress and both rates, with "|" labels between
                // items.
                var phoneStack = new StackLayout { IsVisible = isPhone };

                var addressRow = new StackLayout { Orientation = StackOrientation.Horizontal };
                var phoneAddress = CreateBoundLabel("Address", 3);
                phoneAddress.FontAttributes = FontAttributes.Bold;
                addressRow.Children.Add(phoneAddress);
                phoneStack.Children.Add(addressRow);

                var clientRow = new StackLayout { Orientation = StackOrientation.Horizontal };
                clientRow.Children.Add(CreateBoundLabel("IsEncrypted", 2));
                clientRow.Children.Add(CreateSeparatorLabel());
                clientRow.Children.Add(CreateBoundLabel("FlagStr", 1));
                clientRow.Children.Add(CreateSeparatorLabel());
                clientRow.Children.Add(CreateBoundLabel("ClientName", 2));
                phoneStack.Children.Add(clientRow);

                var rateRow = new StackLayout { Orientation = StackOrientation.Horizontal };
                rateRow.Children.Add(CreateBoundLabel("Progress", 1));
                rateRow.Children.Add(CreateSeparatorLabel());
                var phoneRateToClient = CreateBoundLabel("RateToClient", 0);
                phoneRateToClient.TextColor = Colors.LimeGreen;
                rateRow.Children.Add(phoneRateToClient);
                rateRow.Children.Add(CreateSeparatorLabel());
                var phoneRateToPeer = CreateBoundLabel("RateToPeer", 0);
                phoneRateToPeer.TextColor = Colors.OrangeRed;
                rateRow.Children.Add(phoneRateToPeer);
                phoneStack.Children.Add(rateRow);

                root.Add(phoneStack, 1, 0);

                // Placed in row 1, column 0, then widened to both columns, so the line runs under
                // the flag and the text alike.
                var separator = new BoxView
                {
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End
                };
                root.Add(separator, 0, 1);
                Grid.SetColumnSpan(separator, 2);

                return root;
            }

            /// <summary>
            /// The binding uses the default mode of Label.TextProperty and no converter. The column
            /// setting only takes effect when the label's parent is a Grid.
            /// </summary>
            private static Label CreateBoundLabel(string path, int column)
            {
                var label = new Label();
                Grid.SetColumn(label, column);
                label.SetBinding(Label.TextProperty, path);
                return label;
            }

            /// <summary>
            /// Returns a new label on each call, so every separator is a separate child view.
            /// </summary>
            private static Label CreateSeparatorLabel()
            {
                var label = new Label { Text = "|" };
                Grid.SetColumn(label, 1);
                return label;
            }

            /// <summary>
            /// Searches parentValues in enumeration order and returns the value from the first
            /// VisualElement whose resources contain the key, skipping other entries. If
            /// parentValues is null or nothing matches, it falls back to Application.Current
            /// resources. If both fail, it throws KeyNotFoundException naming the key.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (object parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                            return value;
                    }
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                    return appValue;

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
