using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

namespace App1
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddEventPage : ContentPage
	{
        private const int MAX_PHOTO_SIZE = 1280;
        private const int PHOTO_COMPRESSION = 85;

        public delegate void SubmittedHandler(AddEventPage page);
		public SubmittedHandler Submitted;

        public EventDataItem CurrentEventDataItem { get; private set; }
        public ObservableCollection<LocationsDataItem> LocationList { get; set; }

		MediaFile File;
		bool FilenameHasTimestamp;

		public AddEventPage ()
		{
            LocationList = new ObservableCollection<LocationsDataItem>();
            InitializeComponent ();

            // The XAML shows the loader at start; it stays hidden until Show, which keeps it up
            // until LocationsLoaded.
            this.EnableLoader(false);

            // update time and date pickers
            DatePickerEventStart.DateSelected += this.DateStart_SelectedHandler;
            // TimePicker has no time-selected event, so this handler runs on every property change
            // and re-checks the times each time.
            TimePickerEventStart.PropertyChanged += this.TimeStart_SelectedHandler;

            // Runs the setter once so the time pickers and the button colour match the initial
            // false value.
            IsAllDay = _IsAllDay;
		}

        public void Show()
        {
            File = null;

            ChosenImage.Source = AppConfig.BASE_URL + AppConfig.IMAGE_RESOURCES_URL + UserListModel.GetPhotoTemplateNameByUsername(AdminService.Username);

            InputTitle.Text = "";
            InputText.Text = "";

            ResetDatePickers();

            EnableLoader(true);
        }

        public void LocationsLoaded(List<LocationsDataItem> locations)
        {
            EnableLoader(false);
            Console.WriteLine("Locations loaded: " + locations.Count);

            // The same collection instance is emptied and refilled in place, so anything bound to
            // LocationList stays attached.
            for (int i = LocationList.Count - 1; i >= 0; i--)
            {
                LocationList.RemoveAt(i);
            }

            foreach (LocationsDataItem item in locations)
            {
                LocationList.Add(item);
            }

            // Setting ItemsSource to null first makes the picker rebuild its items even though the
            // instance is unchanged.
            this.PickerLocation.ItemsSource = null;
            this.PickerLocation.ItemsSource = LocationList;
            // Preselects the first location so SelectedItem is set when the event is submitted.
            this.PickerLocation.SelectedIndex = 0;
        }

		//method for taking a photo
		public void OnTakePhotoClicked(object sender, EventArgs e)
		{
			TakePhoto();
		}

		async void TakePhoto()
		{
			// Taking a photo needs both camera and storage access. Picking from the gallery needs
			// storage only.
			if(!await CheckPermissions(true, true)) return;

				await CrossMedia.Current.Initialize();
				if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
				{
					MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
					{
						Directory = "SVP",
						Name = TimeStamp + ".jpg",
						PhotoSize = PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = MAX_PHOTO_SIZE,
                        CompressionQuality = PHOTO_COMPRESSION,
                        SaveToAlbum = true,
						AllowCropping = true,
						SaveMetaData = false
					});
					
					if (file == null)
						return;

					File = file;
					FilenameHasTimestamp = true;

				    // The lambda reads the File field each time the image asks for a stream, so it
				    // follows the current file.
				    ChosenImage.Source = ImageSource.FromStream(() =>
				    {
				        return File.GetStream();
				    });
				}
		}

		//Method for Picking an image
		public void OnGalleryClicked(object sender, EventArgs e)
		{
			PickPhoto();
		}

		async void PickPhoto()
		{
			if(!await CheckPermissions(false, true)) return;

				var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
				{
					PhotoSize = PhotoSize.MaxWidthHeight,
					MaxWidthHeight = MAX_PHOTO_SIZE,
					CompressionQuality = PHOTO_COMPRESSION,
					SaveMetaData = false
				});

				if (file == null)
					return;

				File = file;
				FilenameHasTimestamp = false;

			    ChosenImage.Source = ImageSource.FromStream(() =>
			    {
			        return File.GetStream();
			    });
		}

		async Task<bool> CheckPermissions(bool checkCamera, bool checkStorage)
	    {
	        if (checkCamera)
	        {
				var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
				if (status != PermissionStatus.Granted)
				{
	                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });
	                if (results[Permission.Camera] != PermissionStatus.Granted)
	                {
						// Only iOS shows an explanation. On other platforms the denial simply ends
						// the action.
						if (Device.RuntimePlatform == Device.iOS)
						    await DisplayAlert("Zugriff verweigert", "Bitte installieren Sie die App erneut und erlauben Sie den Zugriff auf die Kamera.", "OK");

					    return false;
					}
	            }
			}

	        if (checkStorage)
	        {
				var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
				if (status != PermissionStatus.Granted)
				{
					Console.WriteLine("Check 1 " + status);

	                // The request result replaces the checked status, and only that result decides
	                // whether to continue.
	                status = (await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage }))[Permission.Storage];

				    if (status != PermissionStatus.Granted)
				    {
						Console.WriteLine("Check 2 " + status);
				        if (Device.RuntimePlatform == Device.iOS)
                            await DisplayAlert("Zugriff verweigert", "Bitte installieren Sie die App erneut und erlauben Sie den Zugriff auf die Foto-Bibliothek.", "OK");

                        return false;
					}
				}

	        }

	        return true;
	    }

		void ResetDatePickers()
		{
			// Start may be no earlier than tomorrow. The chained assignment sets MinimumDate first
			// and then Date, so the date always lies within its own limit.
			DatePickerEventStart.Date = DatePickerEventStart.MinimumDate = DateTime.Today + TimeSpan.FromDays(1);
			DatePickerEventEnd.Date = DatePickerEventStart.Date;
			DatePickerEventEnd.MinimumDate = DatePickerEventEnd.Date;

			// Half a day is 12:00, so the defaults are 12:00 to 13:00 on the same day.
			TimePickerEventStart.Time = TimeSpan.FromDays(0.5);
			TimePickerEventEnd.Time = TimePickerEventStart.Time + TimeSpan.FromHours(1);

			// End MinimumDate already equals the start date here; this call keeps it tied to the
			// same rule the start-date handler uses.
			UpdateDateEnd();
		}

		void DateStart_SelectedHandler(object sender, DateChangedEventArgs e)
		{
			UpdateDateEnd();
		}

		void UpdateDateEnd() {
			DatePickerEventEnd.MinimumDate = DatePickerEventStart.Date;
		}

        void OnWholeDayClick(object sender, EventArgs e)
        {
            IsAllDay = !IsAllDay;
        }

        bool _IsAllDay = false;
        bool IsAllDay {
            get
            {
                return _IsAllDay;
            }
            set
            {
                _IsAllDay = value;
                Console.WriteLine("Set AllDay: " + value);

                TimePickerEventStart.IsVisible = !value;
                TimePickerEventEnd.IsVisible = !value;

                // The text is fully black when all-day is on and 30% opaque when it is off.
                ButtonWholeDay.TextColor = new Color(0, 0, 0, value ? 1f : 0.3f);                
            }
        }

		void TimeStart_SelectedHandler(object sender, PropertyChangedEventArgs e)
		{
			// An end on the same day or earlier, at or before the start time, is moved to one hour
			// after the start. For example, start 14:00 and end 13:30 become 14:00 to 15:00.
			if (DatePickerEventEnd.Date <= DatePickerEventStart.Date && TimePickerEventEnd.Time <= TimePickerEventStart.Time)
			{
				TimePickerEventEnd.Time = TimePickerEventStart.Time.Add(new TimeSpan(1, 0, 0));
			}
		}

        public void OnSendClicked(object sender, EventArgs e)
        {
            this.SubmitEvent();
		}

		async void SubmitEvent()
        {
			if (string.IsNullOrEmpty(InputTitle.Text) || string.IsNullOrEmpty(InputText.Text))
            {               
				await DisplayAlert("Hinweis", "Bitte füllen Sie alle Textfelder aus.", "OK");
				return;
			}

			if (!ConnectivityManager.IsConnected)
			{
				await DisplayAlert("Verbindungsproblem", "Der Beitrag kann nicht hochgeladen werden. Bitte prüfen Sie Ihre Internetverbindung.", "OK");
				return;
			}             

			// The loader stays on until the caller reports back through UploadComplete or
			// UploadError.
			EnableLoader(true);

            this.CurrentEventDataItem = new EventDataItem();
            this.CurrentEventDataItem.catid = UserListModel.GetCalendarIdFromUsername(AdminService.Username);
            this.CurrentEventDataItem.title = InputTitle.Text;
            this.CurrentEventDataItem.description = InputText.Text;

            //upload_image =  file chosen by user, resources_image = file selected in user list
            if (File == null)
            {
                this.CurrentEventDataItem.resources_image_name = UserListModel.GetPhotoTemplateNameByUsername(AdminService.Username);
            }
            else
            {
                this.CurrentEventDataItem.local_image_path = File.Path;
                this.CurrentEventDataItem.upload_image_name = Path.GetFileName(File.Path);
                // Camera files are already named with TimeStamp. Gallery files get a fresh
                // timestamp name here so uploads are named the same way.
                if (!FilenameHasTimestamp)
                {
                    this.CurrentEventDataItem.upload_image_name = TimeStamp + ".jpg";
                }
            } 

            this.CurrentEventDataItem.color = Util.ColorToHex(UserListModel.GetGroupColorFromUsername(AdminService.Username));
            this.CurrentEventDataItem.all_day = IsAllDay ? "1" : "0";
            // H gives the hour without padding, so nine o'clock five is written as 9:05:00.
            string dateFormat = "yyyy-MM-dd H:mm:ss";

            DateTime startDate = DatePickerEventStart.Date;
            // An all-day event keeps midnight, and the time pickers are ignored.
            if (!IsAllDay) {
                startDate += TimePickerEventStart.Time;
            }
            this.CurrentEventDataItem.start_date = startDate.ToString (dateFormat);

            DateTime endDate = DatePickerEventEnd.Date;
            if (!IsAllDay) {
                endDate += TimePickerEventEnd.Time;
            }
            this.CurrentEventDataItem.end_date = endDate.ToString (dateFormat);

            // Reads the item the picker preselected when locations were loaded.
            this.CurrentEventDataItem.location = ((LocationsDataItem)PickerLocation.SelectedItem).id;

            // Only the filled CurrentEventDataItem is handed over; the upload itself is left to
            // the subscriber.
            if (Submitted != null)
            {
				Submitted(this);
			}
        }

		/// <summary>
		/// Milliseconds are included so two names made within the same second still differ.
		/// </summary>
		string TimeStamp { get { return DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss.fff"); } }

		void EnableLoader(bool enable)
		{
			this.LoaderBG.IsVisible = enable;
			this.Loader.IsVisible = enable;
			this.Loader.IsRunning = enable;
		    // The grid's input flag follows the loader state on every show and hide.
		    this.Grid.InputTransparent = enable;
		}

        public void UploadComplete()
        {
            EnableLoader(false);
        }

		public void UploadError(string message)
		{
			EnableLoader(false);
			this.DisplayAlert("Fehler", message, "OK");
		}

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
	}
}
