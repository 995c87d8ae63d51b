/*
 * Holds the app's settings as static fields, loads them once from the isolated storage application
 * settings, and backs the settings page whose controls edit them. Load reads each stored key into
 * its static field and keeps the field's default when the key is absent. It then fills the display
 * and speech flag dictionaries and builds the localized lists used by the pickers and the activity
 * dialog. The page constructor calls Load when needed and copies the values into the controls. The
 * edit handlers write each new value back into its static field and store it at once under the
 * same key that Load reads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Text.RegularExpressions;
using Microsoft.Phone.Tasks;
using RennoTro.lang;
using System.Globalization;
using System.IO.IsolatedStorage;
using ElementLibrary;
using Phone.Controls;

namespace RennoTro
{
    public partial class Settings : PhoneApplicationPage
    {
        /// <summary>
        /// Sent as the version parameter in the support page query that btnSupport_Click builds.
        /// </summary>
        public const string Version = "1.6";
        #region Properties
        /// <summary>
        /// These initial values are the defaults Load keeps whenever no stored key of the same name
        /// exists; for example Units stays 0 (metric) on a fresh install.
        /// </summary>
        public static bool FirstLaunch = true;
        public static bool Ignore0Altitude = true;
        public static int MapType = 0;
        public static int Units = 0; // 0 -> Metric, 1 -> Imperial
        public static int DiagramUnits = 0; // 0 -> Speed, 1 -> Pace
        public static bool LocationService = true;
        public static bool LockscreenActive = true;
        public static bool AutoSplit = true;
        public const double MaxAccuracy = 500.0;
        /// <summary>
        /// Load fills this with defaults and then overwrites each entry from a stored key "Display"
        /// + name, for example "DisplayAltitude".
        /// </summary>
        public static IDictionary<string, bool> DisplayInformation = new Dictionary<string, bool>();
        private static double _MetersUsed = 0.0;
        /// <summary>
        /// The setter stores the value on every assignment, even when it has not changed. Load
        /// writes the backing field directly, so loading does not trigger a save.
        /// </summary>
        public static double MetersUsed
        {
            get { return _MetersUsed; }
            set
            {
                _MetersUsed = value;
                SaveValue("MetersUsed", _MetersUsed);
            }
        }

        // Speech settings
        public static bool SpeechOutput = false;
        /// <summary>
        /// Persisted once the speech notice is accepted, so chkSpeechOutput_Checked prompts only
        /// until the first time the user accepts.
        /// </summary>
        private static bool SpeechOutputInformed = false;
        /// <summary>
        /// Holds the frequency picker index, not seconds; SpeechInterval turns it into seconds.
        /// </summary>
        private static int SpeechFrequency = 3;
        public static int SpeechInterval
        {
            get
            {
                // Maps the picker index to seconds; for example index 3 gives 300 s, and 0 or any
                // out-of-range index gives 60 s.
                if (SpeechFrequency == 1) return 120;
                else if (SpeechFrequency == 2) return 180;
                else if (SpeechFrequency == 3) return 300;
                else if (SpeechFrequency == 4) return 600;
                else if (SpeechFrequency == 5) return 1200;
                else if (SpeechFrequency == 6) return 1800;
                else if (SpeechFrequency == 7) return 3600;
                else return 60;
            }
        }
        public static double SpeechVolume = 0.6;
        /// <summary>
        /// Keyed like DisplayInformation but stored as "Speech" + name. chkSpeechItems_Checked uses
        /// each checkbox Tag as the key.
        /// </summary>
        public static IDictionary<string, bool> SpeechInformation = new Dictionary<string, bool>();

        // Live tracking settings
        public static bool LiveTracking = false;
        public static bool LiveFacebook = true;
        public static bool LiveTwitter = false;
        #endregion

        public Settings()
        {
            InitializeComponent();
            // Load() fills the stored values, the picker source lists and the Activities array,
            // so it must run before the activity dialog is built and any field is shown below.
            if (Activities == null)
                Load();
            InitPickerBoxDialog();
            // The buy button is made visible only in trial mode.
            if (App.IsTrial)
                btnBuy.Visibility = System.Windows.Visibility.Visible;
            // General
            pickGender.ItemsSource = genderItems;
            // Gender is kept as the picker index, so 0 and 1 follow the order of genderItems.
            pickGender.SelectedIndex = User.Gender;
            txtAge.Text = User.Age.ToString("0");
            // The labels name the unit the text boxes expect, which matches the ranges checked in
            // the LostFocus handlers for the same Units value.
            string weightPostFix = AppResources.weight + " (";
            if (Units == 0) weightPostFix += AppResources.kg; else weightPostFix += AppResources.lb;
            weightPostFix += ")";
            tbWeight.Text = weightPostFix;
            txtWeight.Text = Calculations.KiloToUnit(User.Weight, false);
            string sizePostFix = AppResources.size + " (";
            if (Units == 0) sizePostFix += AppResources.cm; else sizePostFix += AppResources.feet;
            sizePostFix += ")";
            tbSize.Text = sizePostFix;
            txtSize.Text = Calculations.CmToUnit(User.Size, false);
            // The activity enum value doubles as the index into Activities, for both the button
            // label and the dialog preselection.
            selectedActivityIndex = (int)User.Activity;
            btnActivity.DataContext = Activities[selectedActivityIndex];
            txtEMail.Text = User.EMail;

            pickUnits.ItemsSource = unitsItems;
            pickUnits.SelectedIndex = Units;
            pickDiagramUnits.ItemsSource = diagramUnitsItems;
            pickDiagramUnits.SelectedIndex = DiagramUnits;

            chkLocationService.IsChecked = LocationService;
            chkRunInBackground.IsChecked = LockscreenActive;
            chkAutoSplit.IsChecked = AutoSplit;

            chkSpeechOutput.IsChecked = SpeechOutput;
            pickSpeechFrequency.ItemsSource = frequencyItems;
            pickSpeechFrequency.SelectedIndex = SpeechFrequency;
            sldSpeechVolume.Value = SpeechVolume;
            // Load adds all nine speech keys, so these lookups find their keys once Load has run.
            chkSpeechTime.IsChecked = SpeechInformation["Time"];
            chkSpeechSpeed.IsChecked = SpeechInformation["Speed"];
            chkSpeechPace.IsChecked = SpeechInformation["Pace"];
            chkSpeechDistance.IsChecked = SpeechInformation["Distance"];
            chkSpeechCalories.IsChecked = SpeechInformation["Calories"];
            chkSpeechAltitude.IsChecked = SpeechInformation["Altitude"];
            chkSpeechLapTime.IsChecked = SpeechInformation["LapTime"];
            chkSpeechAverageSpeed.IsChecked = SpeechInformation["AverageSpeed"];
            chkSpeechAveragePace.IsChecked = SpeechInformation["AveragePace"];

            chkLiveFacebook.IsChecked = LiveFacebook;
            chkLiveTwitter.IsChecked = LiveTwitter;
        }
        /// <summary>
        /// Created once per page instance; its Closed handler reads SelectedIndex back.
        /// </summary>
        PickerBoxDialog dialogActivities;
        private void InitPickerBoxDialog()
        {
            dialogActivities = new PickerBoxDialog();
            dialogActivities.ItemSource = Activities;
            dialogActivities.Title = RennoTro.lang.AppResources.favoriteactivity;
            dialogActivities.Closed += new EventHandler(dialogActivities_Closed);
        }
        /// <summary>
        /// Stays null until Load runs, and the constructor uses that null to decide whether to call
        /// Load.
        /// </summary>
        public static string[] Activities;
        /// <summary>
        /// The picker source lists are static, so every page instance shares the lists built by
        /// Load; each list's order defines the meaning of the stored index.
        /// </summary>
        private static List<string> genderItems;
        private static List<string> unitsItems;
        private static List<string> diagramUnitsItems;
        private static List<string> frequencyItems;

        #region Load and Save Configs
        /// <summary>
        /// The application-wide key/value store; LoadValue reads entries by key and SaveValue
        /// writes them.
        /// </summary>
        private static IsolatedStorageSettings userSettings = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// Prevents a second run, which would throw on the dictionary Add calls because the keys
        /// would already exist.
        /// </summary>
        private static bool IsLoaded = false;
        public static void Load()
        {
            if (IsLoaded) return;
            LoadValue("MapType", ref MapType);
            LoadValue("FirstLaunch", ref FirstLaunch);
            LoadValue("MetersUsed", ref _MetersUsed);
            LoadValue("Ignore0Altitude", ref Ignore0Altitude);

            // Loaded into the backing field so that loading does not go through the GPSOn setter
            // and save again.
            LoadValue("GPSOn", ref gpsOn);

            // The enum is read through an int local because the LoadValue overloads take only
            // bool, int, double and string.
            int activity = (int)User.Activity;
            LoadValue("Activity", ref activity);
            User.Activity = (Session.Activities)activity;
            LoadValue("Gender", ref User.Gender);
            LoadValue("Weight", ref User.Weight);
            LoadValue("Size", ref User.Size);
            LoadValue("Age", ref User.Age);
            LoadValue("EMail", ref User.EMail);

            LoadValue("FBID", ref User.FBID);

            LoadValue("Tw_accessToken", ref User.Tw_accessToken);
            LoadValue("Tw_accessTokenSecret", ref User.Tw_accessTokenSecret);
            LoadValue("Tw_userID", ref User.Tw_userID);
            LoadValue("Tw_userScreenName", ref User.Tw_userScreenName);

            LoadValue("LocationService", ref LocationService);
            LoadValue("LockscreenActive", ref LockscreenActive);
            LoadValue("AutoSplit", ref AutoSplit);
            LoadValue("Units", ref Units);
            LoadValue("DiagramUnits", ref DiagramUnits);

            // Defaults are added before loading because LoadKVP reads the current entry and
            // replaces it only when a stored key exists. On a fresh install the first six stay on
            // and the rest stay off.
            DisplayInformation.Add("Time", true);
            DisplayInformation.Add("Speed", true);
            DisplayInformation.Add("Pace", true);
            DisplayInformation.Add("Distance", true);
            DisplayInformation.Add("Calories", true);
            DisplayInformation.Add("Altitude", true);
            DisplayInformation.Add("AverageSpeed", false);
            DisplayInformation.Add("AveragePace", false);
            DisplayInformation.Add("MaxAltitude", false);
            DisplayInformation.Add("MaxSpeed", false);
            DisplayInformation.Add("MaxPace", false);
            DisplayInformation.Add("Longitude", false);
            DisplayInformation.Add("Latitude", false);
            LoadKVP(ref DisplayInformation, "Time");
            LoadKVP(ref DisplayInformation, "Speed");
            LoadKVP(ref DisplayInformation, "Pace");
            LoadKVP(ref DisplayInformation, "Distance");
            LoadKVP(ref DisplayInformation, "Calories");
            LoadKVP(ref DisplayInformation, "Altitude");
            LoadKVP(ref DisplayInformation, "AverageSpeed");
            LoadKVP(ref DisplayInformation, "AveragePace");
            LoadKVP(ref DisplayInformation, "MaxAltitude");
            LoadKVP(ref DisplayInformation, "MaxSpeed");
            LoadKVP(ref DisplayInformation, "MaxPace");
            LoadKVP(ref DisplayInformation, "Longitude");
            LoadKVP(ref DisplayInformation, "Latitude");

            // The same scheme applies to speech: only Time and Speed are on by default, and stored
            // "Speech" keys override them.
            SpeechInformation.Add("Time", true);
            SpeechInformation.Add("Speed", true);
            SpeechInformation.Add("Pace", false);
            SpeechInformation.Add("Distance", false);
            SpeechInformation.Add("Calories", false);
            SpeechInformation.Add("Altitude", false);
            SpeechInformation.Add("LapTime", false);
            SpeechInformation.Add("AverageSpeed", false);
            SpeechInformation.Add("AveragePace", false);
            LoadKVP(ref SpeechInformation, "Time");
            LoadKVP(ref SpeechInformation, "Speed");
            LoadKVP(ref SpeechInformation, "Pace");
            LoadKVP(ref SpeechInformation, "Distance");
            LoadKVP(ref SpeechInformation, "Calories");
            LoadKVP(ref SpeechInformation, "Altitude");
            LoadKVP(ref SpeechInformation, "LapTime");
            LoadKVP(ref SpeechInformation, "AverageSpeed");
            LoadKVP(ref SpeechInformation, "AveragePace");
            LoadValue("SpeechOutput", ref SpeechOutput);
            LoadValue("SpeechOutputInformed", ref SpeechOutputInformed);
            LoadValue("SpeechFrequency", ref SpeechFrequency);
            LoadValue("SpeechVolume", ref SpeechVolume);

            LoadValue("LiveTracking", ref LiveTracking);
            LoadValue("LiveFacebook", ref LiveFacebook);
            LoadValue("LiveTwitter", ref LiveTwitter);
            

            // The array order defines the activity indices used by the dialog and cast to
            // Session.Activities, so index 0 is running and index 8 is other. The array and the
            // enum must stay in the same order.
            Activities = new string[] { 
                        AppResources.running,
                        AppResources.bicycling,
                        AppResources.rollerblading,
                        AppResources.walking,
                        AppResources.skiing,
                        AppResources.snowshoeing,
                        AppResources.swimming,
                        AppResources.hiking,
                        AppResources.other};

            genderItems = new List<string>();
            genderItems.Add(AppResources.male);
            genderItems.Add(AppResources.female);

            // The order matches SpeechInterval: index 0 (min1) gives 60 s, and index 4 (min10)
            // gives 600 s.
            frequencyItems = new List<string>();
            frequencyItems.Add(AppResources.min1);
            frequencyItems.Add(AppResources.min2);
            frequencyItems.Add(AppResources.min3);
            frequencyItems.Add(AppResources.min5);
            frequencyItems.Add(AppResources.min10);
            frequencyItems.Add(AppResources.min20);
            frequencyItems.Add(AppResources.min30);
            frequencyItems.Add(AppResources.min60);

            // Index 0 is metric and index 1 is imperial, the same values that Units holds.
            unitsItems = new List<string>();
            unitsItems.Add(AppResources.metric);
            unitsItems.Add(AppResources.imperial);

            diagramUnitsItems = new List<string>();
            diagramUnitsItems.Add(AppResources.speed);
            diagramUnitsItems.Add(AppResources.pace);

            // This flag is set only after all values, dictionaries and lists are in place.
            IsLoaded = true;
        }
        /// <summary>
        /// Picks the key prefix by reference identity of dict; DisplayInformation with "Pace" reads
        /// "DisplayPace". For any other dictionary, nothing is read and the current value is
        /// written back unchanged. The entry for name must already exist, or the first lookup
        /// throws.
        /// </summary>
        private static void LoadKVP(ref IDictionary<string, bool> dict, string name)
        {
            bool value = dict[name];
            if (dict == DisplayInformation) LoadValue("Display" + name, ref value);
            else if (dict == SpeechInformation) LoadValue("Speech" + name, ref value);
            dict[name] = value;
        }
        public static void LoadValue(string name, ref bool value)
        {
            // The indexer throws KeyNotFoundException for a missing key, which is caught so the
            // value keeps its default; for example, SpeechVolume stays 0.6 when nothing is stored.
            try { value = (bool)userSettings[name]; }
            catch (KeyNotFoundException) { }
        }
        private static void LoadValue(string name, ref int value)
        {
            try { value = (int)userSettings[name]; }
            catch (KeyNotFoundException) { }
        }
        private static void LoadValue(string name, ref double value)
        {
            try { value = (double)userSettings[name]; }
            catch (KeyNotFoundException) { }
        }
        private static void LoadValue(string name, ref string value)
        {
            try { value = (string)userSettings[name]; }
            catch (KeyNotFoundException) { }
        }
        public static void SaveValue(string name, bool value)
        {
            // Adds or overwrites the entry. The boxed type stored here decides which LoadValue
            // overload can cast it back later.
            userSettings[name] = value;
        }
        public static void SaveValue(string name, int value)
        {
            userSettings[name] = value;
        }
        private static void SaveValue(string name, double value)
        {
            userSettings[name] = value;
        }
        public static void SaveValue(string name, string value)
        {
            userSettings[name] = value;
        }
        #endregion

        #region EventHandlers
        private void dialogActivities_Closed(object sender, EventArgs e)
        {
            // The chosen index is used three times, for the label, the enum and the stored
            // "Activity" int that Load reads back through its int local.
            selectedActivityIndex = dialogActivities.SelectedIndex;
            btnActivity.DataContext = Activities[selectedActivityIndex];
            User.Activity = (Session.Activities)selectedActivityIndex;
            SaveValue("Activity", selectedActivityIndex);
        }

        private void btnActivity_Click(object sender, RoutedEventArgs e)
        {
            // Preselects the current activity before the dialog opens.
            dialogActivities.SelectedIndex = selectedActivityIndex;
            dialogActivities.Show();
        }
        /// <summary>
        /// The current activity index, shared between the click handler and the dialog's Closed
        /// handler.
        /// </summary>
        private int selectedActivityIndex;

        #region General

        private void pickGender_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is saved as-is; Load restores it into User.Gender and the constructor
            // restores the picker from it.
            User.Gender = pickGender.SelectedIndex;
            SaveValue("Gender", User.Gender);
        }

        /// <summary>
        /// Parses txt with the current culture and then with the invariant culture, so both "72,5"
        /// and "72.5" are accepted. If the number typed is outside [min, max], a message is shown and
        /// value stays unchanged; otherwise value is that number scaled by unitConversion. Text that
        /// parses in neither culture gives res = 0, which is reported against min whenever min &gt; 0.
        /// </summary>
        private void UpdateTextFields(string txt, ref double value, double min, double max, double unitConversion = 1.0)
        {
            double res = 0;
            try
            {
                res = Convert.ToDouble(txt);
            }
            catch
            {
                try
                {
                    res =
                        Convert.ToDouble(txt, CultureInfo.InvariantCulture);
                }
                catch { }
            }
            // A value exactly at min or max passes; only values strictly outside the range are
            // rejected.
            if (res < min)
            {
                MessageBox.Show("Minimum value: " + min.ToString());
                return;
            }
            else if (res > max)
            {
                MessageBox.Show("Maximum value: " + max.ToString());
                return;
            }
            // Parsed a second time rather than reusing res; both parses take the same path, so
            // value ends up equal to res * unitConversion.
            try
            {
                value = Convert.ToDouble(txt) * unitConversion;
            }
            catch
            {
                try
                {
                    value = Convert.ToDouble(txt, CultureInfo.InvariantCulture) * unitConversion;
                }
                catch { }
            }
        }

        private void txtAge_LostFocus(object sender, RoutedEventArgs e)
        {
            // Valid ages are 1 to 120. The stored value keeps its fraction, but the box shows it
            // rounded, so typing 30.6 stores 30.6 and shows 31. An out-of-range entry puts the old
            // value back in the box and saves it again.
            UpdateTextFields(txtAge.Text, ref User.Age, 1, 120);
            txtAge.Text = User.Age.ToString("0");
            SaveValue("Age", User.Age);
        }

        private void txtWeight_LostFocus(object sender, RoutedEventArgs e)
        {
            // Metric weight is typed in kg (40 to 300) and stored as is. Imperial weight is typed
            // in lb (80 to 660) and multiplied by 0.45359237, so 150 lb is stored as about 68.04
            // kg. The range applies to the typed number, before conversion.
            if (Units == 0)
                UpdateTextFields(txtWeight.Text, ref User.Weight, 40, 300);
            else
                UpdateTextFields(txtWeight.Text, ref User.Weight, 80, 660, 0.45359237);
            txtWeight.Text = Calculations.KiloToUnit(User.Weight, false);
            SaveValue("Weight", User.Weight);
        }

        private void txtSize_LostFocus(object sender, RoutedEventArgs e)
        {
            // Metric size is typed in cm (100 to 250). Imperial size is typed in feet (3.3 to 8.2)
            // and multiplied by 30.48, so 6 ft is stored as 182.88 cm.
            if (Units == 0)
                UpdateTextFields(txtSize.Text, ref User.Size, 100, 250);
            else
                UpdateTextFields(txtSize.Text, ref User.Size, 3.3, 8.2, 0.3048 * 100);
            txtSize.Text = Calculations.CmToUnit(User.Size, false);
            SaveValue("Size", User.Size);
        }

        private bool IsValidEmailAddress(string sEmail)
        {
            if (sEmail == null) return false;
            return Regex.IsMatch(sEmail,
                  @"^[-_a-zA-Z0-9][-._a-zA-Z0-9]*@[-.a-zA-Z0-9]+(\.[-.a-zA-Z0-9]+)*\.(com|edu|info|gov|int|mil|net|org|biz|name|museum|coop|aero|pro|[a-zA-Z]{2}|[a-zA-Z]{3}|[a-zA-Z]{4})$",
                  RegexOptions.IgnorePatternWhitespace);
        }

        private void txtEMail_LostFocus(object sender, RoutedEventArgs e)
        {
            // Blank input is allowed and clears the stored address. Invalid non-blank input brings
            // back the last saved address and saves nothing.
            if (txtEMail.Text.Trim().Length > 0 && !IsValidEmailAddress(txtEMail.Text.Trim()))
            {
                MessageBox.Show(RennoTro.lang.AppResources.invalidemail);
                txtEMail.Text = User.EMail; return;
            }
            User.EMail = txtEMail.Text.Trim();
            SaveValue("EMail", User.EMail);
        }

        private void pickUnits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The weight and size labels and values are set only in the constructor, so they show
            // the new unit the next time the page is built.
            Units = pickUnits.SelectedIndex;
            SaveValue("Units", Units);
        }

        private void pickDiagramUnits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DiagramUnits = pickDiagramUnits.SelectedIndex;
            SaveValue("DiagramUnits", DiagramUnits);
        }

        #endregion

        #region Program

        private void chkAutoSplit_Checked(object sender, RoutedEventArgs e)
        {
            // Reads IsChecked rather than assuming the box is checked, so the stored value matches
            // the box's actual state.
            AutoSplit = (chkAutoSplit.IsChecked == true);
            SaveValue("AutoSplit", AutoSplit);
        }

        private void chkLocationService_Checked(object sender, RoutedEventArgs e)
        {
            // Only unchecking asks for confirmation. Cancel re-checks the box and returns before
            // anything is saved.
            if (chkLocationService.IsChecked == false)
                if (MessageBox.Show(RennoTro.lang.AppResources.disablelocationservice, "G-Sports", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    chkLocationService.IsChecked = true;
                    return;
                }

            LocationService = (chkLocationService.IsChecked == true);
            SaveValue("LocationService", LocationService);
            // Turning the service off also stops the main page's watcher, when both the page
            // reference and its watcher are set.
            if (!LocationService)
                if (mainPage.watcher != null) mainPage.watcher.Stop();
        }

        private void chkRunInBackground_Checked(object sender, RoutedEventArgs e)
        {
            if (chkRunInBackground.IsChecked == false)
                if (MessageBox.Show(RennoTro.lang.AppResources.disableactivelockscreen, "G-Sports", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    chkRunInBackground.IsChecked = true;
                    return;
                }

            // The old value is kept so the two transition directions can be told apart below;
            // saving the same value again leads to neither branch.
            bool oldLockscreenActive = LockscreenActive;
            LockscreenActive = (chkRunInBackground.IsChecked == true);
            SaveValue("LockscreenActive", LockscreenActive);

            // Turning the option off only saves the new value and shows a message, without
            // changing the idle detection mode. Turning it on disables idle detection right away,
            // and any exception from that is swallowed.
            if (oldLockscreenActive && !LockscreenActive)
            {
                MessageBox.Show(RennoTro.lang.AppResources.lockscreenrestart);
            }
            else if (!oldLockscreenActive && LockscreenActive)
            {
                try
                {
                    Microsoft.Phone.Shell.PhoneApplicationService.Current.ApplicationIdleDetectionMode = Microsoft.Phone.Shell.IdleDetectionMode.Disabled;
                }
                catch { }
            }
        }

        private void btnInformation_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/SettingsItems.xaml", UriKind.Relative));
        }

        #endregion

        #region Speech

        private void chkSpeechOutput_Checked(object sender, RoutedEventArgs e)
        {
            // Returns while the named control field is still unassigned.
            if (chkSpeechOutput == null) return;
            // The notice appears only when speech is being turned on and has not been accepted
            // before. Accepting it is persisted before the output flag itself.
            if (chkSpeechOutput.IsChecked == true && SpeechOutputInformed == false)
            {
                if (MessageBox.Show(RennoTro.lang.AppResources.infospeechoutput, "G-Sports", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    chkSpeechOutput.IsChecked = false; return;
                }
                else { SpeechOutputInformed = true; SaveValue("SpeechOutputInformed", SpeechOutputInformed); }
            }

            SpeechOutput = (chkSpeechOutput.IsChecked == true);
            SaveValue("SpeechOutput", SpeechOutput);

        }

        private void sldSpeechVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Returns while either named control is still unassigned. The label shows the 0 to 1
            // value as a percentage, so 0.6 reads "60 % ".
            if (sldSpeechVolume == null || txtSpeechVolume == null) return;
            txtSpeechVolume.Text = (sldSpeechVolume.Value * 100.0).ToString("0") + " % ";
            SpeechVolume = sldSpeechVolume.Value;
            SaveValue("SpeechVolume", SpeechVolume);
        }

        private void pickSpeechFrequency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the picker index, not seconds; SpeechInterval maps it to seconds when it is
            // read.
            SpeechFrequency = pickSpeechFrequency.SelectedIndex;
            SaveValue("SpeechFrequency", SpeechFrequency);
        }

        private void chkSpeechItems_Checked(object sender, RoutedEventArgs e)
        {
            // The checkbox Tag is the dictionary key, so a Tag of "Pace" saves under "SpeechPace",
            // the key LoadKVP reads. An untagged or empty Tag does nothing.
            string postFix = (sender as CheckBox).Tag as string;
            if (postFix == null || postFix.Length < 1) return;
            SpeechInformation[postFix] = ((sender as CheckBox).IsChecked == true);
            SaveValue("Speech" + postFix, SpeechInformation[postFix]);
        }

        #endregion

        #endregion


        #region Navigation
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);


            // Starts the page's entry storyboard on every navigation to this page.
            NavToSettingsSB.Begin();
        }

        #endregion

        private void hbWebsite_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            webBrowserTask.Uri = new Uri("http://www.syvarel.example/");
            webBrowserTask.Show();
        }

        private void btnSupport_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            // The support page query carries the UI language, the app name and Version.
            webBrowserTask.Uri = new Uri("http://www.syvarel.example/mobile_contact/?lang=" + AppResources.language + "&app=G-Sports&version=" + Version);
            webBrowserTask.Show();
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            // This handler runs from btnBuy, which the constructor makes visible only in trial
            // mode.
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
            marketplaceDetailTask.Show();
        }

        private void chkLiveFacebook_Checked(object sender, RoutedEventArgs e)
        {
            // Reads the checkbox state on each call and persists it immediately.
            LiveFacebook = (chkLiveFacebook.IsChecked == true);
            SaveValue("LiveFacebook", LiveFacebook);
        }

        private void chkLiveTwitter_Checked(object sender, RoutedEventArgs e)
        {
            LiveTwitter = (chkLiveTwitter.IsChecked == true);
            SaveValue("LiveTwitter", LiveTwitter);
        }

        /// <summary>
        /// Read by chkLocationService_Checked to stop the GPS watcher; while it is null, turning
        /// off location service skips that step.
        /// </summary>
        public static MainPage mainPage = null;
        /// <summary>
        /// The backing field for GPSOn, which Load reads from "GPSOn".
        /// </summary>
        private static bool gpsOn = false;


        public static bool GPSOn
        {
            get
            {
                return gpsOn;
            }
            set
            {
                // Saves only when the value actually changes, so repeated assignments of the same
                // state write nothing.
                if (gpsOn != value)
                {
                    gpsOn = value;
                    SaveValue("GPSOn", gpsOn);
                }
            }
        }
    }
}
