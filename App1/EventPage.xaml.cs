using FormsControls.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App1
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventPage : ContentPage
    {
        /// <summary>
        /// Throws if read before any details page has been shown, since CurrentDetailsPage starts
        /// null.
        /// </summary>
        public EventDataItem CurrentItem
        {
            get
            {
                return CurrentDetailsPage.CurrentItem;
            }
        }

        public EventPage()
        {
            BindingContext = new EventItemModel();

            InitializeComponent();

            this.List.ItemsSource = (this.BindingContext as EventItemModel).EventCollection;
            // Fixed rows, one fifth of screen height, so about five events fill the list.
            this.List.RowHeight = App.ScreenHeight / 5;

            EventService.EventsUpdateError += EventService_UpdateErrorHandler;
        }

        public async Task LoadItemsManually()
        {
            await (this.BindingContext as EventItemModel).LoadItems();
        }

        private void EventService_UpdateErrorHandler(string msg)
        {
            this.DisplayAlert("Fehler", msg, "OK");
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
			if (e.SelectedItem == null)
			{
				return;
			}

			((ListView)sender).SelectedItem = null; // de-select the row

            ShowDetailsPage(e.SelectedItem as EventDataItem);
		}

        public void ShowEventById(int id)
        {
            Console.WriteLine("ShowEventById: " + id);

            for (int i = 0; i < (this.BindingContext as EventItemModel).EventCollection.Count; i++)
            {
                var item = (this.BindingContext as EventItemModel).EventCollection[i];

                // Parse throws on a non-numeric id; every match opens a page, so duplicate ids
                // push several pages.
                if (Int32.Parse(item.id) == id)
                {
                    Console.WriteLine("Found Event Id");

                    ShowDetailsPage(item);
                }
            }
        }

        private EventDetailsPage CurrentDetailsPage;
        private async void ShowDetailsPage(EventDataItem item)
        {
            // A new page per selection; the old page's DeleteEvent subscription stays with it, and
            // loader calls reach only the newest.
            CurrentDetailsPage = new EventDetailsPage();

			CurrentDetailsPage.DeleteEvent += DetailsPage_DeleteEventHandler;
			CurrentDetailsPage.SetData(item);

            await Navigation.PushAsync(CurrentDetailsPage, true);
        }

		// Delete
		public delegate void DeleteEventHandler(string id);
		public DeleteEventHandler DeleteEvent;

        private void DetailsPage_DeleteEventHandler(string id)
		{
            DeleteEvent?.Invoke(id);
		}

		public void LoginComplete()
		{
			CurrentDetailsPage?.EnableLoader(false);
		}

		public void DeleteEventStarted()
		{
			CurrentDetailsPage?.EnableLoader(true);
		}

		public async void DeleteEventComplete()
		{
			// Pops the details page first, then reloads the list without awaiting it, so load
			// errors surface only through EventsUpdateError.
			await Navigation.PopAsync();

			LoadItemsManually();
		}
	}
}
