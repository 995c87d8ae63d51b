/*
 * Page for editing the shared current session's name and choosing its activity. The name box
 * writes back to MainPage.CurrentSession on every nonblank change and swaps a localized
 * placeholder in and out on focus. The activity button opens a PickerBoxDialog over
 * Settings.Activities. Its selection is applied on close, after a confirmation prompt if a
 * training is running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Phone.Controls;
using RennoTro.lang;

namespace RennoTro
{
    public partial class SessionNamePage : PhoneApplicationPage
    {
        public SessionNamePage()
        {
            InitializeComponent();
            SupportedOrientations = SupportedPageOrientation.PortraitOrLandscape;
            this.txtSessionName.Text = MainPage.CurrentSession.SessionName;
            InitPickerBoxDialog();
        }

        private void txtSessionName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.txtSessionName.Text.Trim().Length > 0)
                MainPage.CurrentSession.SessionName = this.txtSessionName.Text;
        }

        Phone.Controls.PickerBoxDialog dialogActivities;
        private int selectedActivityIndex;
        private void InitPickerBoxDialog()
        {
            dialogActivities = new Phone.Controls.PickerBoxDialog();
            dialogActivities.ItemSource = Settings.Activities;
            dialogActivities.Title = AppResources.activity;
            dialogActivities.Closed += new EventHandler(dialogActivities_Closed);

            // The Activities enum value doubles as an index into Settings.Activities, so both must
            // keep the same order.
            selectedActivityIndex = (int)MainPage.CurrentSession.Activity;
            this.btnActivity.DataContext = Settings.Activities[selectedActivityIndex];
        }

        private void dialogActivities_Closed(object sender, EventArgs e)
        {
            // Short-circuits: there is no prompt when not training; when training, Cancel leaves
            // the index, session and button unchanged.
            if (!MainPage.IsTraining || (MessageBox.Show(AppResources.newactivitywarning, "G-Sports", MessageBoxButton.OKCancel) == MessageBoxResult.OK))
            {
                selectedActivityIndex = dialogActivities.SelectedIndex;
                MainPage.CurrentSession.Activity = (Session.Activities)selectedActivityIndex;
                this.btnActivity.DataContext = Settings.Activities[selectedActivityIndex];
            }
        }

        private void btnActivity_Click(object sender, RoutedEventArgs e)
        {
            this.dialogActivities.SelectedIndex = selectedActivityIndex;
            this.dialogActivities.Show();
        }

        private void txtSessionName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears the placeholder, compared case-insensitively; TextChanged ignores the
            // resulting empty text, so the session name is not blanked.
            if(this.txtSessionName.Text.ToLower()==AppResources.newsession.ToLower())
                this.txtSessionName.Text = "";
        }

        private void txtSessionName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Putting the placeholder back raises TextChanged, which stores that placeholder as
            // the session name.
            if (this.txtSessionName.Text.Trim().Length < 1)
                this.txtSessionName.Text = AppResources.newsession;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            NavToSessionNameSB.Begin();
        }
    }
}
