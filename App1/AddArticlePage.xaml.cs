using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App1
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddArticlePage : ContentPage
    {
        /// <summary>
        /// The subscriber reads CurrentArticleDataItem when this fires, because the delegate itself
        /// carries no arguments.
        /// </summary>
        public delegate void ArticleSubmittedHandler();
        public ArticleSubmittedHandler ArticleSubmitted;

        // Current article data item
        public ArticleDataItem CurrentArticleDataItem { get; private set; }

        // Chosen image
        private MediaFile File;

        // Determines whether the selected file already contains
        // a timestamp because it was taken by the user using the app
        private bool FilenameHasTimestamp;

        // Constant values for image processing
        private const int MAX_PHOTO_SIZE = 1280;
        /// <summary>
        /// This is the JPEG quality as a percentage from 0 to 100. It is passed to both the camera
        /// and the gallery options, so photos from either source are compressed the same way.
        /// </summary>
        private const int PHOTO_COMPRESSION = 85;

        // Constructor
        public AddArticlePage()
        {
            // Initialize the user interface
            InitializeComponent();

            // Disable the loader
            EnableLoader(false);

            // Listen to publish up date changes
            DatePickerPublishUp.DateSelected += DatePublishUp_SelectedHandler;
        }

        // Resets this page
        public void Reset()
        {
            File = null;
            // The default image is the same per-user template that SubmitArticle falls back to
            // when File is null. What the preview shows therefore matches what gets uploaded.
            ChosenImage.Source = AppConfig.BASE_URL + AppConfig.IMAGE_RESOURCES_URL + UserListModel.GetPhotoTemplateNameByUsername(AdminService.Username);
            InputTitle.Text = string.Empty;
            InputText.Text = string.Empty;
            ResetDatePickers();
        }

        // Event handler for click on take photo button
        public void OnTakePhotoClicked(object sender, EventArgs e)
        {
           // The call is not awaited, so this handler returns before the permission prompt or the
           // camera has finished.
           TakePhoto();
        }

        // Takes a new photo using the phone's camera
        private async void TakePhoto()
        {
            // Check the required permissions
            if (!await CheckPermissions(true, true)) {
                return;
            }

            // Check if the camera is available
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported) {
                return;
            }

            // Set options for the taken photo
            var options = new StoreCameraMediaOptions 
            {
                Directory = "SVP",
                Name = TimeStamp + ".jpg",
                PhotoSize = PhotoSize.MaxWidthHeight,
                MaxWidthHeight = MAX_PHOTO_SIZE,
                CompressionQuality = PHOTO_COMPRESSION,
                SaveToAlbum = true,
                AllowCropping = true,
                SaveMetaData = false
            };

            // Take a photo
            var file = await CrossMedia.Current.TakePhotoAsync(options);
            if (file == null) {
                return;
            }
            // File is only replaced once the result is non-null. Cancelling the camera keeps the
            // earlier photo and its timestamp flag.
            File = file;

            // Remember that the file name already contains a timestamp
            FilenameHasTimestamp = true;

            // Display the image source
            ChosenImage.Source = ImageSource.FromStream(() => File.GetStream());
        }

        // Event handler for click on pick photo button
        public void OnGalleryClicked(object sender, EventArgs e)
        {
            PickPhoto();
        }

        // Picks a photo from the phone's photo library
        private async Task PickPhoto()
        {
            // Check the required permissions
            if (!await CheckPermissions(false, true))
            {
                return;
            }

            // Pick a photo
            var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
            {
                PhotoSize = PhotoSize.MaxWidthHeight,
                MaxWidthHeight = MAX_PHOTO_SIZE,
                CompressionQuality = PHOTO_COMPRESSION,
                SaveMetaData = false,
                RotateImage = true
            });

            // Check the return value
            if (file == null)
                return;

            // Set the result
            File = file;
            // Gallery files keep their library name, so SubmitArticle generates a timestamp name
            // for them at submit time.
            FilenameHasTimestamp = false;

            // Display the image source
            ChosenImage.Source = ImageSource.FromStream(() => File.GetStream());
        }

        // Checks the required permissions
        private async Task<bool> CheckPermissions(bool checkCamera, bool checkStorage)
        {
            // Check if the camera feature is required
            if (checkCamera) {
                // Check if the app needs to request the required permission
                if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera) != PermissionStatus.Granted) {
                    // The required permission is missing, request it
                    var cameraPermissionResult = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                    // The result dictionary is keyed by the permission that was requested, so only
                    // the Camera entry is read here.
                    if (cameraPermissionResult[Permission.Camera] != PermissionStatus.Granted) {
                        // The explanatory alert appears only on iOS. On other platforms the method
                        // just returns false with no message.
                        if(Device.RuntimePlatform == Device.iOS) {
                            await DisplayAlert("Zugriff verweigert", "Bitte installieren Sie die App erneut und erlauben Sie den Zugriff auf die Kamera.", "OK");
                        }
                        return false;
                    }
                }
            }

            // Check if the storage feature is required
            if (checkStorage) {
                // Check if the app needs to request the required permission
                var permissionResult = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (permissionResult != PermissionStatus.Granted) {
                    Console.WriteLine("Check 1 " + permissionResult);
                    // The required permission is missing, request it
                    permissionResult = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage))[Permission.Storage];
                    if (permissionResult != PermissionStatus.Granted) {
                        Console.WriteLine("Check 2 " + permissionResult);
                        if(Device.RuntimePlatform == Device.iOS) {
                            await DisplayAlert("Zugriff verweigert", "Bitte installieren Sie die App erneut und erlauben Sie den Zugriff auf die Foto-Bibliothek.", "OK");
                        }
                        return false;
                    }
                }
            }

            // All required permissions granted
            return true;
        }

        // Resets the date pickers by setting the current date and time and updating the date and time
        private void ResetDatePickers()
        {
            // Reset the publish up date picker
            DatePickerPublishUp.Date = DateTime.Now;
            // Setting the minimum to now stops a publish date in the past from being picked. The
            // maximum comes from a remote setting given in days.
            DatePickerPublishUp.MinimumDate = DateTime.Now;
            DatePickerPublishUp.MaximumDate = DateTime.Now.AddDays(RemoteSettingsService.Settings[RemoteSettingsService.SettingTypes.ArticleMaxPublishDelay]);

            // Reset the publish down date picker
            DatePickerPublishDown.Date = DatePickerPublishUp.Date.AddDays(7);
            // This must run after the publish up date is set, because the down bounds are derived
            // from it. For example, with publish up on the 10th, the default down date is the 17th
            // and the allowed range starts on the 11th.
            UpdateDatePublishDown();
        }

        // Listen to publish up date changes
        private void DatePublishUp_SelectedHandler(object sender, DateChangedEventArgs e)
        {
            // This keeps the publish down range tied to the newly chosen publish up date, so
            // publish down always stays at least one day later.
            UpdateDatePublishDown();
        }

        // Updates the date for publish down depending on the date picked with publish up
        private void UpdateDatePublishDown()
        {
            // Update the publish down date picker
            DatePickerPublishDown.MinimumDate = DatePickerPublishUp.Date.AddDays(1);
            DatePickerPublishDown.MaximumDate = DatePickerPublishUp.Date.AddDays(RemoteSettingsService.Settings[RemoteSettingsService.SettingTypes.ArticleMaxPublishDays]);
        }

        // Event handler for click on send button
        public void OnSendClicked(object sender, EventArgs e)
        {
            SubmitArticle();
        }

        // Submits the article
        private async void SubmitArticle()
        {
            // Check if both title and text are not empty
            if(string.IsNullOrEmpty(InputTitle.Text) || string.IsNullOrEmpty(InputText.Text)) {
                await DisplayAlert("Hinweis", "Bitte füllen Sie alle Textfelder aus.", "OK");
                return;
            }

            // Check internet connection
            if (!ConnectivityManager.IsConnected) {
                await DisplayAlert("Verbindungsproblem", "Der Beitrag kann nicht hochgeladen werden. Bitte prüfen Sie Ihre Internetverbindung.", "OK");
                return;
            }

            // A fresh item is built on every submit, so nothing from an earlier article carries
            // over to the subscriber.
            CurrentArticleDataItem = new ArticleDataItem();

            // Fallback: use watermark image when no image was taken / selected
            if (File == null) {
                // Exactly one image source is set: either resources_image_name for the template,
                // or the local path and upload name for a real photo.
                CurrentArticleDataItem.resources_image_name = UserListModel.GetPhotoTemplateNameByUsername(AdminService.Username);
            } else {
                // Use picked / taken image
                CurrentArticleDataItem.local_image_path = File.Path;
                CurrentArticleDataItem.upload_image_name = Path.GetFileName(File.Path);

                // Use a timestamp as file name if the file doesn't contain one yet
                if (!FilenameHasTimestamp) {
                    // Each call to TimeStamp reads the clock again, so this name is generated at
                    // submit time, not at pick time. The milliseconds in the name keep two quick
                    // submissions apart.
                    CurrentArticleDataItem.upload_image_name = TimeStamp + ".jpg";
                }
            }

            // Show the loader
            EnableLoader(true);

            // Add the remaining values
            CurrentArticleDataItem.catid = UserListModel.GetArticleGroupIdFromUsername(AdminService.Username);
            CurrentArticleDataItem.title = InputTitle.Text;
            CurrentArticleDataItem.introtext = InputText.Text;

            // Update ArticleDataItem
            string DateTimeFormat = "yyyy-MM-dd H:mm:ss";
            // DatePicker.Date holds no time of day, so the value looks like "yyyy-MM-dd 0:00:00".
            // The "H" specifier gives hours without a leading zero.
            CurrentArticleDataItem.publish_up = DatePickerPublishUp.Date.ToString(DateTimeFormat);
            CurrentArticleDataItem.publish_down = DatePickerPublishDown.Date.ToString(DateTimeFormat);

            // Start upload
            if(ArticleSubmitted != null)
                ArticleSubmitted();
        }

        // Generates a timestamp for image filenames
        private string TimeStamp { 
            get {
                // Hyphens replace colons in the time so that the result is usable as a file name.
                // The format yields, for example, "yyyy-MM-dd-HH-mm-ss.fff" followed by ".jpg".
                return DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss.fff");
            }
        }

        // Enables / disables the loader
        private void EnableLoader(bool enable)
        {
            LoaderBG.IsVisible = enable;
            Loader.IsVisible = enable;
            Loader.IsRunning = enable;
            // Making the grid input-transparent blocks taps on the form while the loader is shown.
            // The XAML starts in the loading state, and the constructor turns it off.
            Grid.InputTransparent = enable;
        }

        // Upload complete
        public void UploadComplete()
        {
            // This is called from outside once the upload handler started by ArticleSubmitted has
            // finished. Until then the form stays blocked.
            EnableLoader(false);
        }

        // Upload error
        public void UploadError(string message)
        {
            EnableLoader(false);
            // The alert is not awaited, so the loader is already hidden and the method returns
            // while the message is still on screen.
            DisplayAlert("Fehler", message, "OK");
        }

        // Page disappeared
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
