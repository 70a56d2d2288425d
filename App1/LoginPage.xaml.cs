/*
 * A login page that shows a credentials form, a loading indicator or a choice of admin actions,
 * switched by SetState. It never checks credentials itself: OnLoginClicked moves to LoggingIn and
 * passes the username and password to LoginClicked, and the owner must call SetState again to
 * leave the loader. The admin choice is reported through ActionChosen.
 */
using System;
using System.Reflection.Emit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App1
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public enum AdminActions { AddArticle, AddEvent };
        public enum States { LoggedOut, LoggingIn, ChooseAdminAction }
        public delegate void LoginClickedHandler(string username, string password);
        public delegate void ActionChosenHandler(AdminActions action);
        /// <summary>
        /// These are public delegate fields rather than events, and null means no listener, so each
        /// call uses ?.Invoke.
        /// </summary>
        public LoginClickedHandler LoginClicked;
        public ActionChosenHandler ActionChosen;

        private UserInfoResult UserInfo;

        public LoginPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each state shows at most one of the two grids. The title always replaces Title, so pass
        /// Title to keep it.
        /// </summary>
        public void SetState(States state, string title)
        {
            Console.WriteLine("SetState to " + state.ToString());
            Title = title;
            switch(state)
            {
                case States.LoggedOut:
                    GridLogin.IsVisible = true;
                    GridChooseAction.IsVisible = false;
                    EnableLoader(false);
                    break;
                case States.LoggingIn:
                    GridLogin.IsVisible = false;
                    GridChooseAction.IsVisible = false;
                    EnableLoader(true);
                    break;
                case States.ChooseAdminAction:
                    GridLogin.IsVisible = false;
                    GridChooseAction.IsVisible = true;
                    EnableLoader(false);
                    break;
            }
        }

        public void ResetInputText()
        {
            InputUsername.Text = "";
            InputPassword.Text = "";
        }

        public void OnLoginClicked(object sender, EventArgs e)
        {
            // If either field is empty, nothing happens and the form stays shown.
            if (!string.IsNullOrEmpty(InputUsername.Text) && !string.IsNullOrEmpty(InputPassword.Text))
            {
                // The state is set before the handler runs, so a handler that calls SetState
                // synchronously has the final say.
                SetState(States.LoggingIn, Title);
                LoginClicked?.Invoke(InputUsername.Text, InputPassword.Text);
            }
        }

        private void OnActionClicked(object sender, EventArgs e)
        {
            // Buttons are matched by reference, and any other sender is ignored.
            if (sender == ButtonAddArticle)
                ActionChosen?.Invoke(AdminActions.AddArticle);
            else if (sender == ButtonAddEvent)
                ActionChosen?.Invoke(AdminActions.AddEvent);
        }

        /// <summary>
        /// The backdrop and the spinner are toggled together.
        /// </summary>
        private void EnableLoader(bool enable)
        {
            LoaderBG.IsVisible = enable;
            Loader.IsVisible = enable;
            Loader.IsRunning = enable;
        }
    }
}
