using System;
using System.IO;
using PhoneHost;

namespace RennoTro.Example
{
    /// <summary>
    /// Does the host's part of starting the app, as the phone does: creates App, raises Launching,
    /// navigates to the main page, then lets the console host be the touch screen and display.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            if (ConsoleHost.TrackFile == null)
                ConsoleHost.TrackFile = Path.Combine(AppContext.BaseDirectory, "track.txt");

            App app = new App();
            ConsoleHost.Launch(app);
            app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            ConsoleHost.Run(app.RootFrame, Console.In);
        }
    }
}
