using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using FacebookApi;
using FacebookApi.Classes;
using RennoTro.lang;
using Microsoft.Devices;
using Microsoft.Devices.Radio;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Phone.Controls;
using TwitterApi;

namespace RennoTro
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// True from the moment btnStart_Click starts a session until it stops it or newSession
        /// resets it. It decides whether calories accumulate, whether fixes are stored and
        /// measured, whether speech is announced, and whether MyPositionChanged computes the
        /// multi-fix training speed or the two-fix resting speed.
        /// </summary>
        public static bool IsTraining = false;
        /// <summary>
        /// The session being recorded or shown. newSession replaces the object outright, so code
        /// holding an older reference keeps reading the old session; it carries the fix list,
        /// stopwatch, rounds and running totals.
        /// </summary>
        public static Session CurrentSession = new Session();
        /// <summary>
        /// Session ID restored at construction from the TmpSession folder, but only when the saved
        /// TmpIsTraining flag is also true; this page only reads and clears it.
        /// </summary>
        public static string TempSession = "";
        /// <summary>
        /// When set, the next OnNavigatedTo rebuilds the element grid through addElements and
        /// clears the flag again.
        /// </summary>
        public static bool ElementsChanged = false;
        /// <summary>
        /// Upper bound of the speed graph. Every assignment goes through checkgraphText, so the
        /// axis labels follow each intermediate value while addSpeedAltitude rebuilds the range;
        /// writing the backing field alone would leave the labels unchanged.
        /// </summary>
        private double graphLineYMax
        {
            get
            {
                return _graphLineYMax;
            }
            set
            {
                _graphLineYMax = value;
                checkgraphText();
            }
        }

        /// <summary>
        /// Lower bound of the speed graph; assigning double.MaxValue here is how the graph is
        /// marked as having no range, which blanks the labels.
        /// </summary>
        private double graphLineYMin
        {
            get
            {
                return _graphLineYMin;
            }
            set
            {
                _graphLineYMin = value;
                checkgraphText();
            }
        }

        /// <summary>
        /// Writes the three speed axis labels from the backing fields. The range counts as empty
        /// while the minimum still holds its double.MaxValue start value, while the maximum is
        /// exactly 0, or when the two are inverted; then all three labels are cleared. Otherwise
        /// the middle label is the midpoint, so a range of 8 to 12 labels 12, 10 and 8 before
        /// conversion.
        /// </summary>
        private void checkgraphText()
        {
            if (_graphLineYMin == double.MaxValue || _graphLineYMax == 0.0 || _graphLineYMax < _graphLineYMin)
            {
                txtGraph1Bottom.Text = "";
                txtGraph1Mid.Text = "";
                txtGraph1Top.Text = "";
            }
            else
            {
                // DiagramUnits 0 labels the axis as speed through KphToUnit; any other value
                // passes the same three speeds to KphToPace instead.
                if (Settings.DiagramUnits == 0)
                {
                    txtGraph1Top.Text = Calculations.KphToUnit(_graphLineYMax);
                    txtGraph1Mid.Text = Calculations.KphToUnit(_graphLineYMin + (_graphLineYMax - _graphLineYMin) / 2.0);
                    txtGraph1Bottom.Text = Calculations.KphToUnit(_graphLineYMin);
                }
                else
                {
                    txtGraph1Top.Text = Calculations.KphToPace(_graphLineYMax);
                    txtGraph1Mid.Text = Calculations.KphToPace(_graphLineYMin + (_graphLineYMax - _graphLineYMin) / 2.0);
                    txtGraph1Bottom.Text = Calculations.KphToPace(_graphLineYMin);
                }
            }
        }

        /// <summary>
        /// Upper bound of the altitude graph on the graph page; like graphLineYMax, each assignment
        /// refreshes its labels through checkAgraphText.
        /// </summary>
        private double AgraphLineYMax
        {
            get
            {
                return _AgraphLineYMax;
            }
            set
            {
                _AgraphLineYMax = value;
                checkAgraphText();
            }
        }

        private double AgraphLineYMin
        {
            get
            {
                return _AgraphLineYMin;
            }
            set
            {
                _AgraphLineYMin = value;
                checkAgraphText();
            }
        }

        /// <summary>
        /// Same empty-range rule as checkgraphText for the altitude labels, formatted through
        /// MetersToAlt. Because a maximum of exactly 0 counts as empty, a range whose highest
        /// averaged altitude is 0 shows no labels.
        /// </summary>
        private void checkAgraphText()
        {
            if (_AgraphLineYMin == double.MaxValue || _AgraphLineYMax == 0.0 || _AgraphLineYMax < _AgraphLineYMin)
            {
                txtGraph2Bottom.Text = "";
                txtGraph2Mid.Text = "";
                txtGraph2Top.Text = "";
            }
            else
            {
                txtGraph2Top.Text = Calculations.MetersToAlt(_AgraphLineYMax);
                txtGraph2Mid.Text = Calculations.MetersToAlt(_AgraphLineYMin + (_AgraphLineYMax - _AgraphLineYMin) / 2.0);
                txtGraph2Bottom.Text = Calculations.MetersToAlt(_AgraphLineYMin);
            }
        }

        /// <summary>
        /// Upper bound of the home-view altitude graph. Unlike the other two graphs its setters
        /// refresh no labels; the value only feeds the y scale in addSpeedAltitude.
        /// </summary>
        private double MainAgraphLineYMax
        {
            get
            {
                return _MainAgraphLineYMax;
            }
            set
            {
                _MainAgraphLineYMax = value;
            }
        }

        private double MainAgraphLineYMin
        {
            get
            {
                return _MainAgraphLineYMin;
            }
            set
            {
                _MainAgraphLineYMin = value;
            }
        }

        /// <summary>
        /// Current speed, computed in MyPositionChanged as distance / 1000 divided by hours. Each
        /// assignment, including the zero set by curSpeedNull, raises the session's MaxSpeed and
        /// MaxSpeedRound when exceeded and then raises OnCurSpeedUpdated synchronously, which is
        /// what drives calories and graph samples; assigning the curspeed field directly would skip
        /// all of that.
        /// </summary>
        private double curSpeed
        {
            get
            {
                return curspeed;
            }
            set
            {
                curspeed = value;

                if (curspeed > CurrentSession.MaxSpeed)
                {
                    CurrentSession.MaxSpeed = curspeed;
                }
                if (curspeed > CurrentSession.MaxSpeedRound)
                {
                    CurrentSession.MaxSpeedRound = curspeed;
                }
                if (OnCurSpeedUpdated != null)
                {
                    OnCurSpeedUpdated(curSpeed, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Route drawn on the map. btnDockMap_Click inserts it into mapMain, and docking home or to
        /// the graph during training removes it again; its Locations are filled by
        /// addPointToPolyLine.
        /// </summary>
        private MapPolyline polyLine = new MapPolyline();
        /// <summary>
        /// Latest fix position, or the route end after a load; the zoom buttons and
        /// btnDockMap_Click recenter the map on it.
        /// </summary>
        private GeoCoordinate mapCenter = new GeoCoordinate(0, 0);
        private double mapZoom = 1;
        /// <summary>
        /// Cleared by any mouse move over the map and set again by the two zoom buttons; while
        /// false, new fixes no longer recenter the map.
        /// </summary>
        private bool mapAutoFollow = true;
        /// <summary>
        /// Step between stored fixes that become route vertices; starts at 1 and is enlarged by
        /// addPointToPolyLine once the route reaches 600 vertices.
        /// </summary>
        private int polylineEveryPoint = 1;

        /// <summary>
        /// Accuracy icons indexed 0 to 5, loaded in the constructor; MyPositionChanged picks index
        /// 5 for the best accuracy and 0 for the worst or none.
        /// </summary>
        private List<BitmapImage> GPSimages = new List<BitmapImage>(6);
        /// <summary>
        /// Raised by the curSpeed setter; the constructor attaches MainPage_OnCurSpeedUpdated.
        /// </summary>
        private event EventHandler OnCurSpeedUpdated;

        /// <summary>
        /// Speed graph state: raw samples, the averaged values actually drawn, and their screen
        /// points. The drawn list and the point collection stay index-aligned, which the rescale
        /// loops in addSpeedAltitude depend on.
        /// </summary>
        private List<double> graphLinePoints = new List<double>();
        private List<double> dispGraphLinePoints = new List<double>();
        private PointCollection graphLinePointCollection = new PointCollection();
        private PathGeometry pathGeometry1 = new PathGeometry();
        /// <summary>
        /// Number of raw samples averaged into one drawn point.
        /// </summary>
        private int graphEveryPoint = 1;
        private double _graphLineYMax;
        /// <summary>
        /// Starts at double.MaxValue so the first sample lowers it; together with a maximum of 0 it
        /// marks an empty range for checkgraphText.
        /// </summary>
        private double _graphLineYMin = double.MaxValue;
        /// <summary>
        /// Pixels per drawn point and pixels per unit of speed; both stay 0 until addSpeedAltitude
        /// sets them from the first sample.
        /// </summary>
        private double graphLineXFactor = 0;
        private double graphLineYFactor = 0;


        /// <summary>
        /// Same state for the altitude graph on the graph page, fed the altitude that accompanies
        /// each speed sample.
        /// </summary>
        private List<double> AgraphLinePoints = new List<double>();
        private List<double> AdispGraphLinePoints = new List<double>();
        private PointCollection AgraphLinePointCollection = new PointCollection();
        private PathGeometry pathGeometry2 = new PathGeometry();
        private int AgraphEveryPoint = 1;
        private double _AgraphLineYMax;
        private double _AgraphLineYMin = double.MaxValue;
        private double AgraphLineYFactor = 0;
        private double AgraphLineXFactor = 0;

        /// <summary>
        /// A third, separate altitude series for the home view; it receives the same altitude
        /// values as the graph-page series but keeps its own scale, because pathGraphMain has its
        /// own size.
        /// </summary>
        private List<double> MainAgraphLinePoints = new List<double>();
        private List<double> MainAdispGraphLinePoints = new List<double>();
        private PointCollection MainAgraphLinePointCollection = new PointCollection();
        private PathGeometry pathGeometryMain = new PathGeometry();
        private int MainAgraphEveryPoint = 1;
        private double _MainAgraphLineYMin = double.MaxValue;
        private double MainAgraphLineYFactor = 0;
        private double MainAgraphLineXFactor = 0;
        private double _MainAgraphLineYMax = 0;

        /// <summary>
        /// Most recent fix whatever its accuracy; it supplies the previous point for the resting
        /// speed, the altitude of graph samples and the spoken altitude.
        /// </summary>
        private GeoPosition<GeoCoordinate> LastCoordinate;
        /// <summary>
        /// Elements currently shown, in display order; updateControl ignores any element not in
        /// this list.
        /// </summary>
        private List<ElementLibrary.Element> elements;
        private ElementLibrary.Element elElTime, elDistance,
            elCurSpeed, elAvSpeed, elCalories, elAltitude,
            elLatitude, elLongitude, elPace, elAvPace,
            elMaxAltitude, elMaxSpeed, elMaxPace;

        /// <summary>
        /// When a graph's point collection grows past 60, addSpeedAltitude widens its bucket so
        /// roughly 30 points remain: 61 raw samples at bucket 1 give (int)(61 / 30 + 0.5) = 2,
        /// leaving 31 drawn points.
        /// </summary>
        private const int graphMaxPoints = 60;

        /// <summary>
        /// Keeps a second curSpeedNull from running while one is sleeping.
        /// </summary>
        private bool curSpeedNullRunning = false;
        /// <summary>
        /// Tick count of the last fix; 0 until the first fix, which keeps the stale-speed check in
        /// updateThread off.
        /// </summary>
        private int LastPosChanged = 0;

        /// <summary>
        /// Set while addPointToPolyLine edits the route; another call waits up to 2 s for it to
        /// clear.
        /// </summary>
        private bool currentlyAddingPointToPolyLine = false;
        /// <summary>
        /// Tick count of the previous speed update, used as the start of the calorie interval; 0
        /// means the next update only records the time.
        /// </summary>
        private int curSpeedLastUpdate = 0;
        private double curspeed = 0;
        /// <summary>
        /// Whether music or radio was on when an announcement started; mediaElement_MediaEnded
        /// restores them.
        /// </summary>
        private bool ResumePlaying;
        private bool ResumeRadio;
        public GeoCoordinateWatcher watcher;
        /// <summary>
        /// One-second timer that calls updateThread on a pool thread while a session runs.
        /// </summary>
        private Timer sessionTimer;
        /// <summary>
        /// Tick count of the last announcement, compared against SpeechInterval.
        /// </summary>
        private int LastSpeech = 0;
        private PickerBoxDialog dialogActivities;
        /// <summary>
        /// Wall post prepared by UploadFacebookTwitter and sent once the upload returns a tracking
        /// ID; null when Facebook sharing is off.
        /// </summary>
        private FBWallPost wp;
        /// <summary>
        /// Tweet text prepared by UploadFacebookTwitter; empty means nothing is tweeted.
        /// </summary>
        private string TwitterMessage = string.Empty;

        #region Constructor
        /// <summary>
        /// Builds the page in an order later steps rely on: settings are loaded before anything
        /// reads them, the element objects exist before addElements lays them out, and newSession
        /// runs after InitializeComponent so mapMain exists. GPS start and an automatic restart of
        /// an interrupted session are delayed onto background threads that post back to the
        /// dispatcher.
        /// </summary>
        public MainPage()
        {
            RennoTro.Settings.Load();
            // Registers this page in Settings so code outside the page can reach it.
            RennoTro.Settings.mainPage = this;

            InitializeComponent();

            if (Settings.LiveTracking)
            {
                btnLiveTracking.Content = AppResources.livetrackon;
            }
            else
            {
                btnLiveTracking.Content = AppResources.livetrackoff;
            }
            facebookControl.Visibility = Visibility.Collapsed;
            // The Facebook handlers form a chain: LoginCompleted asks for the user ID, MyIDLoaded
            // then starts Twitter or the upload, and PostToWallDone reports failures.
            facebookControl.LoginCompleted += new FacebookInteractionCompletedHandler(facebookControl_LoginCompleted);
            facebookControl.MyIDLoaded += new FacebookInteractionCompletedHandler(facebookControl_MyIDLoaded);
            facebookControl.PostToWallDone += new FacebookInteractionCompletedHandler(facebookControl_PostToWallDone);
            twitterControl.Visibility = Visibility.Collapsed;
            twitterControl.LoginCompleted += new TwitterInteractionCompletedHandler(twitterControl_LoginCompleted);
            twitterControl.PostToWallDone += new TwitterInteractionCompletedHandler(twitterControl_PostToWallDone);

            // Trial builds show the remaining trial distance label, which MyPositionChanged keeps
            // updated.
            if (App.IsTrial)
            {
                txtTrial.Visibility = Visibility.Visible;
            }

            tbMainAlt.Text = AppResources.altitude.ToUpper() + ":";
            tbMainDistanceTitle.Text = AppResources.distance.ToUpper() + ":";
            tbMainTimeTitle.Text = AppResources.totaltime.ToUpper() + ":";

            if (Settings.FirstLaunch == true)
            {
                // Cancel on the welcome dialog turns off and persists both the lock-screen option
                // and location use; FirstLaunch is cleared either way, so the dialog appears once.
                if (MessageBox.Show(AppResources.firstlaunch, AppResources.welcome, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    Settings.LockscreenActive = false;
                    Settings.LocationService = false;
                    Settings.SaveValue("LockscreenActive", false);
                    Settings.SaveValue("LocationService", false);
                }
                Settings.FirstLaunch = false;
                Settings.SaveValue("FirstLaunch", false);
            }

            txtGPSStatus.Text = AppResources.gps + ": " + AppResources.gpsoff;

            this.polyLine.StrokeThickness = 7;
            this.polyLine.Opacity = 1.0;
            this.polyLine.Stroke = new SolidColorBrush(Color.FromArgb(255, 30, 144, 255));

            // MapType 0 selects aerial imagery with labels and 1 road view; any other value keeps
            // the map's declared mode.
            if (Settings.MapType == 0)
            {
                mapMain.Mode = new AerialMode(true);
            }
            else if (Settings.MapType == 1)
            {
                mapMain.Mode = new RoadMode();
            }

            this.SupportedOrientations = SupportedPageOrientation.Portrait;

            // Turning off idle detection lets the app keep running while the screen is locked,
            // when the user allowed it.
            if (Settings.LockscreenActive == true)
            {
                PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled;
            }

            // Each element is created once and reused; addElements only decides which are shown.
            // All of them share element_Click.
            elements = new List<ElementLibrary.Element>();
            elElTime = new ElementLibrary.Element("elElTime", AppResources.elapsedtime + ":", "-", "");
            elElTime.Click += new RoutedEventHandler(element_Click);
            elDistance = new ElementLibrary.Element("elDistance", AppResources.distance + ":", "-", "");
            elDistance.Click += new RoutedEventHandler(element_Click);
            elCurSpeed = new ElementLibrary.Element("elCurSpeed", AppResources.speed + ":", "-", "");
            elCurSpeed.Click += new RoutedEventHandler(element_Click);
            elAvSpeed = new ElementLibrary.Element("elAvSpeed", AppResources.avspeed + ":", "-", "");
            elAvSpeed.Click += new RoutedEventHandler(element_Click);
            elCalories = new ElementLibrary.Element("elCalories", AppResources.calories + ":", "-", "");
            elCalories.Click += new RoutedEventHandler(element_Click);
            elAltitude = new ElementLibrary.Element("elAltitude", AppResources.altitude + ":", "-", "");
            elAltitude.Click += new RoutedEventHandler(element_Click);
            elLatitude = new ElementLibrary.Element("elLatitude", AppResources.latitude + ":", "-", "");
            elLatitude.Click += new RoutedEventHandler(element_Click);
            elLongitude = new ElementLibrary.Element("elLongitude", AppResources.longitude + ":", "-", "");
            elLongitude.Click += new RoutedEventHandler(element_Click);
            elPace = new ElementLibrary.Element("elPace", AppResources.pace + ":", "-", "");
            elPace.Click += new RoutedEventHandler(element_Click);
            elAvPace = new ElementLibrary.Element("elAvPace", AppResources.avpace + ":", "-", "");
            elAvPace.Click += new RoutedEventHandler(element_Click);
            elMaxAltitude = new ElementLibrary.Element("elMaxAltitude", AppResources.maxaltitude + ":", "-", "");
            elMaxAltitude.Click += new RoutedEventHandler(element_Click);
            elMaxSpeed = new ElementLibrary.Element("elMaxSpeed", AppResources.maxspeed + ":", "-", "");
            elMaxSpeed.Click += new RoutedEventHandler(element_Click);
            elMaxPace = new ElementLibrary.Element("elMaxPace", AppResources.maxpace+ ":", "-", "");
            elMaxPace.Click += new RoutedEventHandler(element_Click);
            addElements();

            // Attached before any fix can arrive, so every curSpeed assignment reaches the calorie
            // and graph handler.
            OnCurSpeedUpdated += new EventHandler(MainPage_OnCurSpeedUpdated);

            // The paths are bound once to these geometry objects; later code only clears and
            // refills their Figures, so the bindings stay valid.
            pathGraph1.Data = pathGeometry1;
            pathGraph2.Data = pathGeometry2;
            pathGraphMain.Data = pathGeometryMain;

            // newSession gives a fresh CurrentSession and resets the graphs before a temporary
            // session may replace it.
            newSession();

            // An interrupted session is restored only when both a TempSession ID is present and
            // the saved TmpIsTraining flag is true; the automatic restart below checks the flag
            // alone.
            bool tmpIsTraining = false;
            Settings.LoadValue("TmpIsTraining",ref tmpIsTraining);
            if (TempSession.Length > 0)
            {
                if (tmpIsTraining == true)
                {
                    // LoadSession queues loadSession on the dispatcher, so the load runs after the
                    // constructor returns and clearing TempSession here happens first. The Tmp
                    // flag makes it read from and then delete the TmpSession files.
                    LoadSession(TempSession, true);
                    TempSession = "";
                }
            }

            // These show the fresh session's name and activity; the queued load sets them again
            // when it runs.
            btnTitle.Content = CurrentSession.SessionName;
            btnActivity.Content = Settings.Activities[(int)CurrentSession.Activity];

            // Loads gps0 to gps5 so the list index equals the accuracy level chosen in
            // MyPositionChanged.
            for (int i = 0; i < 6; i++)
            {
                GPSimages.Add(new BitmapImage(new Uri("/RennoTro;component/gfx/session/gps" + i.ToString() + ".png", UriKind.Relative)));
            }

            // Enables the drag gestures that LayoutRoot_ManipulationCompleted reads to swap the
            // home panels.
            TouchPanel.EnabledGestures = GestureType.DragComplete | GestureType.FreeDrag;

            // The GPS is switched on after a 1 s delay and, when a session was interrupted during
            // training, Start is pressed after 1.5 s, so the GPS click is posted first.
            Thread tGPS = new Thread(new ThreadStart(TurnGPSOn));
            tGPS.Start();

            if (tmpIsTraining)
            {
                Thread tStartTraining = new Thread(new ThreadStart(StartTraining));
                tStartTraining.Start();
            }
        }
        #endregion

        /// <summary>
        /// Runs on a background thread; after a 1 s pause it posts the GPS button handler to the
        /// dispatcher, because that handler creates the watcher and may show message boxes. The
        /// handler does not read its null arguments.
        /// </summary>
        private void TurnGPSOn()
        {
            Thread.Sleep(1000);
            Dispatcher.BeginInvoke(delegate()
            {
                appbar_btnGPS_Click(null, null);
            });
        }

        /// <summary>
        /// Same pattern with a 1.5 s pause: posts a Start press to the dispatcher, which takes the
        /// start path of btnStart_Click while IsTraining is false.
        /// </summary>
        private void StartTraining()
        {
            Thread.Sleep(1500);
            Dispatcher.BeginInvoke(delegate()
            {
                btnStart_Click(null,null);
            });
        }

        private void element_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the visible element list from the DisplayInformation flags in a fixed order and
        /// lays it out in mainGrid, two per row. If no flag is set the elapsed time element is
        /// shown, so the grid is never empty.
        /// </summary>
        private void addElements()
        {
            elements.Clear();
            if (Settings.DisplayInformation["Time"] == true)
            {
                elements.Add(elElTime);
            }
            if (Settings.DisplayInformation["Distance"] == true)
            {
                elements.Add(elDistance);
            }
            if (Settings.DisplayInformation["Speed"] == true)
            {
                elements.Add(elCurSpeed);
            }
            if (Settings.DisplayInformation["Pace"] == true)
            {
                elements.Add(elPace);
            }
            if (Settings.DisplayInformation["AverageSpeed"] == true)
            {
                elements.Add(elAvSpeed);
            }
            if (Settings.DisplayInformation["AveragePace"] == true)
            {
                elements.Add(elAvPace);
            }
            if (Settings.DisplayInformation["Calories"] == true)
            {
                elements.Add(elCalories);
            }
            if (Settings.DisplayInformation["Altitude"] == true)
            {
                elements.Add(elAltitude);
            }
            if (Settings.DisplayInformation["MaxAltitude"] == true)
            {
                elements.Add(elMaxAltitude);
            }
            if (Settings.DisplayInformation["MaxSpeed"] == true)
            {
                elements.Add(elMaxSpeed);
            }
            if (Settings.DisplayInformation["MaxPace"] == true)
            {
                elements.Add(elMaxPace);
            }
            if (Settings.DisplayInformation["Latitude"] == true)
            {
                elements.Add(elLatitude);
            }
            if (Settings.DisplayInformation["Longitude"] == true)
            {
                elements.Add(elLongitude);
            }
            if (elements.Count < 1)
            {
                elements.Add(elElTime);
            }
            // The grid is cleared before re-adding, because the reused elements may still be its
            // children and an element can have only one parent.
            mainGrid.Children.Clear();
            mainGrid.RowDefinitions.Clear();
            mainGrid.ColumnDefinitions.Clear();
            if (elements.Count > 0)
            {
                // Height rounds the count up to even and multiplies by half an element: 5 elements
                // of height 100 give (5 + 1) * 100 / 2 = 300, three rows. It takes the first
                // element's height for all of them.
                mainGrid.Height = (elements.Count + elements.Count % 2) * elements[0].Height / 2;
            }
            // The first column is fixed at 221 px; the second is Auto, so its 221 value is ignored
            // and it sizes to its content.
            ColumnDefinition myColumn1 = new ColumnDefinition();
            myColumn1.Width = new GridLength(221.0);
            mainGrid.ColumnDefinitions.Add(myColumn1);
            ColumnDefinition myColumn2 = new ColumnDefinition();
            myColumn2.Width = new GridLength(221.0, GridUnitType.Auto);
            mainGrid.ColumnDefinitions.Add(myColumn2);
            // Element i goes to row i / 2 and column i % 2, and a new row is added at each even
            // index; the fourth element, i = 3, lands in row 1, column 1.
            for (int i = 0; i < elements.Count; i++)
            {
                if (i % 2 == 0)
                {
                    RowDefinition myRow = new RowDefinition();
                    myRow.MinHeight = elements[i].Height;
                    mainGrid.RowDefinitions.Add(myRow);
                }

                elements[i].SetValue(Grid.RowProperty, i / 2);
                elements[i].SetValue(Grid.ColumnProperty, i % 2);
                mainGrid.Children.Add(elements[i]);
            }
        }

        /// <summary>
        /// Adds the calories for the interval since the previous speed update, then samples speed
        /// and altitude for the graphs; nothing happens outside training. The increment is
        /// weightFactor * ki * User.Weight * hours, with ki chosen per activity from the current
        /// speed: running at 10 with weight 70 over a 2 s interval adds 10 * 70 * 2 / 3600, about
        /// 0.39.
        /// </summary>
        private void MainPage_OnCurSpeedUpdated(object sender, EventArgs e)
        {
            if (IsTraining == true)
            {
                double weightFactor = 1;
                // Gender value 1 scales every activity's calories by 0.9.
                if (User.Gender == 1)
                {
                    weightFactor = 0.9;
                }
                // Milliseconds since the previous update turned into hours: a 2000 ms gap gives
                // 2000 / 1000 / 3600, about 0.000556 h.
                double h = (double)Environment.TickCount - curSpeedLastUpdate;
                h = h / 1000; // sec
                h = h / 3600; // h

                // The first update after Start has no previous timestamp, so it adds nothing.
                if (curSpeedLastUpdate > 0)
                {
                    // Running and walking use the speed itself as ki.
                    if (CurrentSession.Activity == Session.Activities.running || CurrentSession.Activity == Session.Activities.walking)
                    {
                        double ki = curSpeed;
                        CurrentSession.Calories += weightFactor * ki * User.Weight * h;
                    }
                    else if (CurrentSession.Activity == Session.Activities.bicycling)
                    {
                        // Cycling: ki = 4 + (speed - 14.5) / 1.6, so 14.5 gives 4 and 30 gives
                        // about 13.7; at 8.1 or below ki is not positive and nothing is added.
                        double ki = 4.0 + (curSpeed - 14.5) / 1.6;
                        if (ki > 0)
                        {
                            CurrentSession.Calories += weightFactor * ki * User.Weight * h;
                        }
                    }
                    else if (CurrentSession.Activity == Session.Activities.hiking)
                    {
                        // Hiking uses a fixed ki of 6 whatever the speed.
                        double ki = 6.0;
                        CurrentSession.Calories += weightFactor * ki * User.Weight * h;
                    }
                    else if (CurrentSession.Activity == Session.Activities.rollerblading)
                    {
                        // Rollerblading uses half the speed, so 20 gives ki 10.
                        double ki = curSpeed / 2.0;
                        CurrentSession.Calories += weightFactor * ki * User.Weight * h;
                    }
                    else if (CurrentSession.Activity == Session.Activities.skiing)
                    {
                        // Skiing: ki = 7 + (speed - 4) / 3.2, so 4 gives 7 and 20 gives 12; the
                        // positive check only excludes speeds below -18.4.
                        double ki = 7.0 + (curSpeed - 4.0) / 3.2;
                        if (ki > 0)
                        {
                            CurrentSession.Calories += weightFactor * ki * User.Weight * h;
                        }
                    }
                    else if (CurrentSession.Activity == Session.Activities.snowshoeing)
                    {
                        double ki = 8.0;
                        CurrentSession.Calories += weightFactor * ki * User.Weight * h;
                    }
                    else if (CurrentSession.Activity == Session.Activities.swimming)
                    {
                        // Swimming: ki = 6 + (speed - 1.7) / 0.5, so 2.2 gives 7, and ki stays
                        // positive for any speed above -1.3. Activities not listed in this chain
                        // add no calories.
                        double ki = 6.0 + (curSpeed - 1.7) / 0.5;
                        if (ki > 0)
                        {
                            CurrentSession.Calories += weightFactor * ki * User.Weight * h;
                        }
                    }
                }
                // The timestamp is stored on every update, including the first, so the next
                // interval starts here.
                curSpeedLastUpdate = Environment.TickCount;
                // MyPositionChanged assigns curSpeed before it stores the new fix in
                // LastCoordinate, so the altitude sampled here is that of the previous fix.
                if (LastCoordinate != null && LastCoordinate.Location != null)
                {
                    addSpeedAltitude(curSpeed, LastCoordinate.Location.Altitude);
                }
            }
        }

        /// <summary>
        /// Appends one speed and one altitude sample and updates three graphs with the same
        /// procedure. Each series keeps raw samples, a list of bucket averages and screen points.
        /// When the points exceed graphMaxPoints the bucket grows and the averages are rebuilt from
        /// all raw samples; then, each time the raw count reaches a multiple of the bucket size,
        /// the mean of the last bucket is appended and the scales are widened as needed. A graph is
        /// redrawn only while its view is on screen.
        /// </summary>
        private void addSpeedAltitude(double Speed, double Altitude)
        {
            bool rescale = false;

            graphLinePoints.Add(Speed);
            if (graphLinePointCollection.Count > graphMaxPoints)
            {
                // New bucket size from the raw count, rounded: 91 raw samples give (int)(91 / 30 +
                // 0.5) = 3.
                graphEveryPoint = (int)(graphLinePoints.Count / (graphMaxPoints / 2.0) + 0.5);
                dispGraphLinePoints.Clear();
                graphLineYMax = 0;
                graphLineYMin = double.MaxValue;
                // The rebuild restarts the range, so the setters blank and then rewrite the labels
                // as the loop proceeds. Each drawn value is the mean of the raw sample at i and up
                // to graphEveryPoint - 1 before it; at i = 0 only one sample exists. With bucket
                // 3, i = 6 averages samples 6, 5 and 4.
                for (int i = 0; i < graphLinePoints.Count; i += graphEveryPoint)
                {
                    if (graphLinePoints[i] > graphLineYMax)
                    {
                        graphLineYMax = graphLinePoints[i];
                        // The y factor fits max - min into the path height less 2 * 9 px.
                        graphLineYFactor = (pathGraph1.Height - 2 * 9) / (graphLineYMax - graphLineYMin);
                    }
                    // The minimum is kept at 80 % of the lowest value, so the lowest point sits
                    // above the bottom edge: a lowest value of 10 sets the minimum to 8.
                    if (graphLinePoints[i] * 0.8 < graphLineYMin)
                    {
                        graphLineYMin = 0.8 * graphLinePoints[i];
                        graphLineYFactor = (pathGraph1.Height - 2 * 9) / (graphLineYMax - graphLineYMin);
                    }
                    double j = 0;
                    int k = 0;
                    for (int l = 0; l < graphEveryPoint; l++)
                    {
                        if (i - l >= 0)
                        {
                            j += graphLinePoints[i - l];
                            k++;
                        }
                    }
                    j = j / k;
                    dispGraphLinePoints.Add(j);
                }

                graphLinePointCollection.Clear();

                for (int i = 0; i < dispGraphLinePoints.Count; i++)
                {
                    // Screen y grows downward, so y = Height - (value - min) * factor puts larger
                    // values higher. With height 118, min 8 and max 12 the factor is 100 / 4 = 25:
                    // the minimum lands on the bottom edge and 12 at y = 18, leaving the whole 18
                    // px margin at the top.
                    graphLinePointCollection.Add(new Point(i * graphLineXFactor, pathGraph1.Height - (dispGraphLinePoints[i] - graphLineYMin) * graphLineYFactor));
                }
            }

            // Only every graphEveryPoint-th raw sample adds a drawn point; with bucket 1 every
            // sample does, with bucket 3 samples 3, 6, 9 and so on.
            if (graphLinePoints.Count % graphEveryPoint == 0)
            {
                double j = 0;
                int k = 0;
                for (int l = 0; l < graphEveryPoint; l++)
                {
                    // Skips indices below zero, so a bucket larger than the sample count averages
                    // what exists.
                    if (graphLinePoints.Count - 1 - l >= 0)
                    {
                        j += graphLinePoints[graphLinePoints.Count - 1 - l];
                        k++;
                    }
                }
                j = j / k;
                dispGraphLinePoints.Add(j);
                // Widening either bound changes the y factor for all points, so rescale marks the
                // collection for a full recompute.
                if (j > graphLineYMax)
                {
                    graphLineYMax = j;
                    graphLineYFactor = (pathGraph1.Height - 2 * 9) / (graphLineYMax - graphLineYMin);
                    rescale = true;
                }
                if (j * 0.8 < graphLineYMin)
                {
                    graphLineYMin = 0.8 * j;
                    graphLineYFactor = (pathGraph1.Height - 2 * 9) / (graphLineYMax - graphLineYMin);
                    rescale = true;
                }
                // The x scale is reset whenever the drawn line would cover less than a third or
                // more than 95 % of the width, and is then set so the current points span half the
                // width. With width 400 the first point, factor still 0, sets it to 200; at 77
                // points with factor 5 the line would be 385 wide, over 380, so the factor becomes
                // 200 / 77, about 2.6.
                if (dispGraphLinePoints.Count * graphLineXFactor < pathGraph1.Width / 3.0 || dispGraphLinePoints.Count * graphLineXFactor > pathGraph1.Width * 0.95)
                {
                    graphLineXFactor = pathGraph1.Width / 2.0 / dispGraphLinePoints.Count;
                    rescale = true;
                }
                // The new point's x is Count, read before the Add, so it equals the rescale loop's i.
                graphLinePointCollection.Add(new Point(graphLinePointCollection.Count * graphLineXFactor, pathGraph1.Height - (j - graphLineYMin) * graphLineYFactor));
                // A full recompute reads dispGraphLinePoints by the collection's index, which
                // works because both lists are appended together and rebuilt together.
                if (rescale)
                {
                    for (int i = 0; i < graphLinePointCollection.Count; i++)
                    {
                        graphLinePointCollection[i] = new Point(i * graphLineXFactor, pathGraph1.Height - (dispGraphLinePoints[i] - graphLineYMin) * graphLineYFactor);
                    }
                }
            }

            // The figure is rebuilt from scratch on every sample, but only while gridContainer is
            // shifted to -960, the graph page; btnDockGraph_Click draws the graphs when that page
            // is opened.
            pathGeometry1.Figures.Clear();

            if (Canvas.GetLeft(gridContainer) == -960)
            {
                PathFigure pathFigure1 = Bezier.GetBezierSegments(graphLinePointCollection, 2);
                pathGeometry1.Figures.Add(pathFigure1);
            }
            // The altitude series below repeats the same steps with its own fields and pathGraph2.
            rescale = false;

            AgraphLinePoints.Add(Altitude);
            if (AgraphLinePointCollection.Count > graphMaxPoints)
            {
                // Bucket size for the altitude graph, computed independently of the speed graph's.
                AgraphEveryPoint = (int)(AgraphLinePoints.Count / (graphMaxPoints / 2.0) + 0.5);
                AdispGraphLinePoints.Clear();
                AgraphLineYMax = 0;
                AgraphLineYMin = double.MaxValue;
                for (int i = 0; i < AgraphLinePoints.Count; i += AgraphEveryPoint)
                {
                    if (AgraphLinePoints[i] > AgraphLineYMax)
                    {
                        AgraphLineYMax = AgraphLinePoints[i];
                        AgraphLineYFactor = (pathGraph2.Height - 2 * 9) / (AgraphLineYMax - AgraphLineYMin);
                    }
                    if (AgraphLinePoints[i] * 0.8 < AgraphLineYMin)
                    {
                        AgraphLineYMin = 0.8 * AgraphLinePoints[i];
                        AgraphLineYFactor = (pathGraph2.Height - 2 * 9) / (AgraphLineYMax - AgraphLineYMin);
                    }
                    double j = 0;
                    int k = 0;
                    for (int l = 0; l < AgraphEveryPoint; l++)
                    {
                        if (i - l >= 0)
                        {
                            j += AgraphLinePoints[i - l];
                            k++;
                        }
                    }
                    j = j / k;
                    AdispGraphLinePoints.Add(j);
                }

                AgraphLinePointCollection.Clear();

                for (int i = 0; i < AdispGraphLinePoints.Count; i++)
                {
                    AgraphLinePointCollection.Add(new Point(i * AgraphLineXFactor, pathGraph2.Height - (AdispGraphLinePoints[i] - AgraphLineYMin) * AgraphLineYFactor));
                }
            }

            if (AgraphLinePoints.Count % AgraphEveryPoint == 0)
            {
                double j = 0;
                int k = 0;
                for (int l = 0; l < AgraphEveryPoint; l++)
                {
                    if (AgraphLinePoints.Count - 1 - l >= 0)
                    {
                        j += AgraphLinePoints[AgraphLinePoints.Count - 1 - l];
                        k++;
                    }
                }
                j = j / k;
                AdispGraphLinePoints.Add(j);
                if (j > AgraphLineYMax)
                {
                    AgraphLineYMax = j;
                    AgraphLineYFactor = (pathGraph2.Height - 2 * 9) / (AgraphLineYMax - AgraphLineYMin);
                    rescale = true;
                }
                if (j * 0.8 < AgraphLineYMin)
                {
                    AgraphLineYMin = 0.8 * j;
                    AgraphLineYFactor = (pathGraph2.Height - 2 * 9) / (AgraphLineYMax - AgraphLineYMin);
                    rescale = true;
                }
                if (AdispGraphLinePoints.Count * AgraphLineXFactor < pathGraph2.Width / 3.0 || AdispGraphLinePoints.Count * AgraphLineXFactor > pathGraph2.Width * 0.95)
                {
                    AgraphLineXFactor = pathGraph2.Width / 2.0 / AdispGraphLinePoints.Count;
                    rescale = true;
                }
                AgraphLinePointCollection.Add(new Point(AgraphLinePointCollection.Count * AgraphLineXFactor, pathGraph2.Height - (j - AgraphLineYMin) * AgraphLineYFactor));
                if (rescale)
                {
                    for (int i = 0; i < AgraphLinePointCollection.Count; i++)
                    {
                        AgraphLinePointCollection[i] = new Point(i * AgraphLineXFactor, pathGraph2.Height - (AdispGraphLinePoints[i] - AgraphLineYMin) * AgraphLineYFactor);
                    }
                }
            }

            pathGeometry2.Figures.Clear();
            // Drawn under the same graph-page condition as the speed graph.
            if (Canvas.GetLeft(gridContainer) == -960)
            {
                PathFigure pathFigure1 = Bezier.GetBezierSegments(AgraphLinePointCollection, 2);
                pathGeometry2.Figures.Add(pathFigure1);
            }

            //main

            rescale = false;

            // The home-view series receives the same altitude again but scales to pathGraphMain.
            MainAgraphLinePoints.Add(Altitude);
            if (MainAgraphLinePointCollection.Count > graphMaxPoints)
            {
                MainAgraphEveryPoint = (int)(MainAgraphLinePoints.Count / (graphMaxPoints / 2.0) + 0.5);
                MainAdispGraphLinePoints.Clear();
                MainAgraphLineYMax = 0;
                MainAgraphLineYMin = double.MaxValue;
                for (int i = 0; i < MainAgraphLinePoints.Count; i += MainAgraphEveryPoint)
                {
                    if (MainAgraphLinePoints[i] > MainAgraphLineYMax)
                    {
                        MainAgraphLineYMax = MainAgraphLinePoints[i];
                        MainAgraphLineYFactor = (pathGraphMain.Height - 2 * 9) / (MainAgraphLineYMax - MainAgraphLineYMin);
                    }
                    if (MainAgraphLinePoints[i] * 0.8 < MainAgraphLineYMin)
                    {
                        MainAgraphLineYMin = 0.8 * MainAgraphLinePoints[i];
                        MainAgraphLineYFactor = (pathGraphMain.Height - 2 * 9) / (MainAgraphLineYMax - MainAgraphLineYMin);
                    }
                    double j = 0;
                    int k = 0;
                    for (int l = 0; l < MainAgraphEveryPoint; l++)
                    {
                        if (i - l >= 0)
                        {
                            j += MainAgraphLinePoints[i - l];
                            k++;
                        }
                    }
                    j = j / k;
                    MainAdispGraphLinePoints.Add(j);
                }

                MainAgraphLinePointCollection.Clear();

                for (int i = 0; i < MainAdispGraphLinePoints.Count; i++)
                {
                    MainAgraphLinePointCollection.Add(new Point(i * MainAgraphLineXFactor, pathGraphMain.Height - (MainAdispGraphLinePoints[i] - MainAgraphLineYMin) * MainAgraphLineYFactor));
                }
            }

            if (MainAgraphLinePoints.Count % MainAgraphEveryPoint == 0)
            {
                double j = 0;
                int k = 0;
                for (int l = 0; l < MainAgraphEveryPoint; l++)
                {
                    if (MainAgraphLinePoints.Count - 1 - l >= 0)
                    {
                        j += MainAgraphLinePoints[MainAgraphLinePoints.Count - 1 - l];
                        k++;
                    }
                }
                j = j / k;
                MainAdispGraphLinePoints.Add(j);
                if (j > MainAgraphLineYMax)
                {
                    MainAgraphLineYMax = j;
                    MainAgraphLineYFactor = (pathGraphMain.Height - 2 * 9) / (MainAgraphLineYMax - MainAgraphLineYMin);
                    rescale = true;
                }
                if (j * 0.8 < MainAgraphLineYMin)
                {
                    MainAgraphLineYMin = 0.8 * j;
                    MainAgraphLineYFactor = (pathGraphMain.Height - 2 * 9) / (MainAgraphLineYMax - MainAgraphLineYMin);
                    rescale = true;
                }
                if (MainAdispGraphLinePoints.Count * MainAgraphLineXFactor < pathGraphMain.Width / 3.0 || MainAdispGraphLinePoints.Count * MainAgraphLineXFactor > pathGraphMain.Width * 0.95)
                {
                    MainAgraphLineXFactor = pathGraphMain.Width / 2.0 / MainAdispGraphLinePoints.Count;
                    rescale = true;
                }
                MainAgraphLinePointCollection.Add(new Point(MainAgraphLinePointCollection.Count * MainAgraphLineXFactor, pathGraphMain.Height - (j - MainAgraphLineYMin) * MainAgraphLineYFactor));
                if (rescale)
                {
                    for (int i = 0; i < MainAgraphLinePointCollection.Count; i++)
                    {
                        MainAgraphLinePointCollection[i] = new Point(i * MainAgraphLineXFactor, pathGraphMain.Height - (MainAdispGraphLinePoints[i] - MainAgraphLineYMin) * MainAgraphLineYFactor);
                    }
                }
            }

            pathGeometryMain.Figures.Clear();

            // The home graph is drawn only while gridContainer sits at 0, the home view;
            // btnDockHome_Click draws it when that view is opened.
            if (Canvas.GetLeft(gridContainer) == 0)
            {
                PathFigure pathFigure = Bezier.GetBezierSegments(MainAgraphLinePointCollection, 2);
                pathGeometryMain.Figures.Add(pathFigure);
            }
        }

        #region OnBackKeyPress
        /// <summary>
        /// Back closes overlays before it leaves the page, in this order: the trial panel, the
        /// live-tracking panel, then the menu. Closing the live-tracking panel also turns live
        /// tracking off and saves that choice. With no overlay open, leaving during training needs
        /// confirmation, and confirming sets App.IsClosing before the default handling.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            if (canvasTrial.Visibility == Visibility.Visible)
            {
                canvasTrial.Visibility = Visibility.Collapsed;
                e.Cancel = true;
            }
            else if (canvasLiveTracking.Visibility == Visibility.Visible)
            {
                canvasLiveTracking.Visibility = Visibility.Collapsed;
                Settings.LiveTracking = false;
                Settings.SaveValue("LiveTracking", Settings.LiveTracking);
                e.Cancel = true;
            }
            else if (gridMenu.Visibility == Visibility.Visible && sbMenuClose.GetCurrentState() != ClockState.Active)
            {
                // Reached only when the menu's close animation is not already running; a back
                // press during that animation falls through to the leave handling.
                sbMenuClose.Begin();
                e.Cancel = true;
            }
            else
            {
                if (IsTraining == true)
                {
                    if (MessageBox.Show(AppResources.backkeywarning, "G-Sports", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        App.IsClosing = true;
                        base.OnBackKeyPress(e);
                    }
                }
                else
                {
                    base.OnBackKeyPress(e);
                }
            }
        }
        #endregion

        /// <summary>
        /// This resets session state and the speed and altitude graphs, the home altitude graph
        /// too. When mapMain does not exist yet, the map and graph reset is skipped.
        /// </summary>
        private void newSession()
        {
            // Clears the training flag so the graph and calorie handlers stop acting on samples.
            IsTraining = false;
            CurrentSession = new Session();
            CurrentSession.geoPositions = new List<GeoPosition<GeoCoordinate>>();
            CurrentSession.stopWatch = new Stopwatch();
            // The ID is the local start time to the second and names the saved files; two sessions
            // created in the same second share an ID, and SaveSession's FileMode.Create lets the
            // later save replace the earlier files.
            CurrentSession.SessionID = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            CurrentSession.SessionName = AppResources.newsession;
            // A new session starts with the user's default activity.
            CurrentSession.Activity = User.Activity;
            CurrentSession.MaxSpeed = 0;
            CurrentSession.MaxAltitude = 0;
            CurrentSession.Rounds = new List<Round>();

            // The Remove totals hold the sum of completed rounds; loadSession fills them, and
            // updateThread and speechOutput subtract them to show the current round.
            CurrentSession.RemoveElapsedTime = 0;
            CurrentSession.RemoveDistance = 0;
            CurrentSession.RemoveCalories = 0;

            txtRounds.Text = "";              

            if (mapMain == null)
            {
                return;
            }

            // Locations may still be null before the first session, so the collection is created
            // on demand before clearing.
            if (polyLine.Locations == null)
            {
                polyLine.Locations = new LocationCollection();
            }

            polyLine.Locations.Clear();

            // Factors return to 0 and the bounds to their empty-range values through the setters,
            // which blanks the speed and altitude labels; the first new sample then sets the
            // scales afresh.
            this.graphLineXFactor = 0;
            this.graphLineYFactor = 0;

            this.graphLineYMax = 0;
            this.graphLineYMin = double.MaxValue;

            // New lists and point collections replace the old ones, while the geometry objects
            // stay and only lose their figures.
            this.graphLinePoints = new List<double>();
            this.dispGraphLinePoints = new List<double>();
            this.graphLinePointCollection = new PointCollection();
            this.pathGeometry1.Figures.Clear();
            this.graphEveryPoint = 1;

            this.AgraphLineXFactor = 0;
            this.AgraphLineYFactor = 0;

            this.AgraphLineYMax = 0;
            this.AgraphLineYMin = double.MaxValue;

            this.AgraphLinePoints = new List<double>();
            this.AdispGraphLinePoints = new List<double>();
            this.AgraphLinePointCollection = new PointCollection();
            this.pathGeometry2.Figures.Clear();
            this.AgraphEveryPoint = 1;

            this.MainAgraphLineXFactor = 0;
            this.MainAgraphLineYFactor = 0;

            this.MainAgraphLineYMax = 0;
            this.MainAgraphLineYMin = double.MaxValue;

            this.MainAgraphLinePoints = new List<double>();
            this.MainAdispGraphLinePoints = new List<double>();
            this.MainAgraphLinePointCollection = new PointCollection();
            this.pathGeometryMain.Figures.Clear();
            this.MainAgraphEveryPoint = 1;

            // Every shown element goes back to the placeholder dash.
            for (int i = 0; i < elements.Count; i++)
            {
                elements[i].Content = "-";
            }
        }

        /// <summary>
        /// Toggles training. Starting checks the trial budget, makes sure the session is complete,
        /// starts live tracking if enabled, resumes the stopwatch and starts the one-second timer.
        /// Stopping halts the stopwatch, pushes a final display update, marks the route ends and
        /// saves the session. The button stays disabled while either path runs.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            btnStart.IsEnabled = false;

            if (IsTraining == false)
            {
                // Trial builds allow 20000 metres in total across sessions, counted in
                // Settings.MetersUsed; once used up, the trial panel opens instead of a session
                // starting.
                if (App.IsTrial && 20000 - Settings.MetersUsed <= 0)
                {
                    canvasTrial.Visibility = Visibility.Visible;
                }
                else
                {
                    // A session with no fix list or stopwatch is replaced before use.
                    if (CurrentSession == null || CurrentSession.geoPositions == null || CurrentSession.stopWatch == null)
                    {
                        newSession();
                    }
                    if (Settings.LiveTracking == true)
                    {
                        StartLiveTracking();
                    }
                    // The position, start and end markers are hidden while recording.
                    ppLocation.Visibility = Visibility.Collapsed;
                    ppStart.Visibility = Visibility.Collapsed;
                    ppEnd.Visibility = Visibility.Collapsed;

                    // Stopwatch.Start resumes from the time already accumulated, so stopping and
                    // starting again continues the same session's time.
                    CurrentSession.stopWatch.Start();
                    // Any previous timer is disposed first, so only one timer calls updateThread.
                    if (sessionTimer != null)
                    {
                        sessionTimer.Dispose();
                        sessionTimer = null;
                    }
                    LastSpeech = Environment.TickCount;
                    // The first speed update after this start only sets the calorie timestamp.
                    curSpeedLastUpdate = 0;

                    // First tick after 1 s, then every second, on a thread-pool thread;
                    // updateThread therefore posts all UI changes through the dispatcher.
                    sessionTimer = new Timer(updateThread, null, 1000, 1000);

                    IsTraining = true;
                    btnStart.Visibility = Visibility.Collapsed;
                    btnStop.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // The stopwatch stops before the final updateThread so the displays show the final
                // time, and IsTraining is cleared before the save.
                CurrentSession.stopWatch.Stop();
                updateThread(null);
                IsTraining = false;
                // The start and end markers need at least two stored fixes.
                if (CurrentSession.geoPositions.Count > 1)
                {
                    ppStart.Location = new GeoCoordinate(CurrentSession.geoPositions[0].Location.Latitude, CurrentSession.geoPositions[0].Location.Longitude);
                    ppEnd.Location = new GeoCoordinate(CurrentSession.geoPositions.Last().Location.Latitude, CurrentSession.geoPositions.Last().Location.Longitude);
                    ppStart.Visibility = Visibility.Visible;
                    ppEnd.Visibility = Visibility.Visible;
                    ppLocation.Visibility = Visibility.Visible;
                }
                // Saved into the Sessions folder under the session ID.
                SaveSession();

                btnStop.Visibility = Visibility.Collapsed;
                btnStart.Visibility = Visibility.Visible;                
            }
            // Re-enabled on every path, including a start refused by the trial check.
            btnStart.IsEnabled = true;
        }

        /// <summary>
        /// Refreshes the displayed values; called each second by the timer on a pool thread and
        /// directly by btnStart_Click and loadSession on the dispatcher thread. Without completed
        /// rounds it shows session totals and also fills the large home, map and graph labels; with
        /// rounds it shows current-round values with the session totals as each element's third
        /// line.
        /// </summary>
        private void updateThread(object state)
        {
            // If no fix arrived for more than 4.5 s, curSpeedNull is posted to drop the speed to
            // zero.
            if (LastPosChanged > 0 && Environment.TickCount - LastPosChanged > 4500)
            {
                Dispatcher.BeginInvoke(delegate()
                {
                    curSpeedNull();
                });
            }

            if (CurrentSession.Rounds.Count < 1)
            {
                string time = Calculations.MSToTime(CurrentSession.ElapsedTime);
                string distance = Calculations.MetersToUnit(CurrentSession.Distance);                

                updateControl(elElTime, time, "");
                updateControl(elDistance, distance, "");

                Dispatcher.BeginInvoke(delegate()
                {
                    // The formatted time and distance are split at their first space into number
                    // and unit, so both strings need a space; without one IndexOf returns -1 and
                    // Substring(0, -1) throws.
                    tbMainTime.Text = time.Substring(0, time.IndexOf(" "));
                    tbMainTimeUnit.Text = time.Substring(time.IndexOf(" ") + 1);
                    tbMainDistance.Text = distance.Substring(0, distance.IndexOf(" "));
                    tbMainDistanceUnit.Text = distance.Substring(distance.IndexOf(" ") + 1);

                    tbMapDistance.Text = AppResources.distance.ToUpper() + ": " + distance;
                    tbMapTime.Text = AppResources.totaltime.ToUpper() + ": " + time;
                    tbGraphDistance.Text = AppResources.distance.ToUpper() + ": " + distance;
                    tbGraphTime.Text = AppResources.totaltime.ToUpper() + ": " + time;
                });

                // Average speed is distance / 1000 over elapsed hours: 5000 over 1800000 ms gives
                // 5 / 0.5 = 10. At zero elapsed time the double division yields NaN or infinity,
                // which is passed on unchanged.
                updateControl(elAvSpeed, Calculations.KphToUnit(CurrentSession.Distance / 1000.0 / (CurrentSession.ElapsedTime / 1000.0 / 3600.0)), "");
                updateControl(elAvPace, Calculations.KphToPace(CurrentSession.Distance / 1000.0 / (CurrentSession.ElapsedTime / 1000.0 / 3600.0)), "");
                // Calories show a dash until some have been counted.
                if (CurrentSession.Calories > 0.0)
                {
                    updateControl(elCalories, CurrentSession.Calories.ToString("0") + " " + AppResources.kcal, "");
                }
                else
                {
                    updateControl(elCalories, "-", "");
                }
                updateControl(elMaxSpeed, Calculations.KphToUnit(CurrentSession.MaxSpeed), "");
                updateControl(elMaxPace, Calculations.KphToPace(CurrentSession.MaxSpeed), "");
                updateControl(elMaxAltitude, Calculations.MetersToAlt(CurrentSession.MaxAltitude), "");
            }
            else
            {
                // Current-round values subtract the completed rounds: with 6000 in total and 5000
                // in finished rounds the element shows 1000, with 6000 as the third line.
                updateControl(elElTime, Calculations.MSToTime(CurrentSession.ElapsedTime - CurrentSession.RemoveElapsedTime), Calculations.MSToTime(CurrentSession.ElapsedTime));
                updateControl(elDistance, Calculations.MetersToUnit(CurrentSession.Distance - CurrentSession.RemoveDistance), Calculations.MetersToUnit(CurrentSession.Distance));
                updateControl(elAvSpeed, Calculations.KphToUnit(((CurrentSession.Distance - CurrentSession.RemoveDistance) / 1000.0 / (((CurrentSession.ElapsedTime - CurrentSession.RemoveElapsedTime)) / 1000.0 / 3600.0))),
                    Calculations.KphToUnit(CurrentSession.Distance / 1000.0 / (CurrentSession.ElapsedTime / 1000.0 / 3600.0)));
                updateControl(elAvPace, Calculations.KphToPace(((CurrentSession.Distance - CurrentSession.RemoveDistance) / 1000.0 / (((CurrentSession.ElapsedTime - CurrentSession.RemoveElapsedTime)) / 1000.0 / 3600.0))),
                    Calculations.KphToPace(CurrentSession.Distance / 1000.0 / (CurrentSession.ElapsedTime / 1000.0 / 3600.0)));
                updateControl(elCalories, (CurrentSession.Calories - CurrentSession.RemoveCalories).ToString("0") + " " + AppResources.kcal, CurrentSession.Calories.ToString("0") + " " + AppResources.kcal);
                updateControl(elMaxSpeed, Calculations.KphToUnit(CurrentSession.MaxSpeedRound), Calculations.KphToUnit(CurrentSession.MaxSpeed));
                updateControl(elMaxPace, Calculations.KphToPace(CurrentSession.MaxSpeedRound), Calculations.KphToPace(CurrentSession.MaxSpeed));
                updateControl(elMaxAltitude, Calculations.MetersToAlt(CurrentSession.MaxAltitudeRound), Calculations.MetersToAlt(CurrentSession.MaxAltitude));
            }

            // Current speed and pace are refreshed on every tick in both layouts.
            updateControl(elCurSpeed, Calculations.KphToUnit(curSpeed), "");
            updateControl(elPace, Calculations.KphToPace(curSpeed), "");

            // Announcements are rate-limited by SpeechInterval seconds: with 60, one is posted
            // once at least 60000 ms have passed. LastSpeech is updated on the calling thread
            // right after posting, so the next tick does not post again.
            if (IsTraining == true && Settings.SpeechOutput == true && (Environment.TickCount - LastSpeech) >= (Settings.SpeechInterval * 1000))
            {
                Dispatcher.BeginInvoke(delegate()
                {
                    speechOutput();
                });
                LastSpeech = Environment.TickCount;
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread, posted by updateThread. After a 500 ms pause it checks
        /// again that no fix arrived within 4.5 s and only then sets the speed to 0 through
        /// curSpeed, which also feeds a zero sample to calories and graphs. The flag stops
        /// overlapping calls, since updateThread can post one every second.
        /// </summary>
        private void curSpeedNull()
        {
            if (curSpeedNullRunning == true)
            {
                return;
            }
            curSpeedNullRunning = true;
            Thread.Sleep(500);
            if (LastPosChanged > 0 && Environment.TickCount - LastPosChanged > 4500)
            {
                curSpeed = 0;
            }
            curSpeedNullRunning = false;
        }

        /// <summary>
        /// Builds one sentence from the enabled spoken items in a fixed order: lap time, total
        /// time, distance, speed, average speed, pace, average pace, altitude and calories. It then
        /// records whether music or radio was playing and points mediaElement at a remote audio
        /// resource built from the language and the sentence; mediaElement_MediaEnded restores
        /// playback.
        /// </summary>
        private void speechOutput()
        {
            // When both speed and average speed are spoken, the average gets a label so the two
            // can be told apart; timeLapTime plays the same role for total and lap time.
            bool speedPace = Settings.SpeechInformation["Speed"] && Settings.SpeechInformation["AverageSpeed"];
            bool timeLapTime = Settings.SpeechInformation["Time"] && Settings.SpeechInformation["LapTime"];
            string speechText = "";

            if (Settings.SpeechInformation["LapTime"] == true)
            {                                   
                // Lap time is elapsed time minus completed rounds, in whole seconds: 3725000 ms
                // gives 3725 s, spoken as 1 h 2 min 5 s. Minutes are spoken whenever hours are,
                // even when zero.
                TimeSpan ts = new TimeSpan(0, 0, (int)((CurrentSession.ElapsedTime - CurrentSession.RemoveElapsedTime) / 1000));
                if (ts.Hours > 0)
                {
                    speechText += " " + ts.Hours + " " + AppResources.hours + " ";
                }
                if (ts.Minutes > 0 || ts.Hours > 0)
                {
                    speechText += " " + ts.Minutes + " " + AppResources.minutes + " ";
                }
                speechText += " " + ts.Seconds + " " + AppResources.seconds + ". ";
            }                       

            if (Settings.SpeechInformation["Time"] == true)
            {
                // With both time items on, total time is spoken only once a round has finished,
                // because before that it equals the lap time; it is then prefixed with its label.
                if (timeLapTime == false || CurrentSession.RemoveElapsedTime > 0)
                {
                    if (timeLapTime == true)
                    {
                        speechText += " " + AppResources.totaltime + " ";
                    }
                    TimeSpan ts = new TimeSpan(0, 0, (int)(CurrentSession.ElapsedTime / 1000));
                    if (ts.Hours > 0)
                    {
                        speechText += " " + ts.Hours + " " + AppResources.hours + " ";
                    }
                    if (ts.Minutes > 0 || ts.Hours > 0)
                    {
                        speechText += " " + ts.Minutes + " " + AppResources.minutes + " ";
                    }
                    speechText += " " + ts.Seconds + " " + AppResources.seconds + ". ";
                }
            }

            if (Settings.SpeechInformation["Distance"] == true)
            {
                speechText += Calculations.MetersToUnit(CurrentSession.Distance) + " . ";
            }
            if (Settings.SpeechInformation["Speed"] == true)
            {
                // Slashes are removed from the formatted speed before it is spoken.
                speechText += Calculations.KphToUnit(curSpeed).Replace("/","") + ". ";
            }
            if (Settings.SpeechInformation["AverageSpeed"] == true)
            {
                if (speedPace == true)
                {
                    speechText += " " + AppResources.speechaveragespeed + " ";
                }

                // The spoken average speed is that of the current round, with completed rounds
                // subtracted.
                speechText += Calculations.KphToUnit(((CurrentSession.Distance - CurrentSession.RemoveDistance) / 1000.0 / (((CurrentSession.ElapsedTime - CurrentSession.RemoveElapsedTime)) / 1000.0 / 3600.0))).Replace("/", "") + ". ";
            }
            if (Settings.SpeechInformation["Pace"] == true)
            {
                speechText += " " + AppResources.pace + " ";
                // KphToPaceTS gives the pace as a TimeSpan, spoken in the same hours, minutes and
                // seconds pattern.
                TimeSpan ts = Calculations.KphToPaceTS(curSpeed);
                if (ts.Hours > 0)
                {
                    speechText += " " + ts.Hours + " " + AppResources.hours + " ";
                }
                if (ts.Minutes > 0 || ts.Hours > 0)
                {
                    speechText += " " + ts.Minutes + " " + AppResources.minutes + " ";
                }
                speechText += " " + ts.Seconds + " " + AppResources.seconds + ". ";
            }
            if (Settings.SpeechInformation["AveragePace"] == true)
            {
                speechText += " " + AppResources.speechaveragepace + " ";
                TimeSpan ts = Calculations.KphToPaceTS(((CurrentSession.Distance - CurrentSession.RemoveDistance) / 1000.0 / (((CurrentSession.ElapsedTime - CurrentSession.RemoveElapsedTime)) / 1000.0 / 3600.0)));
                if (ts.Hours > 0)
                {
                    speechText += " " + ts.Hours + " " + AppResources.hours + " ";
                }
                if (ts.Minutes > 0 || ts.Hours > 0)
                {
                    speechText += " " + ts.Minutes + " " + AppResources.minutes + " ";
                }
                speechText += " " + ts.Seconds + " " + AppResources.seconds + ". ";                
            }
            // Altitude is spoken only once a fix exists.
            if (Settings.SpeechInformation["Altitude"] && LastCoordinate != null)
            {
                speechText += " " + AppResources.altitude + " ";
                speechText += Calculations.MetersToAlt(LastCoordinate.Location.Altitude) + ". ";
            }
            if (Settings.SpeechInformation["Calories"] == true)
            {
                speechText += " " + CurrentSession.Calories.ToString("0") + " " + AppResources.calories + ".";
            }

            // The radio counts as on when it reports any signal strength; both states are captured
            // before the new source is set.
            ResumeRadio = FMRadio.Instance.SignalStrength > 0;
            ResumePlaying = MediaPlayer.State == MediaState.Playing;

            // Setting Source starts loading the sentence as audio from the web service, keyed by
            // the language.
            mediaElement.Source = new Uri("http://rennotro.example/speak/" + AppResources.language + "/" + speechText + ".wav");
        }

        /// <summary>
        /// Shows the latest fix in the position elements and the home altitude label. Outside
        /// training, speed and pace are updated here on each fix, since the timer only starts with
        /// a session.
        /// </summary>
        private void updateGPS(GeoCoordinate last)
        {
            if (IsTraining == false)
            {
                updateControl(elCurSpeed, Calculations.KphToUnit(curSpeed), "");
                updateControl(elPace, Calculations.KphToPace(curSpeed), "");
            }

            // The format gives five decimals and a literal degree sign, so 48.1234567 becomes
            // 48.12346°; having no space, it stays whole in the element content.
            updateControl(elLatitude, last.Latitude.ToString("0.00000°"), "");
            updateControl(elLongitude, last.Longitude.ToString("0.00000°"), "");
            updateControl(elAltitude, Calculations.MetersToAlt(last.Altitude), "");

            // The home altitude label is updated whether or not the altitude element is shown.
            Dispatcher.BeginInvoke(delegate()
            {
                tbMainAlt.Text = AppResources.altitude.ToUpper() + ": " + Calculations.MetersToAlt(last.Altitude);
            });
        }

        private delegate void updateControlDelegate(ElementLibrary.Element el, string content, string thirdline);

        /// <summary>
        /// Entry point usable from any thread: elements not currently shown are skipped, and the
        /// update itself is posted to the dispatcher.
        /// </summary>
        private void updateControl(ElementLibrary.Element el, string content, string thirdline)
        {
            if (elements.Contains(el))
            {
                Dispatcher.BeginInvoke(new updateControlDelegate(updateControlDel), el, content, thirdline);
            }
        }

        /// <summary>
        /// Splits the text at its last space into value and unit: a calories text of 250 followed
        /// by the kcal label gives content 250 and, when no third line was passed, that label
        /// padded with eight spaces as the third line. A supplied third line, such as a session
        /// total, replaces the unit. Text without a space is shown whole with the given third line.
        /// </summary>
        private void updateControlDel(ElementLibrary.Element el, string content, string thirdline)
        {
            int idx = content.LastIndexOf(" ");
            if (idx > -1)
            {
                if (thirdline == "")
                {
                    thirdline = content.Substring(idx).Trim();
                    thirdline += "        ";
                }
                content = content.Substring(0, idx);
            }

            // The properties are first set directly; if that throws, the same assignment is queued
            // on the element's own dispatcher.
            try
            {
                el.Content = content;
                el.ThirdLine = thirdline;
            }
            catch
            {
                el.Dispatcher.BeginInvoke(delegate()
                {
                    el.Content = content;
                    el.ThirdLine = thirdline;
                });
            }
        }

        /// <summary>
        /// Writes CurrentSession as two files named by its ID: a .dat file of key=value lines and a
        /// .gps file with one fix per line. With Tmp set it writes to TmpSession instead of
        /// Sessions and writes nothing for a session with no elapsed time.
        /// </summary>
        public void SaveSession(bool Tmp = false)
        {
            string dir = "Sessions";
            if (Tmp == true)
            {
                dir = "TmpSession";
                if (CurrentSession.ElapsedTime < 1)
                {
                    return;
                }
            }
            IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication();
            appStorage.CreateDirectory(dir);

            // FileMode.Create replaces any existing file with the same ID, so saving a loaded
            // session updates it in place.
            StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(dir + "\\" + CurrentSession.SessionID + ".dat", FileMode.Create, appStorage));
            writer.WriteLine("version=1.6");
            // The name is written as is; loadSession splits on '=' and keeps only the part before
            // a second '=', so such a name reloads shortened.
            writer.WriteLine("name=" + CurrentSession.SessionName);
            writer.WriteLine("activity=" + ((int)CurrentSession.Activity).ToString());
            // Elapsed time is divided by 1000 for the file; loadSession reads it back into
            // AddSeconds.
            writer.WriteLine("elapsedtime=" + (CurrentSession.ElapsedTime / 1000).ToString());
            writer.WriteLine("calories=" + CurrentSession.Calories.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteLine("distance=" + CurrentSession.Distance.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteLine("maxspeed=" + CurrentSession.MaxSpeed.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteLine("maxaltitude=" + CurrentSession.MaxAltitude.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture));
            // Each round becomes one line of index|calories|distance|elapsed|maxaltitude|maxspeed,
            // with numbers in invariant culture so the decimal point is the same in any locale.
            if (CurrentSession.Rounds.Count > 0)
            {
                for (int i = 0; i < CurrentSession.Rounds.Count; i++)
                {
                    Round round = CurrentSession.Rounds[i];
                    // Round elapsed time is written without the division applied to the session
                    // total, so it stays in the unit of CurrentSession.ElapsedTime, from which it
                    // is subtracted after loading.
                    writer.WriteLine("round=" + i.ToString() + "|" + round.Calories.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture) + "|" + round.Distance.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture) + "|" + round.ElapsedTime.ToString() + "|" + round.MaxAltitude.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture) + "|" + round.MaxSpeed.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            writer.Close();

            // Each .gps line is the 17-digit timestamp, '-', the UTC offset in minutes, then
            // latitude, longitude, altitude and horizontal accuracy. An offset of +60 ends the
            // first field in -60 and an offset of -300 in --300; loadSession tells them apart by
            // the number of '-' pieces.
            writer = new StreamWriter(new IsolatedStorageFileStream(dir + "\\" + CurrentSession.SessionID + ".gps", FileMode.Create, appStorage));
            for (int i = 0; i < CurrentSession.geoPositions.Count; i++)
            {
                writer.WriteLine(CurrentSession.geoPositions[i].Timestamp.ToString("yyyyMMddHHmmssfff") + "-" + CurrentSession.geoPositions[i].Timestamp.Offset.TotalMinutes
                    + "," + CurrentSession.geoPositions[i].Location.Latitude.ToString("0.00000000", System.Globalization.CultureInfo.InvariantCulture)
                    + "," + CurrentSession.geoPositions[i].Location.Longitude.ToString("0.00000000", System.Globalization.CultureInfo.InvariantCulture)
                    + "," + CurrentSession.geoPositions[i].Location.Altitude.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
                    + "," + CurrentSession.geoPositions[i].Location.HorizontalAccuracy.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture)
                    );
            }
            writer.Close();

            appStorage.Dispose();
        }

        private delegate bool loadSessionDelegate(string ID, bool Tmp);

        /// <summary>
        /// Replaces CurrentSession with a stored one and rebuilds its displays; runs on the
        /// dispatcher through LoadSession. The .dat file is opened first, so a missing file returns
        /// false before anything changes. After that a running session is stopped, which saves it,
        /// everything is reset, the .dat keys are applied, and each .gps fix is replayed into the
        /// fix list, route and graphs. A failure in the .gps part alone does not make it return
        /// false.
        /// </summary>
        private bool loadSession(string ID, bool Tmp)
        {
            IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication();
            StreamReader reader = null;
            string dir = "Sessions";
            if (Tmp == true)
            {
                dir = "TmpSession";
            }
            try
            {
                reader = new StreamReader(new IsolatedStorageFileStream(dir + "\\" + ID + ".dat", FileMode.Open, appStorage));

                if (IsTraining)
                    btnStart_Click(null, null);
                newSession();
                string line = "";

                while ((line = reader.ReadLine()) != null)
                {
                    // Lines without '=' are skipped, as are keys this loop does not know, such as
                    // version.
                    if (line.Length > 0 && line.Contains("="))
                    {
                        string[] data = line.Split(new char[] { '=' });

                        if (data[0] == "name")
                        {
                            CurrentSession.SessionName = data[1];
                        }
                        if (data[0] == "activity")
                        {
                            CurrentSession.Activity = (Session.Activities)Convert.ToInt32(data[1]);
                        }
                        if (data[0] == "elapsedtime")
                        {
                            // Elapsed time goes into AddSeconds, because newSession gave the
                            // session a fresh stopwatch.
                            CurrentSession.AddSeconds = Convert.ToInt64(data[1]);
                        }
                        if (data[0] == "calories")
                        {
                            CurrentSession.Calories = Convert.ToDouble(data[1], System.Globalization.CultureInfo.InvariantCulture);
                        }
                        if (data[0] == "distance")
                        {
                            CurrentSession.Distance = Convert.ToDouble(data[1], System.Globalization.CultureInfo.InvariantCulture);
                        }
                        if (data[0] == "maxspeed")
                        {
                            CurrentSession.MaxSpeed = Convert.ToDouble(data[1], System.Globalization.CultureInfo.InvariantCulture);
                        }
                        if (data[0] == "maxaltitude")
                        {
                            CurrentSession.MaxAltitude = Convert.ToDouble(data[1], System.Globalization.CultureInfo.InvariantCulture);
                        }
                        // Each round line adds its totals to the Remove fields, so after the loop
                        // they hold the sum of all completed rounds.
                        if (data[0] == "round")
                        {
                            string[] roundData = data[1].Split(new char[] { '|' });
                            Round newRound = new Round();
                            newRound.Calories = Convert.ToDouble(roundData[1], System.Globalization.CultureInfo.InvariantCulture);
                            newRound.Distance = Convert.ToDouble(roundData[2], System.Globalization.CultureInfo.InvariantCulture);
                            newRound.ElapsedTime = Convert.ToInt64(roundData[3]);
                            newRound.MaxAltitude = Convert.ToDouble(roundData[4], System.Globalization.CultureInfo.InvariantCulture);
                            newRound.MaxSpeed = Convert.ToDouble(roundData[5], System.Globalization.CultureInfo.InvariantCulture);
                            CurrentSession.RemoveCalories += newRound.Calories;
                            CurrentSession.RemoveDistance += newRound.Distance;
                            CurrentSession.RemoveElapsedTime += newRound.ElapsedTime;
                            CurrentSession.Rounds.Add(newRound);
                        }
                    }
                }
                reader.Close();

                // Taking the file ID as SessionID makes a later save overwrite these files.
                CurrentSession.SessionID = ID;
                Dispatcher.BeginInvoke(delegate()
                {
                    btnTitle.Content = CurrentSession.SessionName;
                    btnActivity.Content = Settings.Activities[(int)CurrentSession.Activity];
                });

                try
                {
                    reader = new StreamReader(new IsolatedStorageFileStream(dir + "\\" + ID + ".gps", FileMode.Open, appStorage));
                    line = "";

                    while ((line = reader.ReadLine()) != null)
                    {
                        // data[0] holds timestamp and offset; data[1] to data[4] hold latitude,
                        // longitude, altitude and accuracy.
                        string[] data = line.Split(new char[] { ',' });
                        string[] data2 = data[0].Split(new char[] { '-' });

                        int year = Convert.ToInt32(data2[0].Substring(0, 4));
                        int month = Convert.ToInt32(data2[0].Substring(4, 2));
                        int day = Convert.ToInt32(data2[0].Substring(6, 2));
                        int hour = Convert.ToInt32(data2[0].Substring(8, 2));
                        int minute = Convert.ToInt32(data2[0].Substring(10, 2));
                        int second = Convert.ToInt32(data2[0].Substring(12, 2));
                        int millisecond = Convert.ToInt32(data2[0].Substring(14, 3));
                        int timeZone = 0;
                        // Offset parsing by pieces: a field ending in -60 splits into two pieces,
                        // giving +60; one ending in --300 splits into three with an empty middle,
                        // giving -300. A line without an offset leaves only the 17-digit
                        // timestamp, whose Int32 conversion fails, so the offset stays 0.
                        try
                        {
                            timeZone = Convert.ToInt32(data2[data2.Length - 1]);
                            if (data2.Length > 2)
                            {
                                timeZone *= (-1);
                            }
                        }
                        catch { }

                        double latitude = Convert.ToDouble(data[1], System.Globalization.CultureInfo.InvariantCulture);
                        double longitude = Convert.ToDouble(data[2], System.Globalization.CultureInfo.InvariantCulture);
                        double altitude = Convert.ToDouble(data[3], System.Globalization.CultureInfo.InvariantCulture);
                        // Accuracy is optional; when missing or unreadable it stays NaN, and NaN
                        // fails both comparisons below, so that fix is dropped.
                        double horizontalAccuracy = double.NaN;
                        try
                        {
                            if (data.Count() > 4)
                            {
                                horizontalAccuracy = Convert.ToDouble(data[4], System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                        catch
                        {
                            horizontalAccuracy = double.NaN;
                        }

                        // Same acceptance rule as during live recording: accuracy above 0 and
                        // below Settings.MaxAccuracy.
                        if (horizontalAccuracy < Settings.MaxAccuracy && horizontalAccuracy > 0)
                        {
                            GeoPosition<GeoCoordinate> gp = new GeoPosition<GeoCoordinate>(new DateTimeOffset(year, month, day, hour, minute, second, millisecond, new TimeSpan(0, timeZone, 0)), new GeoCoordinate(latitude, longitude, altitude));
                            gp.Location.HorizontalAccuracy = horizontalAccuracy;
                            CurrentSession.geoPositions.Add(gp);
                            addPointToPolyLine(new GeoCoordinate(latitude, longitude, altitude));
                        }
                        // Loading rebuilds the speed and altitude graphs, the speed as the mean
                        // of the last max - 1 segments (up to 9; live tracking averages up to 10).
                        if (CurrentSession.geoPositions.Count > 3)
                        {
                            // This runs for every line once more than three fixes were accepted,
                            // including a line just rejected, which then repeats the latest
                            // segment speeds with that line's altitude.
                            int max = CurrentSession.geoPositions.Count;
                            if (max > 10)
                            {
                                max = 10;
                            }
                            double dist = 0;
                            for (int i = 1; i < max; i++)
                            {
                                dist += Calculations.Distance(CurrentSession.geoPositions[CurrentSession.geoPositions.Count - (i + 1)].Location, CurrentSession.geoPositions[CurrentSession.geoPositions.Count - i].Location) / 1000.0 / ((CurrentSession.geoPositions[CurrentSession.geoPositions.Count - i].Timestamp - CurrentSession.geoPositions[CurrentSession.geoPositions.Count - (i + 1)].Timestamp).TotalMilliseconds / 3600000.0);
                            }
                            // addSpeedAltitude is called directly rather than through curSpeed, so
                            // loading changes neither calories nor maximum speed.
                            addSpeedAltitude(dist / (max - 1), altitude);
                        }
                    }
                    reader.Close();
                }
                catch
                {
                    // A missing .gps file or a bad line ends the replay; fixes read so far stay.
                    reader.Close();
                }
                // Fills every displayed value from the loaded totals.
                updateThread(null);
                // Temporary files are deleted after a load so an interrupted session is restored
                // once; each delete has its own try so one failure does not stop the others.
                if (Tmp == true)
                {
                    try
                    {
                        appStorage.DeleteFile("TmpSession\\" + ID + ".dat");
                    }
                    catch { }
                    try
                    {
                        appStorage.DeleteFile("TmpSession\\" + ID + ".gps");
                    }
                    catch { }
                    try
                    {
                        appStorage.DeleteDirectory("TmpSession");
                    }
                    catch { }
                }
                appStorage.Dispose();
                if (CurrentSession.Rounds.Count > 0)
                {
                    // The shown round number counts the round in progress: two completed rounds
                    // show 3.
                    txtRounds.Text = AppResources.round + ": " + (CurrentSession.Rounds.Count + 1).ToString();
                }
                if (CurrentSession.geoPositions.Count > 1)
                {
                    ppEnd.Location = CurrentSession.geoPositions[CurrentSession.geoPositions.Count - 1].Location;
                    ppStart.Location = CurrentSession.geoPositions[0].Location;
                    ppEnd.Visibility = System.Windows.Visibility.Visible;
                    ppStart.Visibility = System.Windows.Visibility.Visible;

                    // A map still zoomed out below 2 gets zoom 17; the view moves now only when
                    // the map page is open at -480, otherwise mapCenter keeps the end point for
                    // btnDockMap_Click.
                    if (mapMain.ZoomLevel < 2)
                    {
                        mapZoom = 17;
                    }
                    if (Canvas.GetLeft(gridContainer) == -480)
                    {
                        mapMain.SetView(ppEnd.Location, mapZoom);
                    }
                    mapCenter = ppEnd.Location;
                }
                return true;
            }
            catch
            {
                // Any failure outside the .gps step, including a bad number in the .dat file,
                // closes the reader and returns false; by then newSession may already have cleared
                // the previous session.
                if (reader != null)
                    reader.Close();
                appStorage.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Queues loadSession on the dispatcher and returns at once; its success value is not
        /// reported back.
        /// </summary>
        public void LoadSession(string ID, bool Tmp = false)
        {
            Dispatcher.BeginInvoke(new loadSessionDelegate(loadSession), ID, Tmp);
        }

        /// <summary>
        /// Watcher status events are handed to the UI thread before any handling touches controls.
        /// </summary>
        private void watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                MyStatusChanged(e);
            });
        }

        /// <summary>
        /// Position events are handed to the UI thread the same way, so MyPositionChanged and the
        /// timer-posted work run on one thread.
        /// </summary>
        private void watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                MyPositionChanged(e);
            });
        }

        /// <summary>
        /// Handles one fix on the dispatcher thread. It stamps the time, moves the map and marker,
        /// shows the position, and then either records the fix for the session or computes a
        /// resting speed. Finally it keeps the fix as LastCoordinate and sets the accuracy icon.
        /// </summary>
        private void MyPositionChanged(GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            LastPosChanged = Environment.TickCount;

            // The map position copies only latitude and longitude.
            GeoCoordinate newPos = new GeoCoordinate(e.Position.Location.Latitude, e.Position.Location.Longitude);

            // A zoom below 2, such as the world view set by ResetMap, switches the follow zoom to
            // 17.
            if (mapMain.ZoomLevel < 2)
            {
                mapZoom = 17;
            }
            // The map follows and the marker moves only while the map page, at -480, is visible;
            // mapCenter is updated anyway.
            if (Canvas.GetLeft(gridContainer) == -480)
            {
                if (mapAutoFollow == true)
                {
                    mapMain.SetView(newPos, mapZoom);
                }
                ppLocation.Location = newPos;
            }
            mapCenter = newPos;

            updateGPS(e.Position.Location);

            // The 0-500 m accuracy filter, for both the training and the resting speed.
            bool accepted = e.Position.Location.HorizontalAccuracy > 0 && e.Position.Location.HorizontalAccuracy < Settings.MaxAccuracy;
            if (IsTraining)
            {
                // Position pings start only once the upload has returned a tracking ID in LiveID,
                // and stop when live tracking is turned off. Each carries the current totals in
                // the query string; the reply is not read.
                if (Settings.LiveTracking == true && CurrentSession.LiveID.Length > 0)
                {
                    WebClient webClient = new WebClient();
                    webClient.DownloadStringAsync(new Uri("http://rennotro.example/ltrack.php?"
                        + "tid=" + CurrentSession.LiveID
                        + "&time=" + DateTime.Now.ToString("yyyyMMdd-HHmmss")
                        + "&lat=" + e.Position.Location.Latitude.ToString("0.00000000", System.Globalization.CultureInfo.InvariantCulture)
                        + "&long=" + e.Position.Location.Longitude.ToString("0.00000000", System.Globalization.CultureInfo.InvariantCulture)
                        + "&elapsedTime=" + Calculations.MSToTime(CurrentSession.ElapsedTime)
                        + "&distance=" + Calculations.MetersToUnit(CurrentSession.Distance)
                        + "&speed=" + Calculations.KphToUnit(CurrentSession.Distance / 1000.0 / (CurrentSession.ElapsedTime / 1000.0 / 3600.0))
                        ));
                }

                // The distance is measured from the last accepted point. A fix that the accuracy
                // filter below rejects adds nothing to the session's distance or speed, though it
                // still counts toward the trial meters.
                if (CurrentSession.geoPositions.Count > 0)
                {
                    double distance = Calculations.Distance(CurrentSession.geoPositions.Last().Location, e.Position.Location);
                    if (accepted)
                        CurrentSession.Distance += distance;
                    // The trial counter is raised before the budget check below, so the fix that
                    // crosses the limit is the one that ends the session.
                    Settings.MetersUsed += distance;

                    if (App.IsTrial)
                    {
                        if (20000 - Settings.MetersUsed > 0)
                        {
                            Dispatcher.BeginInvoke(delegate()
                            {
                                txtTrial.Text = "Trial version - " + Calculations.MetersToUnit(20000 - Settings.MetersUsed) + " left";
                            });
                        }
                        else
                        {
                            // When the budget is used up, a Start press is posted, which stops and
                            // saves the session, and the method returns early, so this fix is
                            // neither stored nor kept as LastCoordinate.
                            Dispatcher.BeginInvoke(delegate()
                            {
                                txtTrial.Text = "Trial version expired";
                                btnStart_Click(null, null);
                                canvasTrial.Visibility = Visibility.Visible;
                            });
                            return;
                        }
                    }

                    // Training speed averages up to 10 segment speeds: the segment to the new fix
                    // plus up to nine stored ones, each distance / 1000 over hours. With 5 stored
                    // fixes max is 5 and the five speeds are divided by 5. A segment of 20 over 4
                    // s gives 0.02 / (4000 / 3600000) = 18.
                    if (CurrentSession.geoPositions.Count > 3 && accepted)
                    {
                        int max = CurrentSession.geoPositions.Count;
                        if (max > 10)
                        {
                            max = 10;
                        }
                        double speed = Calculations.Distance(CurrentSession.geoPositions[CurrentSession.geoPositions.Count - 1].Location, e.Position.Location) / 1000.0 / ((e.Position.Timestamp - CurrentSession.geoPositions[CurrentSession.geoPositions.Count - 1].Timestamp).TotalMilliseconds / 3600000.0);
                        for (int i = 1; i < max; i++)
                        {
                            speed += Calculations.Distance(CurrentSession.geoPositions[CurrentSession.geoPositions.Count - (i + 1)].Location, CurrentSession.geoPositions[CurrentSession.geoPositions.Count - i].Location) / 1000.0 / ((CurrentSession.geoPositions[CurrentSession.geoPositions.Count - i].Timestamp - CurrentSession.geoPositions[CurrentSession.geoPositions.Count - (i + 1)].Timestamp).TotalMilliseconds / 3600000.0);
                        }
                        // The assignment raises OnCurSpeedUpdated, so each accepted fix adds
                        // calories and one graph sample.
                        curSpeed = speed / max;
                    }
                }
                // Only accepted fixes are stored and drawn; the route update is queued behind the
                // current handler.
                if (accepted)
                {
                    CurrentSession.geoPositions.Add(e.Position);
                    Dispatcher.BeginInvoke(new addPointToPolyLineDelegate(addPointToPolyLine), e.Position.Location);
                }

                // Maximum altitudes take every fix, accepted or not.
                if (CurrentSession.MaxAltitude < e.Position.Location.Altitude)
                {
                    CurrentSession.MaxAltitude = e.Position.Location.Altitude;
                }
                if (CurrentSession.MaxAltitudeRound < e.Position.Location.Altitude)
                {
                    CurrentSession.MaxAltitudeRound = e.Position.Location.Altitude;
                }
            }
            else
            {
                // Resting speed uses two consecutive fixes that both pass the accuracy filter. The
                // setter still raises the session maxima, while its event handler ignores the
                // sample outside training.
                if (LastCoordinate != null && LastCoordinate.Location.HorizontalAccuracy > 0 && LastCoordinate.Location.HorizontalAccuracy < Settings.MaxAccuracy && accepted)
                {
                    curSpeed = Calculations.Distance(LastCoordinate.Location, e.Position.Location) / 1000.0 / ((e.Position.Timestamp - LastCoordinate.Timestamp).TotalMilliseconds / 3600000.0);
                }
            }
            LastCoordinate = e.Position;
            // Accuracy bands: under 15 gives icon 5, under 25 gives 4, under 40 gives 3, under 60
            // gives 2, under 100 gives 1, and anything else, including NaN, gives 0; an accuracy
            // of 30 shows icon 3.
            int accPic = 0;
            if (LastCoordinate.Location.HorizontalAccuracy < 15)
            {
                accPic = 5;
            }
            else if (LastCoordinate.Location.HorizontalAccuracy < 25)
            {
                accPic = 4;
            }
            else if (LastCoordinate.Location.HorizontalAccuracy < 40)
            {
                accPic = 3;
            }
            else if (LastCoordinate.Location.HorizontalAccuracy < 60)
            {
                accPic = 2;
            }
            else if (LastCoordinate.Location.HorizontalAccuracy < 100)
            {
                accPic = 1;                
            }
            imgGPS.Source = GPSimages[accPic];
        }

        private delegate void addPointToPolyLineDelegate(GeoCoordinate coor);

        /// <summary>
        /// Adds a coordinate to the route, thinning it when it grows long. A busy flag is polled
        /// every 10 ms for up to 2 s; if it stays set the point is dropped. A point is added when
        /// the step is 1 or the stored fix count is a multiple of the step; callers store the fix
        /// before this runs, so the count includes it.
        /// </summary>
        private void addPointToPolyLine(GeoCoordinate coor)
        {
            int startTime = Environment.TickCount;

            while (currentlyAddingPointToPolyLine == true)
            {
                if ((Environment.TickCount - startTime) > 2000)
                {
                    return;
                }
                Thread.Sleep(10);
            }
            
            currentlyAddingPointToPolyLine = true;
            if (polylineEveryPoint <= 1 || CurrentSession.geoPositions.Count % polylineEveryPoint == 0)
            {
                polyLine.Locations.Add(coor);
            }

            // At 600 vertices the route is rebuilt from all stored fixes with step ceil(count /
            // 400 + 0.5): 600 fixes give step 2 and 300 vertices.
            if (polyLine.Locations.Count >= 600)
            {
                polylineEveryPoint = (int)Math.Ceiling((double)CurrentSession.geoPositions.Count / 400.0 + 0.5);
                polyLine.Locations.Clear();
                for (int i = 0; i < CurrentSession.geoPositions.Count; i += polylineEveryPoint)
                {
                    polyLine.Locations.Add(CurrentSession.geoPositions[i].Location);
                }
            }
            currentlyAddingPointToPolyLine = false;        
        }

        /// <summary>
        /// Maps watcher status to the GPS icon and text. The text moves right to 45 when the icon
        /// is shown and back to 5 when it is hidden. Ready resets the map to the world view, which
        /// makes the next fix restore zoom 17; NoData shows the position marker only outside
        /// training.
        /// </summary>
        private void MyStatusChanged(GeoPositionStatusChangedEventArgs e)
        {
            switch (e.Status)
            {
                case GeoPositionStatus.Disabled:
                    ppLocation.Visibility = Visibility.Collapsed;
                    imgGPS.Visibility = Visibility.Collapsed;
                    txtGPSStatus.Margin = new Thickness(5, txtGPSStatus.Margin.Top, 0, 0);
                    txtGPSStatus.Text = AppResources.gps + ": " + AppResources.gpsoff;
                    break;
                case GeoPositionStatus.Initializing:
                    ppLocation.Visibility = Visibility.Collapsed;
                    imgGPS.Visibility = Visibility.Visible;
                    txtGPSStatus.Margin = new Thickness(45, txtGPSStatus.Margin.Top, 0, 0);
                    imgGPS.Source = GPSimages[0];

                    txtGPSStatus.Text = AppResources.gps + ": " + AppResources.gpsinit;
                    break;
                case GeoPositionStatus.Ready:
                    ppLocation.Visibility = Visibility.Collapsed;
                    ResetMap();
                    imgGPS.Visibility = Visibility.Visible;
                    txtGPSStatus.Margin = new Thickness(45, txtGPSStatus.Margin.Top, 0, 0);
                    imgGPS.Source = GPSimages[0];

                    txtGPSStatus.Text = AppResources.gps + ": " + AppResources.gpson;
                    break;
                case GeoPositionStatus.NoData:
                    if (IsTraining == false)
                    {
                        ppLocation.Visibility = Visibility.Visible;
                    }

                    imgGPS.Visibility = Visibility.Visible;
                    txtGPSStatus.Margin = new Thickness(45, txtGPSStatus.Margin.Top, 0, 0);
                    imgGPS.Source = GPSimages[0];

                    txtGPSStatus.Text = AppResources.gps + ": " + AppResources.gpson;
                    break;
            }
        }

        /// <summary>
        /// Centers the map on latitude and longitude 0 at zoom 1 and hides the position marker
        /// there.
        /// </summary>
        private void ResetMap()
        {
            GeoCoordinate world = new GeoCoordinate(0, 0);
            mapMain.SetView(world, 1);
            ppLocation.Location = world;
            ppLocation.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Starts a high-accuracy GeoCoordinateWatcher when location use is allowed and no running
        /// watcher exists. The permission check comes before the handlers are attached, so a
        /// refused watcher is kept unstarted while GPSOn already reads true. MovementThreshold 5
        /// suppresses fixes closer than 5 metres to the previous one.
        /// </summary>
        private void appbar_btnGPS_Click(object sender, EventArgs e)
        {
            if (Settings.LocationService == false)
            {
                Settings.GPSOn = false;
                MessageBox.Show(AppResources.gpsprohibited);
                return;
            }
            if (watcher == null || watcher.Status == GeoPositionStatus.Disabled)
            {
                Settings.GPSOn = true;
                watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High);

                if (watcher.Permission != GeoPositionPermission.Granted)
                {
                    MessageBox.Show(AppResources.gpsprohibited);
                    return;
                }
                watcher.MovementThreshold = 5;
                watcher.StatusChanged += new EventHandler<GeoPositionStatusChangedEventArgs>(this.watcher_StatusChanged);
                watcher.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(this.watcher_PositionChanged);
                watcher.Start();
            }
        }

        /// <summary>
        /// Runs when the page is shown again, for example after the settings or naming pages: the
        /// element grid is rebuilt if flagged, the graph labels are recomputed under the current
        /// unit setting, and the title and activity are reloaded from the static session before the
        /// entry animation starts.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (ElementsChanged == true)
            {
                addElements();
                ElementsChanged = false;
            }
            checkgraphText();
            checkAgraphText();
            btnTitle.Content = CurrentSession.SessionName;
            btnActivity.Content = Settings.Activities[(int)CurrentSession.Activity];
            base.OnNavigatedTo(e);
            NavToMainPageSB.Begin();
        }

        /// <summary>
        /// After an announcement ends the source is cleared, and music or radio is turned back on
        /// only if it was on when the announcement began.
        /// </summary>
        private void mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            mediaElement.Source = null;
            if (ResumePlaying)
            {
                MediaPlayer.Resume();
            }
            if (ResumeRadio)
            {
                FMRadio.Instance.PowerMode = RadioPowerMode.On;
            }
        }

        /// <summary>
        /// Any pointer movement over the map stops auto-follow until a zoom button re-enables it.
        /// </summary>
        private void mapMain_MouseMove(object sender, MouseEventArgs e)
        {
            mapAutoFollow = false;
        }

        /// <summary>
        /// Re-enables following and jumps to the latest position at zoom 17, also storing that zoom
        /// for later fixes.
        /// </summary>
        private void btnZoomCurrent_Click(object sender, RoutedEventArgs e)
        {
            mapAutoFollow = true;
            if (mapCenter != null)
            {
                mapZoom = 17;
                mapMain.SetView(mapCenter, 17);
            }
        }

        /// <summary>
        /// Reads every queued gesture. On the home view, a completed drag whose total translation
        /// is over 75 px sideways and under 50 px vertically swaps the two element panels, fading
        /// in whichever is hidden; the storyboard's Completed handler collapses the other.
        /// Comparing squares ignores direction: X = -80 gives 6400 &gt; 5625.
        /// </summary>
        private void LayoutRoot_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample g = TouchPanel.ReadGesture();
                if (g.GestureType == GestureType.DragComplete && Canvas.GetLeft(gridContainer) == 0)
                {                    
                    Point diff = e.TotalManipulation.Translation;
                    if (Math.Pow(diff.X, 2) > 75 * 75)
                    {
                        if (Math.Pow(e.TotalManipulation.Translation.Y, 2) < 50 * 50)
                        {
                            if (gridElements.Visibility == Visibility.Collapsed)
                            {
                                gridElements.Opacity = 0;
                                gridElements.Visibility = Visibility.Visible;
                                sbGridElementsIn.Begin();
                            }
                            else
                            {
                                gridMainElements.Opacity = 0;
                                gridMainElements.Visibility = Visibility.Visible;
                                sbGridMainElementsIn.Begin();
                            }                            
                        }
                    }
                }
            } 
        }

        #region Animation
        #region CreateRotationAnimation
        /// <summary>
        /// Builds an eased animation of one PlaneProjection property named by What, such as
        /// RotationY, on obj; obj needs a PlaneProjection as its Projection for the path to
        /// resolve. It holds the end value and starts beginTime ms after its storyboard begins.
        /// </summary>
        private DoubleAnimation CreateRotationAnimation(DependencyObject obj, double from, double value, double milliseconds, double beginTime, string What, EasingMode easing = EasingMode.EaseInOut)
        {
            CubicEase CEase = new CubicEase() { EasingMode = easing };

            DoubleAnimation dAni = new DoubleAnimation();

            PropertyPath propPath = new PropertyPath("(UIElement.Projection).(PlaneProjection." + What + ")");

            dAni.BeginTime = TimeSpan.FromMilliseconds(beginTime);
            dAni.Duration = new Duration(TimeSpan.FromMilliseconds(milliseconds));
            dAni.From = from;
            dAni.To = value;
            dAni.FillBehavior = FillBehavior.HoldEnd;
            dAni.EasingFunction = CEase;

            Storyboard.SetTarget(dAni, obj);
            Storyboard.SetTargetProperty(dAni, propPath);

            return dAni;
        }

        #endregion
        #region CreateOpacityAnimation
        /// <summary>
        /// Same construction for the Opacity property, easing in by default.
        /// </summary>
        private DoubleAnimation CreateOpacityAnimation(DependencyObject obj, double from, double value, double milliseconds, double beginTime, EasingMode easing = EasingMode.EaseIn)
        {
            CubicEase CEase = new CubicEase() { EasingMode = easing };

            DoubleAnimation dAni = new DoubleAnimation();

            PropertyPath propPath = new PropertyPath("(UIElement.Opacity)");

            dAni.BeginTime = TimeSpan.FromMilliseconds(beginTime);
            dAni.Duration = new Duration(TimeSpan.FromMilliseconds(milliseconds));
            dAni.From = from;
            dAni.To = value;
            dAni.FillBehavior = FillBehavior.HoldEnd;
            dAni.EasingFunction = CEase;

            Storyboard.SetTarget(dAni, obj);
            Storyboard.SetTargetProperty(dAni, propPath);

            return dAni;
        }

        #endregion
        #endregion

        /// <summary>
        /// Draws the home altitude graph, which addSpeedAltitude skips while another view is open,
        /// then slides the container to the home view. During training the route is taken off the
        /// map; btnDockMap_Click puts it back.
        /// </summary>
        private void btnDockHome_Click(object sender, RoutedEventArgs e)
        {
            pathGeometryMain.Figures.Clear();
            if (MainAgraphLinePointCollection.Count > 0)
            {
                PathFigure pathFigure = Bezier.GetBezierSegments(MainAgraphLinePointCollection, 2);
                pathGeometryMain.Figures.Add(pathFigure);
            }
            Canvas.SetLeft(gridContainer, 0);
            if (IsTraining)
            {
                mapMain.Children.Remove(polyLine);
            }
        }

        /// <summary>
        /// Puts the route back at index 0, so it is drawn before the map's other children,
        /// recenters when following, moves the marker and slides to the map view at -480.
        /// </summary>
        private void btnDockMap_Click(object sender, RoutedEventArgs e)
        {
            if (mapMain.Children.Contains(polyLine) == false)
            {
                mapMain.Children.Insert(0, polyLine);
            }
            if (mapAutoFollow == true)
            {
                mapMain.SetView(mapCenter, mapZoom);
            }
            ppLocation.Location = mapCenter;
            Canvas.SetLeft(gridContainer, -480);
        }

        /// <summary>
        /// Draws both graph-page graphs from their current points before sliding to -960, since
        /// addSpeedAltitude skips drawing while that page is hidden.
        /// </summary>
        private void btnDockGraph_Click(object sender, RoutedEventArgs e)
        {
            pathGeometry1.Figures.Clear();
            if (graphLinePointCollection.Count > 0)
            {
                PathFigure pathFigure1 = Bezier.GetBezierSegments(graphLinePointCollection, 2);
                pathGeometry1.Figures.Add(pathFigure1);
            }
            pathGeometry2.Figures.Clear();
            if (AgraphLinePointCollection.Count > 0)
            {
                PathFigure pathFigure1 = Bezier.GetBezierSegments(AgraphLinePointCollection, 2);
                pathGeometry2.Figures.Add(pathFigure1);
            }
            Canvas.SetLeft(gridContainer, -960);
            if (IsTraining)
            {
                mapMain.Children.Remove(polyLine);
            }
        }

        /// <summary>
        /// Opens the menu by fading it in from opacity 0, or runs the close storyboard, whose
        /// Completed handler collapses it.
        /// </summary>
        private void btnDockMore_Click(object sender, RoutedEventArgs e)
        {
            if (gridMenu.Visibility == Visibility.Collapsed)
            {
                gridMenu.Opacity = 0;
                gridMenu.Visibility = Visibility.Visible;
                sbMenuOpen.Begin();
            }
            else
            {
                sbMenuClose.Begin();
            }
        }

        /// <summary>
        /// Switches between aerial and road view and saves the choice with the same 0 and 1 values
        /// the constructor reads.
        /// </summary>
        private void btnMapTerrain_Click(object sender, RoutedEventArgs e)
        {
            if (mapMain.Mode is AerialMode)
            {
                mapMain.Mode = new Microsoft.Phone.Controls.Maps.RoadMode();
                Settings.MapType = 1;
            }
            else
            {
                mapMain.Mode = new Microsoft.Phone.Controls.Maps.AerialMode(true);
                Settings.MapType = 0;
            }
            Settings.SaveValue("MapType", Settings.MapType);
        }

        private void btnMapPosition_Click(object sender, RoutedEventArgs e)
        {
            mapAutoFollow = true;
            if (mapCenter != null)
            {
                mapZoom = 17;
                mapMain.SetView(mapCenter, 17);
            }
        }

        /// <summary>
        /// Once the fade-in finishes the other panel is collapsed, so only one of the two is
        /// visible.
        /// </summary>
        private void sbGridMainElementsIn_Completed(object sender, EventArgs e)
        {
            gridElements.Visibility = Visibility.Collapsed;
        }

        private void sbGridElementsIn_Completed(object sender, EventArgs e)
        {
            gridMainElements.Visibility = Visibility.Collapsed;
        }

        private void btnTitle_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/SessionNamePage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// The activity picker is created once and reused; its selection starts from the current
        /// session's activity each time, with list index equal to the activity's enum value.
        /// </summary>
        private void btnActivity_Click(object sender, RoutedEventArgs e)
        {
            if (dialogActivities == null)
            {
                dialogActivities = new PickerBoxDialog();
                if (Settings.Activities == null)
                {
                    Settings.Load();
                }
                dialogActivities.ItemSource = Settings.Activities;
                dialogActivities.Title = AppResources.activity;

                dialogActivities.Closed += new EventHandler(dialogActivities_Closed);
            }
            dialogActivities.SelectedIndex = (int)CurrentSession.Activity;
            dialogActivities.Show();
        }

        /// <summary>
        /// Whatever index the picker holds when closed becomes the session's activity.
        /// </summary>
        private void dialogActivities_Closed(object sender, EventArgs e)
        {
            CurrentSession.Activity = (Session.Activities)dialogActivities.SelectedIndex;
            btnActivity.Content = Settings.Activities[dialogActivities.SelectedIndex];
        }

        /// <summary>
        /// Confirmation is asked only during training; accepting stops the session, which saves it,
        /// before a new one replaces it and the naming page opens.
        /// </summary>
        private void btnNewSession_Click(object sender, RoutedEventArgs e)
        {
            if (IsTraining == false || MessageBox.Show(AppResources.newsessionwarning, "G-Sports", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                if (IsTraining)
                {
                    btnStart_Click(null, null);
                }
                newSession();
                NavigationService.Navigate(new Uri("/SessionNamePage.xaml", UriKind.Relative));
            }
        }

        private void btnSessions_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/SessionsPage.xaml", UriKind.Relative));
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.Relative));
        }

        private void sbMenuClose_Completed(object sender, EventArgs e)
        {
            gridMenu.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the store page for this app.
        /// </summary>
        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
            marketplaceDetailTask.Show();
        }

        /// <summary>
        /// Starts the live-tracking chain: stored Twitter credentials go into the control, then
        /// Facebook login runs if enabled, otherwise Twitter login, and the handlers continue to
        /// UploadFacebookTwitter. With neither enabled a message asks the user to allow one.
        /// </summary>
        private void StartLiveTracking()
        {
            twitterControl.AccessToken = User.Tw_accessToken;
            twitterControl.AccessTokenSecret = User.Tw_accessTokenSecret;
            twitterControl.UserID = User.Tw_userID;
            twitterControl.UserScreenName = User.Tw_userScreenName;
            if (Settings.LiveFacebook == true)
            {
                canvasLiveTracking.Visibility = Visibility.Visible;
                facebookControl.Visibility = Visibility.Visible;
                facebookControl.Login();
            }
            else if (Settings.LiveTwitter == true)
            {
                canvasLiveTracking.Visibility = Visibility.Visible;
                twitterControl.Visibility = Visibility.Visible;
                twitterControl.Login();
            }
            else
            {
                MessageBox.Show("You need to allow publishing your current session to Facebook or Twitter! Please check the options!");
            }
        }

        /// <summary>
        /// The login overlay is hidden whatever the outcome; a successful login continues by
        /// fetching the user's Facebook ID.
        /// </summary>
        void facebookControl_LoginCompleted(object sender, bool successful, object result)
        {
            facebookControl.Visibility = Visibility.Collapsed;
            canvasLiveTracking.Visibility = Visibility.Collapsed;
            if (!successful)
            {
                MessageBox.Show("Facebook login failed!");
                return;
            }
            facebookControl.GetMyID();
        }

        /// <summary>
        /// Stores the Facebook ID, then logs in to Twitter when that is also enabled, so the upload
        /// waits for the Twitter login; otherwise it uploads at once.
        /// </summary>
        void facebookControl_MyIDLoaded(object sender, bool successful, object result)
        {
            if (!successful)
            {
                MessageBox.Show("Facebook login failed!");
                return;
            }
                
            FBUser fbUser = (FBUser)result;
            User.FBID = fbUser.ID;
            Settings.SaveValue("FBID", User.FBID);

            if (Settings.LiveTwitter == true)
            {
                canvasLiveTracking.Visibility = Visibility.Visible;
                twitterControl.Visibility = Visibility.Visible;
                twitterControl.Login();
            }
            else
            {
                UploadFacebookTwitter();
            }
        }

        void facebookControl_PostToWallDone(object sender, bool successful, object result)
        {
            if (!successful)
            {
                MessageBox.Show("Can't post on your Facebook wall!\r\nError: " + (string)result);
            }
        }

        /// <summary>
        /// UI changes go through the dispatcher, while storing the credentials and starting the
        /// upload run on the thread that raised the event.
        /// </summary>
        void twitterControl_LoginCompleted(object sender, bool successful, object result)
        {
            Dispatcher.BeginInvoke(delegate()
            {
                twitterControl.Visibility = Visibility.Collapsed;
                canvasLiveTracking.Visibility = Visibility.Collapsed;
            });
            if (!successful)
            {
                Dispatcher.BeginInvoke(delegate()
                {
                    MessageBox.Show("Twitter login failed!");
                });
                return;
            }

            User.Tw_userScreenName = twitterControl.UserScreenName;
            User.Tw_userID = twitterControl.UserID;
            User.Tw_accessTokenSecret = twitterControl.AccessTokenSecret;
            User.Tw_accessToken = twitterControl.AccessToken;

            Settings.SaveValue("Tw_accessToken", User.Tw_accessToken);
            Settings.SaveValue("Tw_accessTokenSecret", User.Tw_accessTokenSecret);
            Settings.SaveValue("Tw_userID", User.Tw_userID);
            Settings.SaveValue("Tw_userScreenName", User.Tw_userScreenName);

            UploadFacebookTwitter();
        }

        void twitterControl_PostToWallDone(object sender, bool successful, object result)
        {
            if (!successful)
            {
                Dispatcher.BeginInvoke(delegate()
                {
                    MessageBox.Show("Can't post your Twitter message!\r\nError: " + (string)result);
                });
            }
        }

        /// <summary>
        /// Sends the session to the tracking web service as a form-encoded POST: account IDs,
        /// email, session name, ID, activity, formatted time and distance, language, version and
        /// all stored fixes. The wall post and tweet text are prepared first, and
        /// webClientFB_UploadStringCompleted sends them once the reply carries a tracking ID.
        /// </summary>
        private void UploadFacebookTwitter()
        {
            string metadata = "fid=" + HttpUtility.UrlEncode(User.FBID)
                + "&tid=" + HttpUtility.UrlEncode(User.Tw_userID)
                + "&tname=" + HttpUtility.UrlEncode(User.Tw_userScreenName)
                + "&email=" + HttpUtility.UrlEncode(User.EMail)
                + "&time=" + HttpUtility.UrlEncode(CurrentSession.SessionID)
                + "&name=" + HttpUtility.UrlEncode(CurrentSession.SessionName)
                + "&activity=" + HttpUtility.UrlEncode(Settings.Activities[(int)CurrentSession.Activity])
                + "&elapsedTime=" + HttpUtility.UrlEncode(Calculations.MSToTime(CurrentSession.ElapsedTime))
                + "&distance=" + HttpUtility.UrlEncode(Calculations.MetersToUnit(CurrentSession.Distance))
                + "&language=" + HttpUtility.UrlEncode(AppResources.language)
                + "&version=" + Settings.Version;

            string data = "";
            // Each fix adds longitude, latitude, a trailing comma and a space, longitude first:
            // one fix at latitude 48.1 and longitude 11.5 gives 11.50000000,48.10000000, followed
            // by the space.
            if (CurrentSession.geoPositions != null && CurrentSession.geoPositions.Count > 0)
            {
                for (int i = 0; i < CurrentSession.geoPositions.Count; i++)
                {
                    data += CurrentSession.geoPositions[i].Location.Longitude.ToString("0.00000000", System.Globalization.CultureInfo.InvariantCulture)
                        + "," + CurrentSession.geoPositions[i].Location.Latitude.ToString("0.00000000", System.Globalization.CultureInfo.InvariantCulture) + ",";
                    data += " ";
                }
            }
            metadata += "&data=" + HttpUtility.UrlEncode(data);

            if (Settings.LiveFacebook == true)
            {
                wp = new FBWallPost(false);
                wp.TheDescription = Settings.Activities[(int)CurrentSession.Activity];
                wp.TheMessage = AppResources.livetrackfacebook;
                wp.TheName = "G-Sports";
                wp.ThePictureLink = "http://www.example/rennotro/fb_new.png";
            }
            else
            {
                wp = null;
            }

            if (Settings.LiveTwitter == true)
            {
                TwitterMessage = AppResources.livetracktwitter + " ";
            }
            else
            {
                TwitterMessage = string.Empty;
            }

            WebClient webClientFB = new WebClient();
            webClientFB.Headers["Content-Type"] = "application/x-www-form-urlencoded";
            webClientFB.UploadStringCompleted += new UploadStringCompletedEventHandler(webClientFB_UploadStringCompleted);
            webClientFB.UploadStringAsync(new Uri("http://rennotro.example/fb.php"), "POST", metadata);
        }

        /// <summary>
        /// True when Convert.ToInt32 succeeds; text that is not a number or exceeds the Int32 range
        /// gives false, while a null string converts to 0 and gives true.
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
        /// An integer reply is the tracking ID: storing it in LiveID enables the per-fix pings, and
        /// the wall post link and the tweet are completed with it and sent. Any other reply is
        /// shown to the user as is.
        /// </summary>
        private void webClientFB_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                if (e.Error == null)
                {
                    if (IsInteger(e.Result))
                    {
                        CurrentSession.LiveID = e.Result;
                        if (wp != null)
                        {
                            wp.TheLink = "http://rennotro.example/t/" + e.Result;
                            facebookControl.PostToWall(wp);
                        }
                        if (!string.IsNullOrEmpty(TwitterMessage))
                        {
                            TwitterMessage = TwitterMessage + "http://g.example/" + e.Result;
                            twitterControl.PostToWall(TwitterMessage);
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
        /// Toggles and saves the live-tracking setting. Turning it on during training starts the
        /// login chain at once; otherwise it starts with the next Start. Turning it off stops the
        /// pings, since MyPositionChanged checks this setting.
        /// </summary>
        private void btnLiveTracking_Click(object sender, RoutedEventArgs e)
        {
            Settings.LiveTracking = !Settings.LiveTracking;
            Settings.SaveValue("LiveTracking", Settings.LiveTracking);
            if (Settings.LiveTracking == true)
            {

                if (IsTraining == true)
                {
                    StartLiveTracking();
                }

                btnLiveTracking.Content = AppResources.livetrackon;
            }
            else
            {
                btnLiveTracking.Content = AppResources.livetrackoff;
            }
        }
    }
}
