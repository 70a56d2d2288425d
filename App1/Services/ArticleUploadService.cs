using FormsControls.Base;
using Newtonsoft.Json;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace App1.Services
{
    /// <summary>
    /// Static service: state lives in static fields, so Init must run before any upload or delete,
    /// or HttpClient is null and the first request throws.
    /// </summary>
    class ArticleUploadService
    {
        private const string QUERY_CREATE = "api/v1/index.php/content/create/custom?basic_auth=true";
        private const string QUERY_DELETE = "api/v1/index.php/content/delete/";
		private static readonly string IMAGE_UPLOAD_URL = "images/app_uploads/";

		private static HttpClient HttpClient;

        public static UploadCompleteHandler UploadComplete;
        public static UploadErrorHandler UploadError;

        private const string KEY_UPLOADED_ARTICLES_TODAY = "number_uploaded_articles_today";
        private const string KEY_LAST_UPLOADED_ARTICLE_DAY = "last_uploaded_article_day";

        public static ArticleDeletedHandler ArticleDeleted;

        public static void Init(HttpClient httpClientAuth)
        {
            HttpClient = httpClientAuth;
        }

        public static async void UploadNewArticle(ArticleDataItem item)
        {
            // Method is async void: callers cannot await it or catch its exceptions, and results
            // arrive only through UploadComplete or UploadError.
            await Task.Delay(200);

            ArticleDataImage articleDataImage = new ArticleDataImage();

            string imageName = "";
			bool uploadImage = false;

			if (string.IsNullOrEmpty(item.upload_image_name))
            {
				imageName = AppConfig.IMAGE_RESOURCES_URL + item.resources_image_name;
				uploadImage = false;
			}
            else
            {
				imageName = AppConfig.IMAGE_UPLOAD_URL + item.upload_image_name;
				uploadImage = true;
			}

			articleDataImage.image_intro = imageName;
            articleDataImage.image_fulltext = imageName;

            string strImages = JsonConvert.SerializeObject(articleDataImage);

            bool success = true;

			// Only a user-uploaded photo goes over SFTP; stock resource images are already on the
			// server and skip this step.
			if (uploadImage)
			{
				// Upload Image (only for non-default images)
				try
				{
					Console.WriteLine("FTP Upload: " + item.images + " Filename: " + item.upload_image_name);

					using (var sftp = new SftpClient(new ConnectionInfo(AppConfig.FTP_HOST, AppConfig.FTP_USERNAME, new PasswordAuthenticationMethod(AppConfig.FTP_USERNAME, AppConfig.FTP_PASSWORD))))
					{
						sftp.Connect();

						// Change Folder
						sftp.ChangeDirectory(IMAGE_UPLOAD_URL);

						using (var stream = File.OpenRead(item.local_image_path))
						{
							// The third argument allows overwrite, so an upload with a name
							// already in the folder replaces that file.
							sftp.UploadFile(stream, item.upload_image_name, true);
						}

						sftp.Disconnect();
					}
				}
				catch (Exception exc)
				{
					success = false;

					UploadError?.Invoke("Bild-Upload: " + exc.Message);
				}
			}

			// The article is posted only if the image step succeeded or was skipped, so no article
			// points to a missing upload.
			if (success)
			{
				// Upload Article
				var formContent = new FormUrlEncodedContent(new[]
				{
					new KeyValuePair<string, string>("catid", item.catid.ToString()),
					new KeyValuePair<string, string>("title", item.title),
					new KeyValuePair<string, string>("introtext", item.introtext),
					new KeyValuePair<string, string>("publish_up", item.publish_up),
					new KeyValuePair<string, string>("publish_down", item.publish_down),
					new KeyValuePair<string, string>("state", "1"),
					new KeyValuePair<string, string>("featured", "1"),
					new KeyValuePair<string, string>("images", strImages),
				});

				var uriJoomla = new Uri(AppConfig.BASE_URL + QUERY_CREATE);
				HttpResponseMessage responseUpload;
				try
				{
					responseUpload = await HttpClient.PostAsync(uriJoomla, formContent);
				}
				catch (Exception exc)
				{
					UploadError?.Invoke("Artikel-Upload: " + exc.Message);
					return;
				}

				Console.WriteLine("Put article. StatusCode: " + responseUpload.StatusCode + " ReasonPhrase: " + responseUpload.ReasonPhrase);

				if (responseUpload.StatusCode == System.Net.HttpStatusCode.OK)
				{
					UploadComplete?.Invoke();

					// Increments only after a 200 response; a failed image or article upload does
					// not count toward today's total.
					ArticlesUploadedToday++;
				}
				else
				{
					UploadError?.Invoke("Artikel-Upload: " + responseUpload.StatusCode.ToString());
				}
			}
		}

		// Delete Article

		public delegate void ArticleDeletedHandler(bool success, string message);
		/// <summary>
		/// Reports through ArticleDeleted in both paths; a non-200 response gives success false
		/// with the server's reason phrase.
		/// </summary>
		public static async void DeleteArticle(int id)
        {
            Uri uriJoomlaDelete = new Uri(AppConfig.BASE_URL + QUERY_DELETE + id);

            bool success = false;

            try
            {
                var responseDelete = await HttpClient.DeleteAsync(uriJoomlaDelete);

                success = (responseDelete.StatusCode == System.Net.HttpStatusCode.OK);

                ArticleDeleted?.Invoke(success, responseDelete.ReasonPhrase);
            }
            catch (Exception exc)
            {
                Console.WriteLine("Delete Article Exception: " + exc.Message);

                ArticleDeleted?.Invoke(false, exc.Message);
            }
        }

		// Date

		public delegate void UploadCompleteHandler();
		public delegate void UploadErrorHandler(string message);


		public static int ArticlesUploadedToday
        {
            get
            {
                // Resets the counter on the first read of a new day, so the count is per calendar
                // day in local time; before any upload no day is stored and the count reads as 0.
                if (Preferences.ContainsKey(KEY_LAST_UPLOADED_ARTICLE_DAY) && Preferences.Get(KEY_LAST_UPLOADED_ARTICLE_DAY, DateTime.Today) != DateTime.Today)
                {
                    Preferences.Set(KEY_UPLOADED_ARTICLES_TODAY, 0);
                }

                Console.WriteLine("Articles already uploaded today: " + Preferences.Get(KEY_UPLOADED_ARTICLES_TODAY, 0));

                return Preferences.Get(KEY_UPLOADED_ARTICLES_TODAY, 0);
            }
            // Every write also stamps today's date, so the getter's reset rule keeps working after
            // the first successful upload.
            private set
            {
                Console.WriteLine("Setting ArticlesUploadToday: " + value);

                Preferences.Set(KEY_UPLOADED_ARTICLES_TODAY, value);
                Preferences.Set(KEY_LAST_UPLOADED_ARTICLE_DAY, DateTime.Today);
            }
        }

    }

    public class DeleteResult
    {
        public string StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
    }
}
