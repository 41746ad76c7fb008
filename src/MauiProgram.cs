/*
 * Builds the MAUI app with App as root, the local notification plugin and three bundled fonts.
 */
using Microsoft.Extensions.Logging;
using Plugin.LocalNotification;

namespace Transmission.Manager;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
            .UseMauiApp<App>()
            .UseLocalNotification()
            .ConfigureFonts(fonts =>
			{
				// The second argument is the alias XAML uses to refer to the font.
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                fonts.AddFont("Segoe-Fluent-Icons.ttf", "SegoeFluentIcons");
            });

		return builder.Build();
	}
}
