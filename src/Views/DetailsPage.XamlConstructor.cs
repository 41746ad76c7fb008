/*
 * Gives DetailsPage a private parameterless constructor that only loads the page's XAML-defined
 * layout.
 */
using System.Text.Json;
using Plugin.LocalNotification;
using Transmission.Manager.Common;
using Transmission.Manager.Models;
using Transmission.Manager.Resources.Strings;

namespace Transmission.Manager.Views
{
    public partial class DetailsPage : ContentPage
    {
        private DetailsPage()
        {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
