/*
 * Settings page with one checkbox per display item, each tied to a flag in
 * Settings.DisplayInformation. The constructor loads the flags into the boxes. The shared handler
 * writes a box's state back, sets MainPage.ElementsChanged on a real change and persists the flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace RennoTro
{
    public partial class SettingsItems : PhoneApplicationPage
    {
        public SettingsItems()
        {
            InitializeComponent();
            this.chkDisplayTime.IsChecked = Settings.DisplayInformation["Time"];
            this.chkDisplaySpeed.IsChecked = Settings.DisplayInformation["Speed"];
            this.chkDisplayPace.IsChecked = Settings.DisplayInformation["Pace"];
            this.chkDisplayDistance.IsChecked = Settings.DisplayInformation["Distance"];
            this.chkDisplayCalories.IsChecked = Settings.DisplayInformation["Calories"];
            this.chkDisplayAltitude.IsChecked = Settings.DisplayInformation["Altitude"];
            this.chkDisplayAverageSpeed.IsChecked = Settings.DisplayInformation["AverageSpeed"];
            this.chkDisplayAveragePace.IsChecked = Settings.DisplayInformation["AveragePace"];
            this.chkDisplayMaxAltitude.IsChecked = Settings.DisplayInformation["MaxAltitude"];
            this.chkDisplayMaxSpeed.IsChecked = Settings.DisplayInformation["MaxSpeed"];
            this.chkDisplayMaxPace.IsChecked = Settings.DisplayInformation["MaxPace"];
            this.chkDisplayLongitude.IsChecked = Settings.DisplayInformation["Longitude"];
            this.chkDisplayLatitude.IsChecked = Settings.DisplayInformation["Latitude"];
        }

        private void chkDisplayItems_Checked(object sender, RoutedEventArgs e)
        {
            // Checkboxes without a nonempty string Tag are ignored; the Tag is the dictionary key,
            // so it must match the keys read in the constructor.
            if (((CheckBox)sender).Tag as string == null || ((CheckBox)sender).Tag.ToString().Length < 1)
                return;

            bool Aenderung = Settings.DisplayInformation[((CheckBox)sender).Tag.ToString()];
            // An indeterminate (null) IsChecked is stored as false.
            Settings.DisplayInformation[((CheckBox)sender).Tag.ToString()] = ((CheckBox)sender).IsChecked??false;
            // Comparing with the old value means a call that leaves the flag as it was does not
            // set ElementsChanged.
            if (Aenderung != Settings.DisplayInformation[((CheckBox)sender).Tag.ToString()])
                MainPage.ElementsChanged = true;

            // Persisted under "Display" plus the Tag, e.g. Tag "Speed" gives key "DisplaySpeed".
            Settings.SaveValue("Display" + ((CheckBox)sender).Tag.ToString(), Settings.DisplayInformation[((CheckBox)sender).Tag.ToString()]);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            NavToSettingsItemsSB.Begin();
        }
    }
}
