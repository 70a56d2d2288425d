using System;
using FormsControls.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace App1
{
    public partial class App : Application
    {
        private static DateTime StartTime;

        public static int ScreenHeight { get; private set; }

        public static double SecondsSinceAppStart
        {
            get { return (DateTime.Now - StartTime).TotalSeconds; }
        }

        public App()
        {
            StartTime = DateTime.Now;
            ScreenHeight = (int)Device.Info.ScaledScreenSize.Height;

            InitializeComponent();

            MainPage = new AnimationNavigationPage(new MainPage());
        }

        protected override void OnResume()
        {
            ((MainPage as NavigationPage).RootPage as MainPage).OnResume();
        }
    }
}
