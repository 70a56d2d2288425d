using FormsControls.Base;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App1.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleDetailsPage : ContentPage, IAnimationPage
    {
        // Links in the comments that delete the comment with the id behind the prefix.
        private const string DELETE_COMMENT_LINK = "app1://deletecomment/";

        public ArticleDetailsPage()
        {
            PageAnimation = new SlidePageAnimation()
            {
                Duration = AnimationDuration.Medium,
                Subtype = AnimationSubtype.FromBottom
            };

            InitializeComponent();
            InitWebview();
        }

        public ArticleDataItem CurrentArticleData { get; private set; }

        private void InitWebview()
        {
            this.WebView.Navigating += Webview_NavigatingHandler;
        }

        public void SetArticleData(ArticleDataItem item)
        {
            BindingContext = item;
            CurrentArticleData = item;

            EnableDeleteButton(UserListModel.UserCanDeleteArticle(AdminService.Username, item));
            CommentInput.IsVisible = AdminService.UserIsAdmin;

            ShowArticle();
        }

        private async void ShowArticle()
        {
            EnableLoader(true);
            await ArticleFeedbackService.IncreaseHits(CurrentArticleData);
            await LoadComments();
        }

        private async Task LoadComments()
        {
            EnableLoader(true);
            List<CommentDataItem> comments = await ArticleFeedbackService.LoadComments(CurrentArticleData.id.ToString());

            string html = "<div style='width:100%; height:40%; background: url(\"" + WebUtility.HtmlEncode(CurrentArticleData.images_deserialized.image_fulltext) + "\"); background-repeat: no-repeat; background-size: contain; background-position:center center; background-color:#e9e9e9;'></div>";
            html += "<div style='margin: 10px 8px; font-size:10pt; font-family:sans-serif;'>";
            html += "<p style='font-size:16px; color:#222222; font-weight:bold;'>" + WebUtility.HtmlEncode(CurrentArticleData.title) + "</p>";
            html += "<p style='color:#999999;'>" + WebUtility.HtmlEncode(CurrentArticleData.footer).Replace("\n", "<br/>") + "<br/>Aufrufe: " + CurrentArticleData.hits + "</p>";
            html += CurrentArticleData.introtext;
            html += "<p style='font-weight:bold;'>Kommentare</p>";

            bool canDelete = UserListModel.UserCanDeleteArticle(AdminService.Username, CurrentArticleData);
            foreach (CommentDataItem comment in comments ?? new List<CommentDataItem>())
            {
                html += "<div style='margin-bottom:8px;'><span style='color:#999999;'>" + WebUtility.HtmlEncode(comment.created_by_name) + ", " + comment.created_time_readable + "</span><br/>" + comment.comment;
                if (canDelete)
                {
                    html += " <a href='" + DELETE_COMMENT_LINK + comment.id + "'>Löschen</a>";
                }
                html += "</div>";
            }
            html += "</div>";

            WebView.Source = new HtmlWebViewSource { Html = html };
            EnableLoader(false);
        }

        private void Webview_NavigatingHandler(object sender, WebNavigatingEventArgs args)
        {
            // Every navigation is cancelled so the WebView keeps the article; delete links raise
            // DeleteComment and http links go to the system browser.
            args.Cancel = true;

            string url = args.Url;
            Console.WriteLine("Webview external url: " + url);

            if (url.StartsWith(DELETE_COMMENT_LINK))
            {
                EnableLoader(true);
                DeleteComment?.Invoke(url.Substring(DELETE_COMMENT_LINK.Length));
            }
            else if (url.StartsWith("http"))
            {
                Device.OpenUri(new Uri(url));
            }
        }

        private void EnableDeleteButton(bool enable)
        {
            ButtonDelete.IsVisible = enable;
            Grid.SetColumn(ButtonGoToArticle, enable ? 1 : 0);
            Grid.SetColumnSpan(ButtonGoToArticle, enable ? 1 : 2);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ArticleFeedbackService.CommentsUploadComplete += ArticleFeedbackService_CommentsChangedHandler;
            ArticleFeedbackService.CommentDeleted += ArticleFeedbackService_CommentsChangedHandler;
            ArticleFeedbackService.LoadError += ArticleFeedbackService_LoadErrorHandler;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ArticleFeedbackService.CommentsUploadComplete -= ArticleFeedbackService_CommentsChangedHandler;
            ArticleFeedbackService.CommentDeleted -= ArticleFeedbackService_CommentsChangedHandler;
            ArticleFeedbackService.LoadError -= ArticleFeedbackService_LoadErrorHandler;
        }

        private void ArticleFeedbackService_CommentsChangedHandler()
        {
            InputComment.Text = string.Empty;
            LoadComments();
        }

        private void ArticleFeedbackService_LoadErrorHandler(string message)
        {
            EnableLoader(false);
            DisplayAlert("Fehler", message, "OK");
        }

        // Delete
        public delegate void DeleteArticleHandler(int id);
        public DeleteArticleHandler DeleteArticle;

        public void OnDeleteButtonClicked(object sender, EventArgs args)
        {
            DeleteArticle?.Invoke(CurrentArticleData.id);
        }

        // Comments
        public delegate void AddCommentHandler(CommentDataItem item);
        public AddCommentHandler AddComment;

        public delegate void DeleteCommentHandler(string id);
        public DeleteCommentHandler DeleteComment;

        public void OnSendCommentClicked(object sender, EventArgs args)
        {
            if (string.IsNullOrWhiteSpace(InputComment.Text))
            {
                DisplayAlert("Hinweis", "Bitte geben Sie einen Kommentar ein.", "OK");
                return;
            }

            AddComment?.Invoke(new CommentDataItem
            {
                article_id = CurrentArticleData.id.ToString(),
                comment = InputComment.Text,
                title = CurrentArticleData.title
            });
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
        public void OnContentButtonClicked(object sender, EventArgs args)
        {
            Console.WriteLine("Open Article: " + CurrentArticleData.article_uri);
            Device.OpenUri(new Uri(CurrentArticleData.article_uri));
        }

        public void OnShareButtonClicked(object sender, EventArgs args)
        {
            ShareUri(CurrentArticleData.title, CurrentArticleData.article_uri);
        }

        private async Task ShareUri(string title, string uri)
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Title = "Neuer Beitrag",
                Text = title + ": " + uri
            });
        }

        // Loader
        public void LoginComplete()
        {
            EnableLoader(false);
        }

        public void EnableLoader(bool enable)
        {
            LoaderBG.IsVisible = enable;
            Loader.IsVisible = enable;
            Loader.IsRunning = enable;
            Grid.InputTransparent = enable;
        }
    }
}
