// Stand-ins for the outside controls the app uses: the picker and progress dialogs (Phone.Controls)
// and the Facebook and Twitter sign-in controls, which sign in a stand-in user and print what they
// would post.
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using FacebookApi.Classes;
using PhoneHost;

namespace Phone.Controls
{
    public enum ProgressTypes { Animate, Static }

    /// <summary>A modal list: the person answers with the index of an item on the console.</summary>
    public class PickerBoxDialog
    {
        public IEnumerable ItemSource { get; set; }
        public string Title { get; set; }
        public int SelectedIndex { get; set; }
        public event EventHandler Closed;

        public void Show()
        {
            object[] items = ItemSource.Cast<object>().ToArray();
            Console.WriteLine("[picker] " + Title + ": " + string.Join(", ", items.Select((item, i) => i + " " + item)));
            Console.WriteLine("[answer an index]");
            int index;
            string answer = ConsoleHost.ReadAnswer(line => int.TryParse(line, out index) && index >= 0 && index < items.Length);
            if (answer != null) SelectedIndex = int.Parse(answer);
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => { if (Closed != null) Closed(this, EventArgs.Empty); });
        }
    }

    public class ProgressDialog
    {
        public ProgressTypes ProgressType { get; set; }
        public void Show() { Console.WriteLine("[progress]"); }
        public void Hide() { }
    }
}

namespace FacebookApi
{
    public delegate void FacebookInteractionCompletedHandler(object sender, bool successful, object result);

    public class FacebookControl : UserControl
    {
        private Timer signIn;
        public event FacebookInteractionCompletedHandler LoginCompleted;
        public event FacebookInteractionCompletedHandler MyIDLoaded;
        public event FacebookInteractionCompletedHandler PostToWallDone;

        /// <summary>The sign-in takes a second, as the person signs in.</summary>
        public void Login()
        {
            Console.WriteLine("[facebook] signing in the stand-in user");
            signIn = new Timer(state => Dispatcher.BeginInvoke(() => LoginCompleted(this, true, null)), null, 1000, Timeout.Infinite);
        }

        public void GetMyID()
        {
            Dispatcher.BeginInvoke(() => MyIDLoaded(this, true, new FBUser { ID = "100001", Name = "Stand-in User" }));
        }

        public void PostToWall(FBWallPost post)
        {
            Console.WriteLine("[facebook] wall post: " + post.TheMessage + " | " + post.TheName + " | " + post.TheDescription + " | " + post.ThePictureLink + " | " + post.TheLink);
            Dispatcher.BeginInvoke(() => PostToWallDone(this, true, null));
        }
    }
}

namespace FacebookApi.Classes
{
    public class FBUser
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class FBWallPost
    {
        public FBWallPost(bool isPrivate) { }
        public string TheMessage { get; set; }
        public string TheName { get; set; }
        public string TheDescription { get; set; }
        public string ThePictureLink { get; set; }
        public string TheLink { get; set; }
    }
}

namespace TwitterApi
{
    public delegate void TwitterInteractionCompletedHandler(object sender, bool successful, object result);

    public class TwitterControl : UserControl
    {
        private Timer signIn;
        public string AccessToken { get; set; }
        public string AccessTokenSecret { get; set; }
        public string UserID { get; set; }
        public string UserScreenName { get; set; }
        public event TwitterInteractionCompletedHandler LoginCompleted;
        public event TwitterInteractionCompletedHandler PostToWallDone;

        /// <summary>Signs in the stand-in user, unless the saved tokens already name one, in a second.</summary>
        public void Login()
        {
            if (string.IsNullOrEmpty(UserID))
            {
                UserID = "200002";
                UserScreenName = "standin";
                AccessToken = "standin-token";
                AccessTokenSecret = "standin-secret";
            }
            Console.WriteLine("[twitter] signing in @" + UserScreenName);
            signIn = new Timer(state => Dispatcher.BeginInvoke(() => LoginCompleted(this, true, null)), null, 1000, Timeout.Infinite);
        }

        public void PostToWall(string message)
        {
            Console.WriteLine("[twitter] tweet: " + message);
            Dispatcher.BeginInvoke(() => PostToWallDone(this, true, null));
        }
    }
}
