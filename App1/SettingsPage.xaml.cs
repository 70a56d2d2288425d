/*
 * Settings screen that stores the push-notification switch in Preferences and hands login and
 * logout to delegates the owning code assigns. A click first checks connectivity, then shows the
 * loader and invokes the delegate. The owner must then call LoginComplete or LogoutComplete to
 * hide the loader and swap the visible button. Users already flagged as admin start on the
 * logged-in layout.
 */
using System;
using System.Net.NetworkInformation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App1
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public delegate void LoginClickedHandler();
        /// <summary>
        /// After invoking this, the page keeps the loader visible until LoginComplete is called.
        /// </summary>
        public LoginClickedHandler LoginClicked;

        public delegate void LogoutClickedHandler();
        public LogoutClickedHandler LogoutClicked;

        public SettingsPage()
        {
            InitializeComponent();

            // For an existing admin, LoginComplete(true) shows only the logout button.
            if(AdminService.UserIsAdmin)
            {
                LoginComplete(true);
            }
        }

        private void CheckNotificationSwitch()
        {
            // Defaults to true when no value has been stored yet.
            var enabled = Preferences.Get(AppConfig.PREF_KEY_ENABLE_PUSH, true);
            SwitchNotifications.IsToggled = enabled;
        }

        public void OnNotificationToggled(object sender, ToggledEventArgs e)
        {
            Preferences.Set(AppConfig.PREF_KEY_ENABLE_PUSH, SwitchNotifications.IsToggled);
        }

        public void OnLoginClick(object sender, EventArgs e)
        {
            // When offline, an alert is shown and neither the loader nor the delegate runs.
            if(CheckInternetConnection())
            {
                EnableLoader(true);
                LoginClicked?.Invoke();
            }
        }

        public void OnLogoutClick(object sender, EventArgs e)
        {
            if(CheckInternetConnection())
            {
                EnableLoader(true);
                LogoutClicked?.Invoke();
            }
        }

        public void LoginComplete(bool success)
        {
            EnableLoader(false);
            // On failure, only the loader is hidden and the login button stays.
            if(success)
            {
                ButtonLogin.IsVisible = false;
                ButtonLogout.IsVisible = true;
            }
        }

        public void LogoutComplete()
        {
            EnableLoader(false);
            ButtonLogin.IsVisible = true;
            ButtonLogout.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Re-read on every appearance so the switch matches the stored value.
            CheckNotificationSwitch();
        }

        bool CheckInternetConnection()
        {
            if(!ConnectivityManager.IsConnected)
            {
                // The alert is not awaited, so false is returned at once.
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Verbindungsproblem", "Bitte prüfen Sie Ihre Internetverbindung.", "OK");
                return false;
            }
            return true;
        }

        void EnableLoader(bool enable)
        {
            LoaderBG.IsVisible = enable;
            Loader.IsVisible = enable;
            Loader.IsRunning = enable;
        }
    }
}
