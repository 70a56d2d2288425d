using FormsControls.Base;
using Renci.SshNet;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App1
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventDetailsPage : ContentPage, IAnimationPage
    {
        private const string EVENTS_WEB_LINK = "index.php/?option=com_dpcalendar&view=event&id=";

        public EventDetailsPage()
		{
            PageAnimation = new SlidePageAnimation()
            {
                Duration = AnimationDuration.Medium,
                Subtype = AnimationSubtype.FromBottom
            };

            InitializeComponent();
            InitWebview();

        }

        public EventDataItem CurrentItem { get; private set; }

        private void InitWebview()
        {
            this.WebView.Navigating += Webview_NavigatingHandler;
            this.WebView.Navigated += Webview_NavigatedHandler;
        }

        public void SetData(EventDataItem sourceItem)
		{
			EnableLoader(false);

			BindingContext = sourceItem;
            CurrentItem = sourceItem;
            WebView.Source = new HtmlWebViewSource { Html = sourceItem.description };

            EnableDeleteButton(UserListModel.UserCanDeleteEvent(AdminService.Username, sourceItem));
        }


        private void Webview_NavigatingHandler(object sender, WebNavigatingEventArgs args)
        {
            // On Android every navigation is cancelled so the WebView never leaves its content; on
            // other platforms the link loads and the Navigated handler steps back.
            if (Device.RuntimePlatform == "Android")
            {
                args.Cancel = true;
            }

            string url = args.Url;

            Console.WriteLine("Webview external url: " + url);

            // Only http and https links go to the system browser; other schemes are dropped
            // silently.
            if (url.StartsWith("http"))
            {
                try
                {
                    Device.OpenUri(new Uri(url));
                }
                catch (Exception exc)
                {
                    Console.WriteLine("Webview Exception: " + exc.Message);
                }

            }
        }

        /// <summary>
        /// Undoes any navigation that was not cancelled, keeping the event content on screen.
        /// </summary>
        private void Webview_NavigatedHandler(object sender, WebNavigatedEventArgs e)
        {
            WebView.GoBack();
        }

        /// <summary>
        /// With delete hidden, the go-to-event button spans both columns; with delete shown it
        /// holds column 1 and delete takes column 0.
        /// </summary>
        private void EnableDeleteButton(bool enable)
        {
            ButtonDelete.IsVisible = enable;

            if (enable)
            {
                Grid.SetColumn(ButtonGoToEvent, 1);
                Grid.SetColumnSpan(ButtonGoToEvent, 1);
            }
            else
            {
                Grid.SetColumn(ButtonGoToEvent, 0);
                Grid.SetColumnSpan(ButtonGoToEvent, 2);
            }
        }

        // Delete
        public delegate void DeleteEventHandler(string id);
        public DeleteEventHandler DeleteEvent;

        public void OnDeleteButtonClicked(object sender, EventArgs args)
        {
            // CurrentItem is set only by SetData, so this assumes SetData ran before the button
            // could be pressed.
            DeleteEvent?.Invoke(CurrentItem.id);
        }

 

        // Animation
        public IPageAnimation PageAnimation { get; }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        // Buttons
        private string EventLink
        {
            get
            {
				return AppConfig.BASE_URL + EVENTS_WEB_LINK + CurrentItem.id;
			}
        }

		public void OnContentButtonClicked(object sender, EventArgs args)
		{
            Console.WriteLine("Open Event: " + EventLink);
            Device.OpenUri(new Uri(EventLink));
        }

		public void OnShareButtonClicked(object sender, EventArgs args)
		{
			// The returned task is not awaited, so share errors are not seen here.
			ShareUri(CurrentItem.title, EventLink);
		}

		private async Task ShareUri(string title, string uri)
		{
			await Xamarin.Essentials.Share.RequestAsync(new ShareTextRequest
			{
				Title = "Neuer Termin",
				Text = title + ": " + uri
			});
		}

		// Loader

		public void LoginComplete()
        {
			EnableLoader(false);
		}

		/// <summary>
		/// The overlay and spinner share visibility, and the inner grid ignores touches while
		/// loading so no second action starts during a delete.
		/// </summary>
		public void EnableLoader(bool enable)
		{
			LoaderBG.IsVisible = enable;
			Loader.IsVisible = enable;

			Loader.IsRunning = enable;

			Grid.InputTransparent = enable;
		}
	}
}
