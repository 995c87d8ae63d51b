using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Navigation;
using PhoneHost;
using Xunit;

namespace RennoTro.Tests
{
    [Collection("App statics")]
    public class ViewsTests
    {
        /// <summary>
        /// Opens the five pages through the app's own navigation, in this process, and finds every
        /// field that the markup step generated from their XAML set.
        /// </summary>
        [Fact]
        public void EveryPageFindsEveryNamedElement()
        {
            SynchronizationContext context = SynchronizationContext.Current;
            string storage = Directory.CreateTempSubdirectory("rennotro-").FullName;
            ConsoleHost.StorageFolder = storage;
            try
            {
                App app = new App();
                List<object> pages = new List<object>();
                app.RootFrame.Navigated += (sender, e) => pages.Add(e.Content);
                ConsoleHost.Launch(app);
                app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                ConsoleHost.Run(app.RootFrame, new StringReader(string.Join("\n", "ok", "tap btnTitle", "wait 1", "back", "tap btnDockMore",
                    "tap btnSettings", "wait 1", "tap btnInformation", "wait 1", "back", "back", "tap btnSessions", "wait 1", "ok")));

                Assert.Equal(new[] { "MainPage", "SessionNamePage", "Settings", "SettingsItems", "SessionsPage" }, pages.Select(p => p.GetType().Name).Distinct());
                foreach (object page in pages)
                {
                    FieldInfo[] generated = page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => f.IsAssembly).ToArray();
                    Assert.NotEmpty(generated);
                    Assert.All(generated, field => Assert.True(field.GetValue(page) != null, page.GetType().Name + "." + field.Name));
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                Directory.Delete(storage, true);
            }
        }
    }
}
