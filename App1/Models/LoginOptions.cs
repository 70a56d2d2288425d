namespace App1.Models
{
    /// <summary>
    /// Wie eine Anmeldung ablaufen soll.
    /// </summary>
    public class LoginOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public MainPage.DelegateAfterLoginSuccess DelegateOnSuccess { get; set; }
        public bool ShowLoginPage { get; set; }
        public string LoginPageTitle { get; set; }
        public bool ShowPopupOnFail { get; set; }
    }
}
