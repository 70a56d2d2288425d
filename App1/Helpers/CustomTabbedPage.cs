using Xamarin.Forms;

namespace App1.Helpers
{
    /// <summary>
    /// TabbedPage, deren Tab-Leiste ausgeblendet werden kann (der Renderer liest IsHidden).
    /// </summary>
    public class CustomTabbedPage : TabbedPage
    {
        public static readonly BindableProperty IsHiddenProperty = BindableProperty.Create(nameof(IsHidden), typeof(bool), typeof(CustomTabbedPage), false);

        public bool IsHidden
        {
            get { return (bool)GetValue(IsHiddenProperty); }
            set { SetValue(IsHiddenProperty, value); }
        }
    }
}
