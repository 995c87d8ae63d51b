/*
 * Opens each of the app's pages once through its own navigation and inspects them by reflection.
 * The tests check that every element field is set and that the main page's tile grid places five
 * tiles in rows. The pages are built lazily and shared by both tests. The App statics collection
 * keeps this class from running in parallel with other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Controls;
using PhoneHost;
using Xunit;

namespace RennoTro.Tests
{
    [Collection("App statics")]
    public class ViewsTests
    {
        /// <summary>
        /// The five pages, opened through the app's own navigation in this process; on the display
        /// page the altitude tile is turned off, which leaves five tiles.
        /// </summary>
        private static readonly Lazy<List<object>> Pages = new Lazy<List<object>>(() =>
        {
            // The current context is kept so the finally block can restore it, whatever the host
            // run leaves on the thread.
            SynchronizationContext context = SynchronizationContext.Current;
            string storage = Directory.CreateTempSubdirectory("rennotro-").FullName;
            // Storage points at a new temp folder, deleted once the pages are collected.
            ConsoleHost.StorageFolder = storage;
            try
            {
                App app = new App();
                List<object> pages = new List<object>();
                // Every navigation adds its page, so a page reached twice is listed twice; the
                // first test compares distinct type names.
                app.RootFrame.Navigated += (sender, e) => pages.Add(e.Content);
                ConsoleHost.Launch(app);
                app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                // The script's navigation order gives the page order the first test expects, and
                // unchecking chkDisplayAltitude on the way leaves the main page with five tiles.
                ConsoleHost.Run(app.RootFrame, new StringReader(string.Join("\n", "ok", "tap btnTitle", "wait 1", "back", "tap btnDockMore",
                    "tap btnSettings", "wait 1", "tap btnInformation", "wait 1", "tap chkDisplayAltitude", "back", "back", "tap btnSessions", "wait 1", "ok")));
                return pages;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                Directory.Delete(storage, true);
            }
        });

        private static object Field(object page, string name)
        {
            return page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
        }

        [Fact]
        public void EveryPageFindsEveryNamedElement()
        {
            Assert.Equal(new[] { "MainPage", "SessionNamePage", "Settings", "SettingsItems", "SessionsPage" }, Pages.Value.Select(p => p.GetType().Name).Distinct());
            foreach (object page in Pages.Value)
            {
                // Fields declared internal on the page type itself are the named-element fields,
                // and each must have been filled in.
                FieldInfo[] generated = page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => f.IsAssembly).ToArray();
                Assert.NotEmpty(generated);
                Assert.All(generated, field => Assert.True(field.GetValue(page) != null, page.GetType().Name + "." + field.Name));
            }
        }

        [Fact]
        public void AnOddNumberOfTilesTakesWholeRows()
        {
            Grid tiles = (Grid)Field(Pages.Value.First(p => p is MainPage), "mainGrid");
            Assert.Equal(5, tiles.Children.Count);
            Assert.Equal(3, tiles.RowDefinitions.Count);
            Assert.Equal(300, tiles.Height);
            // Two tiles share a row: tiles 0 and 1 are in row 0, tiles 2 and 3 in row 1, and the
            // fifth is alone in row 2, so five tiles need three rows.
            Assert.Equal(new[] { 0, 0, 1, 1, 2 }, tiles.Children.Select(t => (int)t.GetValue(Grid.RowProperty)));
        }
    }
}
