/*
 * Lists the recorded workout sessions kept as files in isolated storage, one month at a time, and
 * offers actions on each: delete, load into the main page, e-mail export, and sharing to Facebook
 * or Twitter. A one-shot timer starts firstLoadSessions, which parses every Sessions\\*.dat file
 * into the Sessions list and the range of months. loadSessions then builds one grid row with a
 * flip-in animation for each session of CurrentMonth, and horizontal swipes change CurrentMonth
 * and rebuild the rows. Tapping a row's options button copies its ID and title into the static
 * SessionID and SessionName, which every action then reads. The export actions re-read the
 * session's .dat and .gps files, build a form-encoded POST and report the server's reply. The
 * social paths log in first, upload the session, and use the number the server returns to build
 * what they post.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.IO;
using System.Device.Location;
using FacebookApi.Classes;
using FacebookApi;
using Microsoft.Phone.Controls;
using System.Globalization;
using TwitterApi;

namespace RennoTro
{
    public partial class SessionsPage : PhoneApplicationPage
    {
        /// <summary>
        /// ID of the session whose options button was tapped last. It is the file name without
        /// extension, and delete, load and export use it to find the .dat and .gps files. Being
        /// static, it outlives this page instance.
        /// </summary>
        public static string SessionID = "";
        /// <summary>
        /// Title of the last selected session, taken from the options button's Tag; it holds the
        /// localized new-session text until a button is tapped.
        /// </summary>
        public static string SessionName = lang.AppResources.newsession;
        /// <summary>
        /// Storyboard reused by every loadSessions call; prepareStoryBoard stops and empties it
        /// before new animations are added.
        /// </summary>
        Storyboard sessionsSB = null;
        /// <summary>
        /// First day of the month on screen; set in the constructor and moved by swipes.
        /// </summary>
        DateTime CurrentMonth = new DateTime();
        /// <summary>
        /// Starts two months after now so that the first session file read is earlier and replaces
        /// it; firstLoadSessions then makes sure it is not after CurrentMonth.
        /// </summary>
        DateTime EarliestMonth = DateTime.Now.AddMonths(2);
        /// <summary>
        /// Starts two months before now so that the first session file read is later and replaces
        /// it; firstLoadSessions then makes sure it is not before CurrentMonth.
        /// </summary>
        DateTime LatestMonth = DateTime.Now.AddMonths(-2);
        /// <summary>
        /// Set when a swipe changes the month and cleared on DragComplete, so one drag moves by
        /// exactly one month even when several HorizontalDrag samples are read.
        /// </summary>
        bool IgnoreDrag = false;
        /// <summary>
        /// True once the page's entrance storyboard has finished; loadSessions starts the row
        /// animations only after that.
        /// </summary>
        bool SchwenkEinCompleted = false;
        /// <summary>
        /// True once loadSessions has built the rows, so the entrance storyboard's Completed
        /// handler can start the row animations if loading finished first.
        /// </summary>
        bool SessionsLoadCompleted = false;
        /// <summary>
        /// Every parsed session of every month; loadSessions filters it by CurrentMonth.
        /// </summary>
        List<Session> Sessions = new List<Session>();
        /// <summary>
        /// Facebook wall post prepared by UploadFacebookTwitter. It is non-null only when the
        /// upload was started for Facebook, and it is posted once the server returns an ID.
        /// </summary>
        FBWallPost wp = null;
        /// <summary>
        /// Created on the first load request and reused afterwards, so its handlers are attached
        /// only once.
        /// </summary>
        BackgroundWorker backgroundWorker = null;
        /// <summary>
        /// Busy dialog shared by load, e-mail and social exports; whichever of them runs first
        /// creates it.
        /// </summary>
        Phone.Controls.ProgressDialog progress = null;
        /// <summary>
        /// Tweet text set by UploadFacebookTwitter. It stays empty unless the upload was started
        /// for Twitter, and the short link is added when the server answers.
        /// </summary>
        string TwitterMessage = String.Empty;

        public SessionsPage()
        {
            InitializeComponent();

            // FB control
            facebookControl.Visibility = System.Windows.Visibility.Collapsed;
            // The Facebook steps chain through these events: login, then loading the user's ID,
            // then the server upload, then the wall post.
            facebookControl.LoginCompleted +=
                new FacebookInteractionCompletedHandler(facebookControl_LoginCompleted);
            facebookControl.MyIDLoaded +=
                new FacebookInteractionCompletedHandler(facebookControl_MyIDLoaded);
            facebookControl.PostToWallDone +=
                new FacebookInteractionCompletedHandler(facebookControl_PostToWallDone);

            // TW control
            twitterControl.Visibility = System.Windows.Visibility.Collapsed;
            // Twitter chains login, then the server upload, then the post; no separate ID step
            // runs, because the control exposes the user ID after login.
            twitterControl.LoginCompleted += new TwitterInteractionCompletedHandler(twitterControl_LoginCompleted);
            twitterControl.PostToWallDone += new TwitterInteractionCompletedHandler(twitterControl_PostToWallDone);

            // The page starts on the session list; the options panel shows only after an options
            // button is tapped.
            scrollView.Visibility = Visibility.Visible;
            canvasOptions.Visibility = Visibility.Collapsed;

            // One-shot timer, due after 1 ms and with no period, defers the first load until after
            // construction. Its callback runs on a thread-pool thread, so the load is queued onto
            // the UI thread through the Dispatcher.
            System.Threading.Timer timer = new System.Threading.Timer((state) =>
            {
                Dispatcher.BeginInvoke(() =>
                {
                    firstLoadSessions();
                });
            }, null, 1, System.Threading.Timeout.Infinite);


            // Enables the XNA gestures that LayoutRoot_ManipulationCompleted reads to switch
            // months.
            Microsoft.Xna.Framework.Input.Touch.TouchPanel.EnabledGestures =
                Microsoft.Xna.Framework.Input.Touch.GestureType.DragComplete |
                Microsoft.Xna.Framework.Input.Touch.GestureType.HorizontalDrag;

            // Set to day 1 so it compares cleanly with the first-of-month values in EarliestMonth
            // and LatestMonth.
            CurrentMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            // The title shows the month name and two-digit year in lower case, formatted with the
            // current culture.
            PageTitle.Text = CurrentMonth.ToString("MMMM yy").ToLower();
        }

        /// <summary>
        /// Readies sessionsSB for a fresh set of animations. It creates the storyboard once, then
        /// stops any running animation and drops the old children, whose targets are about to be
        /// removed from the grid.
        /// </summary>
        private void prepareStoryBoard()
        {
            if (sessionsSB == null)
            {
                sessionsSB = new Storyboard();
            }

            sessionsSB.Stop();
            sessionsSB.Children.Clear();
        }


        // FB login completed
        private void facebookControl_LoginCompleted(object sender, bool successful, object result)
        {
            // The login overlay is hidden whether or not login worked.
            this.facebookControl.Visibility = System.Windows.Visibility.Collapsed;

            if (!successful)
            {
                MessageBox.Show("Facebook login failed!");
                return;
            }

            // The next step comes through MyIDLoaded once the ID is known.
            this.facebookControl.GetMyID();
        }


        // FB user ID loaded
        private void facebookControl_MyIDLoaded(object sender, bool successful, object result)
        {
            if (!successful)
            {
                MessageBox.Show("Facebook login failed!");
                return;
            }

            FBUser user = (FBUser)result;

            // Stores the ID in User and in persistent settings; the upload sends it as the fid
            // field.
            User.FBID = user.ID;
            Settings.SaveValue("FBID", User.FBID);

            // Uploads for Facebook only; the wall post happens in
            // webClientFB_UploadStringCompleted once the server returns an ID.
            UploadFacebookTwitter(true, false);
        }

        // FB exporting
        private void facebookControl_PostToWallDone(object sender, bool successful, object result)
        {
            // Hides the dialog shown by UploadFacebookTwitter, which stays up across both the
            // server call and the wall post.
            progress.Hide();
            if (!successful)
            {
                // On failure the control's result is cast to string and shown as the error text.
                MessageBox.Show("Can't post on your wall!\r\nError: " + (string)result);
                return;
            }

            MessageBox.Show("Successfully posted your score on your facebook wall!", "G-Sports", MessageBoxButton.OK);
        }

        // Twitter login completed
        private void twitterControl_LoginCompleted(object sender, bool successful, object result)
        {
            // All UI work in the Twitter handlers is queued through the Dispatcher, so it reaches
            // the UI thread whatever thread raises the event.
            Dispatcher.BeginInvoke(() =>
            {
                twitterControl.Visibility = System.Windows.Visibility.Collapsed;
            });

            if (!successful)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show("Twitter login failed!");
                });
                return;
            }

            // Copies the credentials from the control into User and persists them, so
            // btnTwitter_Click can hand them back to the control next time.
            User.Tw_userScreenName = twitterControl.UserScreenName;
            User.Tw_userID = twitterControl.UserID;
            User.Tw_accessTokenSecret = twitterControl.AccessTokenSecret;
            User.Tw_accessToken = twitterControl.AccessToken;

            Settings.SaveValue("Tw_accessToken", User.Tw_accessToken);
            Settings.SaveValue("Tw_accessTokenSecret", User.Tw_accessTokenSecret);
            Settings.SaveValue("Tw_userID", User.Tw_userID);
            Settings.SaveValue("Tw_userScreenName", User.Tw_userScreenName);

            // Uploads for Twitter only; the tweet is sent once the server returns an ID.
            UploadFacebookTwitter(false, true);
        }

        // Twitter exporting
        private void twitterControl_PostToWallDone(object sender, bool successful, object result)
        {
            Dispatcher.BeginInvoke(() =>
            {
                progress.Hide();
            });

            if (!successful)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show("Can't post your Twitter message!\r\nError: " + (string)result);
                });
                return;
            }

            Dispatcher.BeginInvoke(() =>
            {
                MessageBox.Show("Successfully sent your message to Twitter!", "G-Sports", MessageBoxButton.OK);
            });
        }

        /// <summary>
        /// While the options panel is open, Back returns to the list and cancels the navigation
        /// instead of leaving the page.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            if (this.canvasOptions.Visibility == Visibility.Visible)
            {
                scrollView.Visibility = Visibility.Visible;
                canvasOptions.Visibility = Visibility.Collapsed;
                e.Cancel = true;
                return;
            }
            base.OnBackKeyPress(e);
        }

        /// <summary>
        /// Rebuilds Sessions from disk. Each .dat file in Sessions is a key=value text file, and
        /// its file name, lower-cased and without the extension, serves both as the session ID and
        /// as its timestamp. A file that fails to open or parse is skipped and not counted. With no
        /// readable file, or no Sessions folder, it shows a message and navigates back; otherwise
        /// it widens the month range to include CurrentMonth and calls loadSessions. It also runs
        /// again after a delete.
        /// </summary>
        private void firstLoadSessions()
        {
            Sessions.Clear();

            bool noFilesFound = false;

            try
            {
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                int i = 0;

                // GetFileNames returns bare names, so the folder prefix is added again when each
                // file is opened.
                foreach (string dFile in store.GetFileNames("Sessions\\*.dat"))
                {
                    // The extension is checked again, case-insensitively, on the returned names.
                    if (!dFile.ToLower().EndsWith(".dat"))
                        continue;

                    Session session = new Session();
                    StreamReader file = null;

                    try
                    {
                        file = new StreamReader(new IsolatedStorageFileStream("Sessions\\" + dFile, FileMode.Open, store));
                        string line = "";

                        while ((line = file.ReadLine()) != null)
                        {
                            // Blank lines and lines without '=' are ignored; lines with unknown
                            // keys fall through every test.
                            if (line.Length <= 0 || !line.Contains("="))
                                continue;

                            // Only the text between the first '=' and any second '=' is used as
                            // the value.
                            string[] sline = line.Split('=');

                            if (sline[0] == "name")
                            {
                                session.SessionName = sline[1];
                            }
                            if (sline[0] == "activity")
                            {
                                // The stored number is cast to the Activities enum; its int value
                                // also indexes Settings.Activities for display.
                                session.Activity = (Session.Activities)Convert.ToInt32(sline[1]);
                            }
                            if (sline[0] == "elapsedtime")
                            {
                                // The stored elapsedtime value goes into AddSeconds, not into
                                // ElapsedTime.
                                session.AddSeconds = Convert.ToInt64(sline[1]);
                            }
                            if (sline[0] == "calories")
                            {
                                // Numbers are parsed with the invariant culture, so the files use
                                // '.' as the decimal separator whatever the phone's language.
                                session.Calories = Convert.ToDouble(sline[1], CultureInfo.InvariantCulture);
                            }
                            if (sline[0] == "distance")
                            {
                                session.Distance = Convert.ToDouble(sline[1], CultureInfo.InvariantCulture);
                            }
                            if (sline[0] == "maxspeed")
                            {
                                session.MaxSpeed = Convert.ToDouble(sline[1], CultureInfo.InvariantCulture);
                            }
                            if (sline[0] == "maxaltitude")
                            {
                                session.MaxAltitude = Convert.ToDouble(sline[1], CultureInfo.InvariantCulture);
                            }
                        }

                        file.Close();

                        // The ID is read by fixed positions: characters 0-3 give the year, 4-5 the
                        // month, 6-7 the day, index 8 is skipped, then 9-10 give the hour, 11-12
                        // the minute and 13-14 the second. A name that is too short or not numeric
                        // throws, and the catch below skips the file.
                        session.SessionID = dFile.ToLower().Replace(".dat", "");
                        string sid = session.SessionID;
                        int year = Convert.ToInt32(sid.Substring(0, 4));
                        int month = Convert.ToInt32(sid.Substring(4, 2));
                        int day = Convert.ToInt32(sid.Substring(6, 2));
                        int hour = Convert.ToInt32(sid.Substring(9, 2));
                        int minute = Convert.ToInt32(sid.Substring(11, 2));
                        int second = Convert.ToInt32(sid.Substring(13, 2));

                        session.Date = new DateTime(year, month, day, hour, minute, second);

                        // Tracks the range of months that contain sessions. After the loop the
                        // range is widened to include CurrentMonth, and swipes are clamped to it.
                        if (new DateTime(year, month, 1) < EarliestMonth)
                        {
                            EarliestMonth = new DateTime(year, month, 1);
                        }

                        if (new DateTime(year, month, 1) > LatestMonth)
                        {
                            LatestMonth = new DateTime(year, month, 1);
                        }

                        Sessions.Add(session);
                        // Counts only the sessions that parsed fully.
                        i++;
                    }
                    catch
                    {
                        // A bad file is closed and skipped, and the loop goes on with the next
                        // one.
                        if (file != null)
                            file.Close();
                    }
                }

                store.Dispose();

                if (i < 1)
                {
                    noFilesFound = true;
                }
            }
            catch (DirectoryNotFoundException)
            {
                // No Sessions folder yet means there are no sessions.
                noFilesFound = true;
            }

            if (noFilesFound)
            {
                MessageBox.Show(lang.AppResources.nosessionsfound, "G-Sports", MessageBoxButton.OK);
                // Leaves the page when there is nothing to list; this also happens when the last
                // session was just deleted.
                NavigationService.GoBack();
                return;
            }

            // Keeps the current month reachable by swipes even when all sessions lie before or
            // after it.
            if (LatestMonth < CurrentMonth)
            {
                LatestMonth = CurrentMonth;
            }

            if (EarliestMonth > CurrentMonth)
            {
                EarliestMonth = CurrentMonth;
            }

            loadSessions();
        }

        /// <summary>
        /// Rebuilds the grid for CurrentMonth. Each matching session gets a row with a
        /// SessionElement in column 0 and an 80x80 options button in column 1. Both start invisible
        /// and tipped back 90 degrees about X, and four animations flip and fade them in. Rows are
        /// staggered by 40 ms and each button trails its element by 100 ms. For example, the third
        /// row's element starts at 80 ms and its button at 180 ms, each running for 200 ms.
        /// </summary>
        private void loadSessions()
        {
            prepareStoryBoard();

            double beginTime = 0;

            // remove elements
            this.mainGrid.Children.Clear();
            // Clearing children and rows drops the previous month's controls; after
            // prepareStoryBoard, sessionsSB no longer targets them.
            this.mainGrid.RowDefinitions.Clear();

            // add elements
            int i = 0;

            // Sessions keeps the order in which the files were listed, and no sorting happens
            // here. Each element's subtitle joins the short date and time, the activity name and
            // the formatted elapsed time with " - ".
            foreach (Session s in Sessions)
            {
                if ((s.Date.Month == CurrentMonth.Month) && (s.Date.Year == CurrentMonth.Year))
                {
                    PlaneProjection se_planeProjection = new PlaneProjection();
                    se_planeProjection.RotationX = -90;
                    se_planeProjection.RotationY = 0;

                    PlaneProjection btn_planeProjection = new PlaneProjection();
                    se_planeProjection.RotationX = -90;
                    se_planeProjection.RotationY = 0;

                    // add new ElementLibrary.SessionElement
                    ElementLibrary.SessionElement se = new ElementLibrary.SessionElement("se" + i.ToString(), s.SessionName, s.Date.ToShortDateString() + " " + s.Date.ToShortTimeString() + " - " + Settings.Activities[(int)s.Activity] + " - " + Calculations.MSToTime(s.ElapsedTime));
                    // Opacity 0 and the -90 degree projection are the start values the animations
                    // move from, and they keep rows hidden until sessionsSB runs.
                    se.Opacity = 0;
                    se.Projection = se_planeProjection;
                    // BitmapCache lets the projection and opacity animations work on a cached
                    // bitmap of the element.
                    se.CacheMode = new BitmapCache();

                    RowDefinition rd = new RowDefinition();
                    // Each row is at least as tall as its element.
                    rd.MinHeight = se.Height;
                    mainGrid.RowDefinitions.Add(rd);

                    se.SetValue(Grid.RowProperty, i);
                    se.SetValue(Grid.ColumnProperty, 0);

                    this.mainGrid.Children.Add(se);

                    // add new options button
                    PictureButton button = new PictureButton();
                    button.Opacity = 0;
                    button.Projection = btn_planeProjection;
                    button.CacheMode = new BitmapCache();
                    // The button carries the session ID in Name and the element's title in Tag;
                    // btnOptions_Click reads both back.
                    button.Name = s.SessionID;
                    button.Tag = se.Title;
                    button.Width = 80;
                    button.Height = 80;
                    button.Click += btnOptions_Click;

                    // Chooses the icon by theme: the plain options icon when the phone background
                    // resource is opaque black, the black variant otherwise.
                    if (this.Resources["PhoneBackgroundColor"].ToString() == "#FF000000")
                    {
                        button.BackgroundImg = "/RennoTro;component/gfx/sessions/options.png";
                        button.BackgroundPressed = "/RennoTro;component/gfx/sessions/options.png";
                    }
                    else
                    {
                        button.BackgroundImg = "/RennoTro;component/gfx/sessions/options_black.png";
                        button.BackgroundPressed = "/RennoTro;component/gfx/sessions/options_black.png";
                    }

                    button.SetValue(Grid.RowProperty, i);
                    button.SetValue(Grid.ColumnProperty, 1);

                    this.mainGrid.Children.Add(button);

                    // Animations
                    DoubleAnimation rot1 = CreateRotationAnimation(se, -90, 0, 200, beginTime, EasingMode.EaseInOut);
                    DoubleAnimation opa1 = CreateOpacityAnimation(se, 0, 1, 200, beginTime, EasingMode.EaseIn);
                    // The element's rotation and fade start together at beginTime; the button's
                    // pair below starts 100 ms later.
                    sessionsSB.Children.Add(rot1);
                    sessionsSB.Children.Add(opa1);


                    DoubleAnimation rot2 = CreateRotationAnimation(button, -90, 0, 200, beginTime + 100, EasingMode.EaseInOut);
                    DoubleAnimation opa2 = CreateOpacityAnimation(button, 0, 1, 200, beginTime + 100, EasingMode.EaseIn);
                    sessionsSB.Children.Add(rot2);
                    sessionsSB.Children.Add(opa2);

                    // Each following row starts 40 ms later, so rows overlap while they flip in.
                    beginTime += 40;
                    i++;
                }
            }

            // Grid height assumes 80 pixels per row, matching the button height; a month with no
            // session gives 0.
            mainGrid.Height = i * 80;

            // Starts only after the entrance storyboard has finished. If it has not,
            // NavToSessionsSB_Completed starts it instead, so the order of the two events does not
            // matter.
            if (SchwenkEinCompleted)
            {
                sessionsSB.Begin();
            }

            SessionsLoadCompleted = true;
        }

        /// <summary>
        /// Builds a cubic-eased animation of the target's PlaneProjection.RotationX from 'from' to
        /// 'value'. It starts beginTime ms into the storyboard and lasts 'milliseconds'. The
        /// target's Projection must already be a PlaneProjection, or the property path cannot
        /// resolve when the storyboard starts. HoldEnd keeps the final angle after the animation
        /// ends.
        /// </summary>
        public static DoubleAnimation CreateRotationAnimation(DependencyObject obj, double from, double value, double milliseconds, double beginTime, EasingMode easing = EasingMode.EaseInOut)
        {
            CubicEase cubic = new CubicEase()
            {
                EasingMode = easing
            };

            DoubleAnimation animation = new DoubleAnimation();
            PropertyPath path = new PropertyPath("(UIElement.Projection).(PlaneProjection.RotationX)");


            animation.BeginTime = TimeSpan.FromMilliseconds(beginTime);
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(milliseconds));
            animation.From = from;
            animation.To = value;
            animation.FillBehavior = FillBehavior.HoldEnd;
            animation.EasingFunction = cubic;

            Storyboard.SetTarget(animation, obj);
            Storyboard.SetTargetProperty(animation, path);

            return animation;
        }

        /// <summary>
        /// Same shape as CreateRotationAnimation, but for UIElement.Opacity and with EaseIn as the
        /// default easing; HoldEnd keeps the element at its final opacity.
        /// </summary>
        public static DoubleAnimation CreateOpacityAnimation(DependencyObject obj, double from, double value, double milliseconds, double beginTime, EasingMode easing = EasingMode.EaseIn)
        {
            CubicEase cubic = new CubicEase()
            {
                EasingMode = easing
            };

            DoubleAnimation animation = new DoubleAnimation();
            PropertyPath path = new PropertyPath("(UIElement.Opacity)");

            animation.BeginTime = TimeSpan.FromMilliseconds(beginTime);
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(milliseconds));
            animation.From = from;
            animation.To = value;
            animation.FillBehavior = FillBehavior.HoldEnd;
            animation.EasingFunction = cubic;

            Storyboard.SetTarget(animation, obj);
            Storyboard.SetTargetProperty(animation, path);

            return animation;
        }

        /// <summary>
        /// Records which session the options panel acts on, then swaps the list for the options
        /// panel.
        /// </summary>
        private void btnOptions_Click(object sender, RoutedEventArgs e)
        {
            SessionID = ((PictureButton)sender).Name;
            SessionName = (string)((PictureButton)sender).Tag;
            this.scrollView.Visibility = Visibility.Collapsed;
            this.canvasOptions.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// After confirmation, deletes the session's .dat and .gps files, each in its own try so
        /// that a missing GPS file does not stop the rest. It then returns to the list and rereads
        /// everything from disk; if that was the last session, firstLoadSessions leaves the page.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(lang.AppResources.deletesession, "G-Sports", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();

                try
                {
                    store.DeleteFile("Sessions\\" + SessionID + ".dat");
                }
                catch { }

                try
                {
                    store.DeleteFile("Sessions\\" + SessionID + ".gps");
                }
                catch { }

                store.Dispose();

                this.scrollView.Visibility = Visibility.Visible;
                this.canvasOptions.Visibility = Visibility.Collapsed;

                firstLoadSessions();
            }
        }

        /// <summary>
        /// Loads the selected session into the main page on a background worker and navigates back
        /// when done. While MainPage.IsTraining is set, the user must first confirm the localized
        /// warning, and Cancel aborts.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            if (MainPage.IsTraining)
            {
                if (MessageBox.Show(lang.AppResources.sessionloadwarning, "G-Sports", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                {
                    return;
                }
            }

            if (progress == null)
            {
                progress = new Phone.Controls.ProgressDialog();
            }

            // The worker and its handlers are created once per page instance, so repeated loads do
            // not attach the handlers twice.
            if (backgroundWorker == null)
            {
                backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
                backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
            }

            progress.ProgressType = Phone.Controls.ProgressTypes.Animate;
            // Progress reporting stays off, so the empty ProgressChanged handler is never called
            // and the dialog only animates.
            backgroundWorker.WorkerReportsProgress = false;
            progress.Show();
            backgroundWorker.RunWorkerAsync();
        }

        void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs whether LoadSession returned or threw; in both cases the dialog is hidden and the
        /// page goes back.
        /// </summary>
        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                progress.Hide();
            });
            NavigationService.GoBack();
        }

        /// <summary>
        /// Runs on a worker thread, so the progress animation keeps running during the call.
        /// </summary>
        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Settings.mainPage.LoadSession(SessionID, false);
        }

        /// <summary>
        /// Exports the selected session by e-mail through a server, but without an e-mail address
        /// it sends the user to Settings instead. It re-reads the .dat file with its rounds and the
        /// .gps track, formats every value with Calculations and the localized units, and posts the
        /// form; webClient_UploadStringCompleted reports the answer. Any exception while reading or
        /// building closes the file and store and shows its message.
        /// </summary>
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            if (User.EMail.Trim().Length < 1)
            {
                MessageBox.Show(lang.AppResources.enteremail, "G-Sports", MessageBoxButton.OK);
                NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.Relative));
                return;
            }

            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            StreamReader file = null;

            Session session = new Session();
            // Starts empty, so the track field is simply empty when no .gps file can be read.
            session.geoPositions = new List<GeoPosition<GeoCoordinate>>();

            try
            {
                file = new StreamReader(new IsolatedStorageFileStream("Sessions\\" + SessionID + ".dat", FileMode.Open, store));
                string line = "";

                while ((line = file.ReadLine()) != null)
                {
                    if (line.Length <= 0 || !line.Contains("="))
                        continue;

                    string[] sline = line.Split('=');

                    if (sline[0] == "name")
                    {
                        session.SessionName = sline[1];
                    }
                    if (sline[0] == "activity")
                    {
                        session.Activity = (Session.Activities)Convert.ToInt32(sline[1]);
                    }
                    if (sline[0] == "elapsedtime")
                    {
                        session.AddSeconds = Convert.ToInt64(sline[1]);
                    }
                    if (sline[0] == "calories")
                    {
                        session.Calories = Convert.ToDouble(sline[1], CultureInfo.InvariantCulture);
                    }
                    if (sline[0] == "distance")
                    {
                        session.Distance = Convert.ToDouble(sline[1], CultureInfo.InvariantCulture);
                    }
                    if (sline[0] == "maxspeed")
                    {
                        session.MaxSpeed = Convert.ToDouble(sline[1], CultureInfo.InvariantCulture);
                    }
                    if (sline[0] == "maxaltitude")
                    {
                        session.MaxAltitude = Convert.ToDouble(sline[1], CultureInfo.InvariantCulture);
                    }
                    // A round line holds '|'-separated fields. Field 0 is not read; fields 1-5 are
                    // calories, distance, elapsed time, max altitude and max speed. Each round's
                    // calories, distance and time are also summed into the session's Remove
                    // totals.
                    if (sline[0] == "round")
                    {
                        string[] RoundParams = sline[1].Split('|');
                        Round round = new Round();
                        round.Calories = Convert.ToDouble(RoundParams[1], CultureInfo.InvariantCulture);
                        round.Distance = Convert.ToDouble(RoundParams[2], CultureInfo.InvariantCulture);
                        round.ElapsedTime = Convert.ToInt64(RoundParams[3]);
                        round.MaxAltitude = Convert.ToDouble(RoundParams[4], CultureInfo.InvariantCulture);
                        round.MaxSpeed = Convert.ToDouble(RoundParams[5], CultureInfo.InvariantCulture);

                        session.RemoveCalories += round.Calories;
                        session.RemoveDistance += round.Distance;
                        session.RemoveElapsedTime += round.ElapsedTime;

                        session.Rounds.Add(round);
                    }
                }

                file.Close();

                // GPS reading has its own try: a missing .gps file or a bad line ends the track at
                // that point, but the points already read are kept and the export goes on.
                try
                {
                    file = new StreamReader(new IsolatedStorageFileStream("Sessions\\" + SessionID + ".gps", FileMode.Open, store));
                    line = "";

                    while ((line = file.ReadLine()) != null)
                    {
                        // Each line is timestamp, latitude, longitude, altitude and an optional
                        // accuracy, separated by commas.
                        string[] gpsParams = line.Split(',');

                        // The timestamp is 17 digits, yyyyMMddHHmmssfff, optionally followed by
                        // '-' and a UTC offset in minutes. A double dash gives three parts and
                        // marks a negative offset: '...-60' yields +60 minutes, while '...--60'
                        // yields -60.
                        string[] gpsdatetime = gpsParams[0].Split('-');

                        int Year = Convert.ToInt32(gpsdatetime[0].Substring(0, 4));
                        int Month = Convert.ToInt32(gpsdatetime[0].Substring(4, 2));
                        int Day = Convert.ToInt32(gpsdatetime[0].Substring(6, 2));
                        int Hour = Convert.ToInt32(gpsdatetime[0].Substring(8, 2));
                        int Minute = Convert.ToInt32(gpsdatetime[0].Substring(10, 2));
                        int Second = Convert.ToInt32(gpsdatetime[0].Substring(12, 2));
                        int MilliSecond = Convert.ToInt32(gpsdatetime[0].Substring(14, 3));

                        // With no dash, the last part is the 17-digit stamp itself, which
                        // overflows Int32, so the empty catch leaves the offset at 0.
                        int minutes = 0;
                        try
                        {
                            minutes = Convert.ToInt32(gpsdatetime[gpsdatetime.Length - 1]);
                            if (gpsdatetime.Length > 2)
                            {
                                minutes = minutes * -1;
                            }
                        }
                        catch
                        {
                        }

                        double Latitude = Convert.ToDouble(gpsParams[1], CultureInfo.InvariantCulture);
                        double Longitude = Convert.ToDouble(gpsParams[2], CultureInfo.InvariantCulture);
                        double Altitude = Convert.ToDouble(gpsParams[3], CultureInfo.InvariantCulture);
                        // Stays NaN when the accuracy field is missing or cannot be parsed.
                        double Accuracy = Double.NaN;

                        try
                        {
                            if (gpsParams.Count() > 4)
                            {
                                Accuracy = Convert.ToDouble(gpsParams[4], CultureInfo.InvariantCulture);
                            }
                        }
                        catch
                        {
                            Accuracy = Double.NaN;
                        }

                        // Keeps a point only if 0 < accuracy < Settings.MaxAccuracy; NaN fails
                        // both comparisons, so points without an accuracy are dropped.
                        if (!((Accuracy < Settings.MaxAccuracy) && (Accuracy > 0)))
                            continue;

                        GeoPosition<GeoCoordinate> gpsData = new GeoPosition<GeoCoordinate>(new DateTimeOffset(Year, Month, Day, Hour, Minute, Second, MilliSecond, new TimeSpan(0,minutes,0)),new GeoCoordinate(Latitude, Longitude, Altitude));
                        gpsData.Location.HorizontalAccuracy = Accuracy;

                        session.geoPositions.Add(gpsData);
                    }

                    file.Close();
                }
                catch
                {
                    // Also reached when the .gps file does not exist; file then still refers to
                    // the closed .dat reader, and closing it again has no effect.
                    file.Close();
                }

                store.Dispose();

                // Average speed in km/h is meters/1000 divided by milliseconds/3,600,000. For
                // example, 5000 m in 1,800,000 ms gives 5 / 0.5 = 10. With zero elapsed time the
                // double division yields infinity or NaN rather than throwing.
                double AvgSpeed = (session.Distance / 1000) / (session.ElapsedTime / 3600000d);

                // Every value is URL-encoded on its own and joined into a form body; version is
                // appended without encoding.
                string PostData = "email=" + HttpUtility.UrlEncode(User.EMail)  +
                                  "&name=" + HttpUtility.UrlEncode(session.SessionName) +
                                  "&activity=" + HttpUtility.UrlEncode(Settings.Activities[(int)session.Activity]) +
                                  "&elapsedTime=" + HttpUtility.UrlEncode(Calculations.MSToTime(session.ElapsedTime)) +
                                  "&calories=" + HttpUtility.UrlEncode(session.Calories.ToString("0") + " " + lang.AppResources.kcal) +
                                  "&distance=" + HttpUtility.UrlEncode(Calculations.MetersToUnit(session.Distance)) +
                                  "&maxspeed=" + HttpUtility.UrlEncode(Calculations.KphToUnit(session.MaxSpeed)) +
                                  "&maxpace=" + HttpUtility.UrlEncode(Calculations.KphToPace(session.MaxSpeed)) +
                                  "&maxaltitude=" + HttpUtility.UrlEncode(Calculations.MetersToAlt(session.MaxAltitude)) +
                                  "&speed=" + HttpUtility.UrlEncode(Calculations.KphToUnit(AvgSpeed)) +
                                  "&pace=" + HttpUtility.UrlEncode(Calculations.KphToPace(AvgSpeed)) +
                                  "&language=" + HttpUtility.UrlEncode(lang.AppResources.language) +
                                  "&version=" + Settings.Version;

                // Rounds become the numbered fields round0, round1 and so on. Each is one encoded
                // string of eight '|'-separated values: time, distance, average speed, average
                // pace, calories, max speed, max pace and max altitude.
                if (session.Rounds.Count > 0)
                {
                    for (int i = 0; i < session.Rounds.Count; i++)
                    {
                        Round r = session.Rounds[i];

                        double R_AvgSpeed = (r.Distance / 1000) / (r.ElapsedTime / 3600000d);

                        PostData +=
                            "&round" + i.ToString() + "=" + HttpUtility.UrlEncode(Calculations.MSToTime(r.ElapsedTime) + "|" +
                            Calculations.MetersToUnit(r.Distance) + "|" +
                            Calculations.KphToUnit(R_AvgSpeed) + "|" +
                            Calculations.KphToPace(R_AvgSpeed) + "|" +
                            r.Calories.ToString("0") + " " + lang.AppResources.kcal + "|" +
                            Calculations.KphToUnit(r.MaxSpeed) + "|" +
                            Calculations.KphToPace(r.MaxSpeed) + "|" +
                            Calculations.MetersToAlt(r.MaxAltitude));
                    }
                }

                // The whole track goes into the single data field. Each point is longitude,
                // latitude, altitude, accuracy and timestamp, longitude first, with eight decimals
                // for coordinates and one for altitude and accuracy. A non-positive altitude or
                // accuracy is sent as 0.
                PostData += "&data=";

                if ((session.geoPositions != null) && (session.geoPositions.Count > 0))
                {
                    for (int i = 0; i < session.geoPositions.Count; i++)
                    {
                        PostData += HttpUtility.UrlEncode(session.geoPositions[i].Location.Longitude.ToString("0.00000000", CultureInfo.InvariantCulture) + "," +
                          session.geoPositions[i].Location.Latitude.ToString("0.00000000", CultureInfo.InvariantCulture) + ",");

                        if (session.geoPositions[i].Location.Altitude > 0)
                        {
                            PostData += HttpUtility.UrlEncode(session.geoPositions[i].Location.Altitude.ToString("0.0", CultureInfo.InvariantCulture) + ",");
                        }
                        else
                        {
                            PostData += HttpUtility.UrlEncode("0,");
                        }

                        if (session.geoPositions[i].Location.HorizontalAccuracy > 0)
                        {
                            PostData += HttpUtility.UrlEncode(session.geoPositions[i].Location.HorizontalAccuracy.ToString("0.0", CultureInfo.InvariantCulture) + ",");
                        }
                        else
                        {
                            PostData += HttpUtility.UrlEncode("0,");
                        }

                        // The timestamp is written from the point's own date and time fields with
                        // a literal 'Z' appended, and a trailing space separates the points.
                        PostData += HttpUtility.UrlEncode(session.geoPositions[i].Timestamp.ToString("yyyy'-'MM'-'dd'_'HH':'mm':'ss'Z'", CultureInfo.InvariantCulture) + " ");
                    }
                }

                // The dialog is shown only after the body is built, so a read failure does not
                // leave it open.
                if (progress == null)
                {
                    progress = new Phone.Controls.ProgressDialog();
                }
                progress.ProgressType = Phone.Controls.ProgressTypes.Animate;
                progress.Show();

                WebClient webClient = new WebClient();
                webClient.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(webClient_UploadStringCompleted);
                // The answer is handled in webClient_UploadStringCompleted.
                webClient.UploadStringAsync(new Uri("http://service.example/mail.php"), "POST", PostData);
            }
            catch (Exception ex)
            {
                if (file != null)
                    file.Close();
                store.Dispose();
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// A server reply of "0" means success and shows the localized message. Any other reply
        /// text is shown as is, and a transport error shows its message.
        /// </summary>
        void webClient_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                progress.Hide();
            });

            try
            {
                if (e.Error == null)
                {
                    if (e.Result == "0")
                    {
                        MessageBox.Show(lang.AppResources.exportsuccessful);
                    }
                    else
                    {
                        MessageBox.Show(e.Result);
                    }
                }
                else
                {
                    MessageBox.Show("Error: " + e.Error.Message);
                }
            }
            catch
            {
                MessageBox.Show("Error: " + e.Error.Message);
            }
        }


        /// <summary>
        /// True when the text parses as an Int32 under the current culture; text with non-digits,
        /// or beyond the Int32 range, returns false.
        /// </summary>
        public static bool IsInteger(string theValue)
        {
            try
            {
                Convert.ToInt32(theValue);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Completes the social upload, where a numeric reply is the server's ID for the uploaded
        /// session. The ID ends the wall post's link for Facebook and the short link added to the
        /// tweet. Which of the two runs depends on whether UploadFacebookTwitter set wp or
        /// TwitterMessage. A non-numeric reply is shown as text.
        /// </summary>
        void webClientFB_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                progress.Hide();
            });

            try
            {
                if (e.Error == null)
                {
                    if (IsInteger(e.Result))
                    {
                        if (this.wp != null)
                        {
                            this.wp.TheLink = "http://service.example/t/" + e.Result;
                            // The dialog is already hidden here; PostToWallDone hides it again and
                            // reports the result.
                            this.facebookControl.PostToWall(wp);
                        }

                        if (!String.IsNullOrEmpty(TwitterMessage))
                        {
                            TwitterMessage += "http://short.example/" + e.Result;
                            this.twitterControl.PostToWall(TwitterMessage);
                        }
                    }
                    else
                    {
                        MessageBox.Show(e.Result);
                    }
                }
                else
                {
                    MessageBox.Show("Error: " + e.Error.Message);
                }
            }
            catch
            {
                MessageBox.Show("Error: " + e.Error.Message);
            }
        }

        /// <summary>
        /// Runs the entrance storyboard each time the page is shown. Removing the handler before
        /// adding it keeps exactly one subscription across repeated navigations.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.NavToSessionsSB.Completed -= new EventHandler(NavToSessionsSB_Completed);
            this.NavToSessionsSB.Completed += new EventHandler(NavToSessionsSB_Completed);
            this.NavToSessionsSB.Begin();
        }

        /// <summary>
        /// Starts the row animations if loadSessions has already built them; otherwise the flag
        /// lets loadSessions start them itself.
        /// </summary>
        private void NavToSessionsSB_Completed(object sender, EventArgs e)
        {
            if (SessionsLoadCompleted && sessionsSB != null && sessionsSB.Children.Count > 0)
            {
                sessionsSB.Begin();
            }

            SchwenkEinCompleted = true;
        }

        /// <summary>
        /// Reads every queued gesture. The first HorizontalDrag with a non-zero delta in a drag
        /// moves one month: a left swipe (negative X) goes forward, a right swipe goes back. It
        /// then clamps the month, updates the title and queues loadSessions. Later samples of the
        /// same drag are ignored until DragComplete.
        /// </summary>
        private void LayoutRoot_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            while (Microsoft.Xna.Framework.Input.Touch.TouchPanel.IsGestureAvailable)
            {
                Microsoft.Xna.Framework.Input.Touch.GestureSample gs = Microsoft.Xna.Framework.Input.Touch.TouchPanel.ReadGesture();
                
                if (gs.GestureType == Microsoft.Xna.Framework.Input.Touch.GestureType.HorizontalDrag && !IgnoreDrag)
                {
                    if (gs.Delta.X != 0)
                    {
                        IgnoreDrag = true;
                        
                        if (gs.Delta.X < 0)
                        {
                            CurrentMonth = CurrentMonth.AddMonths(1);
                        }
                        else if (gs.Delta.X > 0)
                        {
                            CurrentMonth = CurrentMonth.AddMonths(-1);
                        }

                        // Clamping keeps the month within the months that hold sessions plus the
                        // current month. For example, at LatestMonth a left swipe leaves the month
                        // unchanged but still reloads the list.
                        if (CurrentMonth < EarliestMonth)
                        {
                            CurrentMonth = EarliestMonth;
                        }

                        if (CurrentMonth > LatestMonth)
                        {
                            CurrentMonth = LatestMonth;
                        }

                        PageTitle.Text = CurrentMonth.ToString("MMMM yy").ToLower();
                        // The rebuild is queued rather than run inline, so the gesture loop
                        // finishes first.
                        Dispatcher.BeginInvoke(() =>
                        {
                            loadSessions();
                        });
                    }
                }
                else if (gs.GestureType == Microsoft.Xna.Framework.Input.Touch.GestureType.DragComplete)
                {
                    IgnoreDrag = false;
                }

            }
        }

        /// <summary>
        /// Shows the Facebook control for login; the rest of the export follows from
        /// LoginCompleted.
        /// </summary>
        private void btnFacebook_Click(object sender, RoutedEventArgs e)
        {
            this.facebookControl.Visibility = System.Windows.Visibility.Visible;
            this.facebookControl.Login();
        }

        private void btnTwitter_Click(object sender, RoutedEventArgs e)
        {
            // Hands the saved Twitter credentials to the control before logging in; LoginCompleted
            // then stores whatever the control ends up with.
            this.twitterControl.AccessToken = User.Tw_accessToken;
            this.twitterControl.AccessTokenSecret = User.Tw_accessTokenSecret;
            this.twitterControl.UserID = User.Tw_userID;
            this.twitterControl.UserScreenName = User.Tw_userScreenName;

            this.twitterControl.Visibility = System.Windows.Visibility.Visible;
            this.twitterControl.Login();
        }

        /// <summary>
        /// Uploads the selected session to the server before posting to Facebook or Twitter. It
        /// reads the .dat file with its rounds and the .gps track as btnEmail_Click does. The form
        /// holds the user's Facebook and Twitter IDs, screen name, e-mail, the session ID as time,
        /// the summary values, the rounds and a track of coordinates only. The flags decide whether
        /// wp and TwitterMessage are prepared, and webClientFB_UploadStringCompleted uses them once
        /// the server answers. The progress dialog stays up from here until a post finishes or an
        /// error occurs.
        /// </summary>
        private void UploadFacebookTwitter(bool Facebook, bool Twitter)
        {
            if (progress == null)
            {
                progress = new Phone.Controls.ProgressDialog();
            }

            progress.ProgressType = Phone.Controls.ProgressTypes.Animate;
            progress.Show();

            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            StreamReader file = null;

            Session session = new Session();
            session.geoPositions = new List<GeoPosition<GeoCoordinate>>();

            try
            {
                // Reads the same key=value format as firstLoadSessions, plus the round lines.
                file = new StreamReader(new IsolatedStorageFileStream("Sessions\\" + SessionID + ".dat", FileMode.Open, store));
                string line = "";

                while ((line = file.ReadLine()) != null)
                {
                    if (line.Length <= 0 || !line.Contains("="))
                        continue;

                    string[] sline = line.Split('=');

                    if (sline[0] == "name")
                    {
                        session.SessionName = sline[1];
                    }
                    if (sline[0] == "activity")
                    {
                        session.Activity = (Session.Activities)Convert.ToInt32(sline[1]);
                    }
                    if (sline[0] == "elapsedtime")
                    {
                        session.AddSeconds = Convert.ToInt64(sline[1]);
                    }
                    if (sline[0] == "calories")
                    {
                        session.Calories = Convert.ToDouble(sline[1], CultureInfo.InvariantCulture);
                    }
                    if (sline[0] == "distance")
                    {
                        session.Distance = Convert.ToDouble(sline[1], CultureInfo.InvariantCulture);
                    }
                    if (sline[0] == "maxspeed")
                    {
                        session.MaxSpeed = Convert.ToDouble(sline[1], CultureInfo.InvariantCulture);
                    }
                    if (sline[0] == "maxaltitude")
                    {
                        session.MaxAltitude = Convert.ToDouble(sline[1], CultureInfo.InvariantCulture);
                    }
                    if (sline[0] == "round")
                    {
                        string[] RoundParams = sline[1].Split('|');
                        Round round = new Round();
                        round.Calories = Convert.ToDouble(RoundParams[1], CultureInfo.InvariantCulture);
                        round.Distance = Convert.ToDouble(RoundParams[2], CultureInfo.InvariantCulture);
                        round.ElapsedTime = Convert.ToInt64(RoundParams[3]);
                        round.MaxAltitude = Convert.ToDouble(RoundParams[4], CultureInfo.InvariantCulture);
                        round.MaxSpeed = Convert.ToDouble(RoundParams[5], CultureInfo.InvariantCulture);

                        session.RemoveCalories += round.Calories;
                        session.RemoveDistance += round.Distance;
                        session.RemoveElapsedTime += round.ElapsedTime;
                        session.Rounds.Add(round);
                    }
                }
                file.Close();

                try
                {
                    // GPS parsing follows the e-mail export: the same timestamp, offset and
                    // accuracy rules, and a failure ends the track without stopping the upload.
                    file = new StreamReader(new IsolatedStorageFileStream("Sessions\\" + SessionID + ".gps", FileMode.Open, store));
                    line = "";

                    while ((line = file.ReadLine()) != null)
                    {
                        string[] gpsParams = line.Split(',');

                        string[] gpsdatetime = gpsParams[0].Split('-');

                        int Year = Convert.ToInt32(gpsdatetime[0].Substring(0, 4));
                        int Month = Convert.ToInt32(gpsdatetime[0].Substring(4, 2));
                        int Day = Convert.ToInt32(gpsdatetime[0].Substring(6, 2));
                        int Hour = Convert.ToInt32(gpsdatetime[0].Substring(8, 2));
                        int Minute = Convert.ToInt32(gpsdatetime[0].Substring(10, 2));
                        int Second = Convert.ToInt32(gpsdatetime[0].Substring(12, 2));
                        int MilliSecond = Convert.ToInt32(gpsdatetime[0].Substring(14, 3));

                        int minutes = 0;
                        try
                        {
                            minutes = Convert.ToInt32(gpsdatetime[gpsdatetime.Length - 1]);
                            if (gpsdatetime.Length > 2)
                            {
                                minutes = minutes * -1;
                            }
                        }
                        catch
                        {
                        }

                        double Latitude = Convert.ToDouble(gpsParams[1], CultureInfo.InvariantCulture);
                        double Longitude = Convert.ToDouble(gpsParams[2], CultureInfo.InvariantCulture);
                        double Altitude = Convert.ToDouble(gpsParams[3], CultureInfo.InvariantCulture);
                        double Accuracy = Double.NaN;

                        try
                        {
                            if (gpsParams.Count() > 4)
                            {
                                Accuracy = Convert.ToDouble(gpsParams[4], CultureInfo.InvariantCulture);
                            }
                        }
                        catch
                        {
                            Accuracy = Double.NaN;
                        }

                        if (!((Accuracy < Settings.MaxAccuracy) && (Accuracy > 0)))
                            continue;

                        GeoPosition<GeoCoordinate> gpsData = new GeoPosition<GeoCoordinate>(new DateTimeOffset(Year, Month, Day, Hour, Minute, Second, MilliSecond, new TimeSpan(0,minutes,0)), new GeoCoordinate(Latitude, Longitude, Altitude));
                        gpsData.Location.HorizontalAccuracy = Accuracy;

                        session.geoPositions.Add(gpsData);
                    }

                    file.Close();
                }
                catch
                {
                    file.Close();
                }

                store.Dispose();

                // Same km/h formula as in the e-mail export.
                double AvgSpeed = (session.Distance / 1000) / (session.ElapsedTime / 3600000d);

                string PostData = "fid=" + HttpUtility.UrlEncode(User.FBID) + 
                                  "&tid=" + HttpUtility.UrlEncode(User.Tw_userID) +
                                  "&tname=" + HttpUtility.UrlEncode(User.Tw_userScreenName) +
                                  "&email=" + HttpUtility.UrlEncode(User.EMail) +
                                  "&time=" + HttpUtility.UrlEncode(SessionID) +
                                  "&name=" + HttpUtility.UrlEncode(session.SessionName) +
                                  "&activity=" + HttpUtility.UrlEncode(Settings.Activities[(int)session.Activity]) +
                                  "&elapsedTime=" + HttpUtility.UrlEncode(Calculations.MSToTime(session.ElapsedTime)) +
                                  "&calories=" + HttpUtility.UrlEncode(session.Calories.ToString("0") + " " + lang.AppResources.kcal) +
                                  "&distance=" + HttpUtility.UrlEncode(Calculations.MetersToUnit(session.Distance)) +
                                  "&maxspeed=" + HttpUtility.UrlEncode(Calculations.KphToUnit(session.MaxSpeed)) +
                                  "&maxpace=" + HttpUtility.UrlEncode(Calculations.KphToPace(session.MaxSpeed)) +
                                  "&maxaltitude=" + HttpUtility.UrlEncode(Calculations.MetersToAlt(session.MaxAltitude)) +
                                  "&speed=" + HttpUtility.UrlEncode(Calculations.KphToUnit(AvgSpeed)) +
                                  "&pace=" + HttpUtility.UrlEncode(Calculations.KphToPace(AvgSpeed)) +
                                  "&language=" + HttpUtility.UrlEncode(lang.AppResources.language) +
                                  "&version=" + Settings.Version;

                if (session.Rounds.Count > 0)
                {
                    for (int i = 0; i < session.Rounds.Count; i++)
                    {
                        Round r = session.Rounds[i];

                        double R_AvgSpeed = (r.Distance / 1000) / (r.ElapsedTime / 3600000d);

                        PostData +=
                            "&round" + i.ToString() + "=" + HttpUtility.UrlEncode(Calculations.MSToTime(r.ElapsedTime) + "|" +
                            Calculations.MetersToUnit(r.Distance) + "|" +
                            Calculations.KphToUnit(R_AvgSpeed) + "|" +
                            Calculations.KphToPace(R_AvgSpeed) + "|" +
                            r.Calories.ToString("0") + " " + lang.AppResources.kcal + "|" +
                            Calculations.KphToUnit(r.MaxSpeed) + "|" +
                            Calculations.KphToPace(r.MaxSpeed) + "|" +
                            Calculations.MetersToAlt(r.MaxAltitude));
                    }
                }

                // Here each point is only longitude and latitude followed by an encoded space;
                // altitude, accuracy and time are not sent.
                PostData += "&data=";

                if ((session.geoPositions != null) && (session.geoPositions.Count > 0))
                {
                    for (int i = 0; i < session.geoPositions.Count; i++)
                    {
                        PostData += HttpUtility.UrlEncode(session.geoPositions[i].Location.Longitude.ToString("0.00000000", CultureInfo.InvariantCulture) + "," +
                          session.geoPositions[i].Location.Latitude.ToString("0.00000000", CultureInfo.InvariantCulture) + ",");
                        PostData += HttpUtility.UrlEncode(" ");
                    }
                }

                // A fresh wall post is built for Facebook and cleared otherwise, so a post left
                // from an earlier upload is never sent.
                if (Facebook)
                {
                    this.wp = new FBWallPost(false);
                this.wp.TheDescription = Settings.Activities[(int)session.Activity] + ", " + Calculations.MSToTime(session.ElapsedTime) + ", " + Calculations.MetersToUnit(session.Distance) + "\n" + lang.AppResources.exportfacebook2;
                this.wp.TheMessage = lang.AppResources.exportfacebook;
                this.wp.TheName = "G-Sports";
                this.wp.ThePictureLink = "http://service.example/rennotro/fb_new.png";
                }
                else
                {
                    this.wp = null;
                }

                if (Twitter)
                {
            // The tweet starts with the localized text and a space; the short link is added when
            // the server replies.
            this.TwitterMessage = lang.AppResources.exporttwitter + " ";
            }
            else
            {
            this.TwitterMessage = String.Empty;
            }

                WebClient webClient = new WebClient();
                webClient.Headers["Content-Type"] = "application/x-www-form-urlencoded";
            // The social completion handler is attached here instead of the e-mail one, so the
            // reply is read as a session ID.
            webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(webClientFB_UploadStringCompleted);
                webClient.UploadStringAsync(new Uri("http://service.example/fb.php"), "POST", PostData);
            }
            catch (Exception ex)
            {
                if (file != null)
                    file.Close();
                store.Dispose();
                // Unlike in the e-mail path, the dialog is already visible at this point and must
                // be hidden on error.
                progress.Hide();
                MessageBox.Show("Error: " + ex.Message);
            }
        }
    }
}
