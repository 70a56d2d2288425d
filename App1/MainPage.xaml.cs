/*
 * Runs the app's main tabbed screen. The constructor wires static services (notifications, admin
 * login, article and event upload, remote settings) to handlers here, binds each article category
 * list and the event list to model collections, and starts a reload. Switching between articles
 * and events swaps which child pages the tabbed page holds. Admin actions go through
 * StartLoginProcess, which stores LoginOptions in CurrentLoginOptions. The login response handler
 * then invokes that options' DelegateOnSuccess, so follow-up steps such as uploading or confirming
 * a delete run only after the service reports success.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using App1.Pages;
using Xamarin.Essentials;
using App1.Services;
using App1.Models;
using App1.Helpers;

namespace App1 {
	public partial class MainPage : CustomTabbedPage {

		/// <summary>
		/// Preferences key whose presence marks that the page has appeared before. OnAppearing sets
		/// it on first appearance, so the connection check and its alert run only at the first
		/// start.
		/// </summary>
		private const string KEY_APP_USED = "appAlreadyUsed";

		/// <summary>
		/// Details pages currently shown. Each is replaced on every show, and the handlers of the
		/// previous instance are detached first, so older pages stop reaching this class.
		/// </summary>
		private EventDetailsPage CurrentEventDetailsPage = null;
		private ArticleDetailsPage CurrentArticleDetailsPage = null;
		/// <summary>
		/// Created once in the constructor. They must exist before InitListViews binds their
		/// collections as ItemsSource.
		/// </summary>
		private ArticleModel ArticleModel = null;
		private EventItemModel EventModel = null;

		/// <summary>
		/// Created lazily on first use and then reused, so their event handlers are attached only
		/// once.
		/// </summary>
		private LoginPage LoginPage = null;
		private SettingsPage SettingsPage = null;
		/// <summary>
		/// Recreated on every show, with the previous instance's submit handler detached first.
		/// </summary>
		private AddArticlePage AddArticlePage = null;
		private AddEventPage AddEventPage = null;

		/// <summary>
		/// Pages that host the article category lists, in category order. ListState adds or removes
		/// them from Children and selects the first, so the Articles state needs at least one
		/// entry.
		/// </summary>
		private List<ContentPage> ArticleContentPages = new List<ContentPage>() { };

		public delegate void DelegateAfterLoginSuccess();

		private enum ListStates { Articles, Events }
		/// <summary>
		/// Options of the latest login attempt, read by the login response handler for its popup
		/// choice and follow-up delegate. Null until StartLoginProcess first runs.
		/// </summary>
		private LoginOptions CurrentLoginOptions = null;
		private ListStates _ListState;

		/// <summary>
		/// Order matters. InitializeComponent must run before named controls are touched, and the
		/// admin service must be initialised before the upload services take its authenticated
		/// HttpClient. The models must exist before InitListViews binds them. The final reload is
		/// started without being awaited.
		/// </summary>
		public MainPage() {
			InitNotifications();
            InitializeComponent();
			RemoteSettingsService.Init();
			InitAdminService();
			InitArticleUpload();
			InitEvents();

			// Initial visibility of the add button. LoginSuccess and the logout handler update it
			// later.
			EnableAdminToolbarItem(AdminService.UserIsAdmin);

			ArticleModel = new ArticleModel();
			EventModel = new EventItemModel();

			EventService.Init();
			ArticleFeedbackService.Init();

			InitListViews();
			// Removes the event page from the tabs and selects the first article page.
			ListState = ListStates.Articles;
			ReloadLists(true, true);

			// Reloads both lists each time connectivity returns.
			ConnectivityManager.ConnectionStatusChanged += (connected) => {
				if (connected) {
					ReloadLists(true, true);
				}
			};
		}

		private void InitAdminService() {
			AdminService.Init();
			AdminService.LoginResponse += AdminService_LoginResponseHandler;
			AdminService.LogoutResponse += AdminService_LogoutResponseHandler;
		}

		private void InitArticleUpload() {
			// Shares the admin service's authenticated client, so InitAdminService must run first.
			ArticleUploadService.Init(AdminService.HttpClientAuth);
			ArticleUploadService.UploadComplete += ArticleUploadService_UploadCompleteHandler;
			ArticleUploadService.UploadError += ArticleUploadService_UploadErrorHandler;
			ArticleUploadService.ArticleDeleted += ArticleUploadService_ArticleDeletedHandler;
		}

		private void InitEvents() {
			// Locations loaded for the add-event form are forwarded to the current AddEventPage.
			EventService.LocationsLoaded += EventService_LocationsLoadedHandler;
			
			EventUploadService.Init(AdminService.HttpClientAuth);
			EventUploadService.UploadComplete += EventUploadService_UploadCompleteHandler;
			EventUploadService.UploadError += EventUploadService_UploadErrorHandler;
			EventUploadService.EventDeleted += EventUploadService_EventDeletedHandler;
		}

		private void InitListViews() {
			// Each category key doubles as the name of its ListView in the XAML. Categories
			// without a matching view are skipped and add no page; for the others, the parent page
			// is collected for tab switching.
			foreach (var col in ArticleModel.Categories) {
				if (this.FindByName(col.Key) != null) {
					var listview = this.FindByName(col.Key) as ListView;
					listview.ItemsSource = ArticleModel.ArticleCollections[col.Key];
					// Rows take a fifth of the screen height, e.g. 160 for a height of 800.
					listview.RowHeight = App.ScreenHeight / 5;
					listview.RefreshCommand = RefreshCommand;
					ArticleContentPages.Add(listview.Parent as ContentPage);
				}
			}
			EventList.ItemsSource = EventModel.EventCollection;
			EventList.RowHeight = App.ScreenHeight / 5;
			EventList.RefreshCommand = RefreshCommand;
		}

		/// <summary>
		/// Shared pull-to-refresh command. It reloads only the list family currently shown and
		/// switches the spinners on and off around the awaited reload.
		/// </summary>
		public System.Windows.Input.ICommand RefreshCommand {
			get {
				return new Command(async () => {
					Console.WriteLine("Refreshing");
					IsRefreshing = true;
					await ReloadLists(ListState == ListStates.Articles, ListState == ListStates.Events);
					IsRefreshing = false;
					Console.WriteLine("Refreshing done");
				});
			}
		}

		/// <summary>
		/// Write-only. Sets the refreshing flag on each category list that exists. The event list
		/// is set inside the loop, so it changes only when at least one category view is found.
		/// </summary>
		private bool IsRefreshing {
			set {
				foreach (var listview in ArticleModel.Categories) {
					if (this.FindByName(listview.Key) != null) {
						(this.FindByName(listview.Key) as ListView).IsRefreshing = value;
						this.EventList.IsRefreshing = value;
					}
				}
			}
		}

		/// <summary>
		/// When offline, returns at once after CheckInternetConnection shows its alert. Otherwise
		/// it refreshes the user list first, then the requested collections one after another.
		/// </summary>
		private async Task ReloadLists(bool articles, bool events) {
			if (!CheckInternetConnection()) {
				return;
			}

			Console.WriteLine("ReloadLists");
			await UserListModel.UpdateUserList();
			if (articles) {
				await ArticleModel.LoadItems();
			}
			if (events) {
				await EventModel.LoadItems();
			}
		}

		protected override void OnAppearing() {
			// Warns about a missing connection on first appearance only. The key is set even when
			// the check fails.
			if (!Preferences.ContainsKey(KEY_APP_USED)) {
				CheckInternetConnection();
				Preferences.Set(KEY_APP_USED, "1");
			}

			base.OnAppearing();
		}

		/// <summary>
		/// Starts a full reload on resume without awaiting it.
		/// </summary>
		public void OnResume() {
			ReloadLists(true, true);
		}

		/// <summary>
		/// Setting the state sets the custom page's IsHidden flag (false for articles, true for
		/// events). It then removes the event page and re-adds any missing article pages, or the
		/// reverse, restyles both nav buttons and selects the matching page.
		/// </summary>
		private ListStates ListState {
			get { return _ListState; }
			set {
				_ListState = value;
				switch (value) {
					case ListStates.Articles:
						this.IsHidden = false;
						if (this.Children.Contains(ContentPageEvents)) {
							this.Children.Remove(ContentPageEvents);
						}
						for (int i = 0; i < ArticleContentPages.Count; i++) {
							if (!this.Children.Contains(ArticleContentPages[i])) {
								this.Children.Add(ArticleContentPages[i]);
							}
						}
						ButtonShowArticles.Source = "navbutton_active.png";
						ButtonShowArticlesLabel.TextColor = Color.FromHex("#212831");
						ButtonShowEvents.Source = "navbutton_right_inactive.png";
						ButtonShowEventsLabel.TextColor = Color.White;
						// Requires at least one collected article page.
						this.CurrentPage = ArticleContentPages[0];
						break;

					case ListStates.Events:
						this.IsHidden = true;
						if (!this.Children.Contains(ContentPageEvents)) {
							this.Children.Add(ContentPageEvents);
						}
						for (int i = 0; i < ArticleContentPages.Count; i++) {
							if (this.Children.Contains(ArticleContentPages[i])) {
								this.Children.Remove(ArticleContentPages[i]);
							}
						}
						
						ButtonShowEvents.Source = "navbutton_active.png";
						ButtonShowEventsLabel.TextColor = Color.FromHex("#212831");
						ButtonShowArticles.Source = "navbutton_left_inactive.png";
						ButtonShowArticlesLabel.TextColor = Color.White;
						this.CurrentPage = ContentPageEvents;
						break;
				}
			}
		}


		/// <summary>
		/// Subscribes to the app-wide notificationReceived message. The payload is read as title,
		/// body, type and id at indices 0 to 3.
		/// </summary>
		private async void InitNotifications() {
			MessagingCenter.Subscribe<Xamarin.Forms.Application, string[]>(this, "notificationReceived", (sender, args) => {
				Console.WriteLine("Message received:   Title: " + args[0] + "   Body: " + args[1] + "   Type: " + args[2] + "   Id: " + args[3]);
				// A notification that arrives within the first second after start is treated as
				// the one that launched the app, and one without title and body comes from a tapped
				// notification (MainActivity.OnNewIntent), so its item opens directly; later pushes
				// ask first with an alert.
				if(App.SecondsSinceAppStart < 1 || (args[0] == "" && args[1] == "")) {
					// Passing true makes HandleNotification switch tabs and open the item after
					// reloading.
					HandleNotification(args, true);
				} else {
					Console.WriteLine("Show Display Alert for notification");
					ShowNotificationMessage(args);
				}
			});
		}

		/// <summary>
		/// Shows the notification's title and body; only the confirm button opens the item.
		/// </summary>
		private async Task ShowNotificationMessage(string[] args) {
			var answer = await DisplayAlert(args[0], args[1], "Anzeigen", "Abbrechen");
			if (answer) {
				HandleNotification(args, true);
			}
		}

		/// <summary>
		/// Parses the type name into a notification type and the id into an integer. An unknown
		/// type or non-numeric id throws into the catch, which only logs, so the notification is
		/// ignored. Example: type "Article" with id "42" reloads articles, switches to the article
		/// tab and opens article 42 if the reloaded list holds it.
		/// </summary>
		private async Task HandleNotification(string[] values, bool showNew) {
			Console.WriteLine("HandleNotification");
			var type = values[2];
			try {
				var result = (AppConfig.NotificationTypes)Enum.Parse(typeof(AppConfig.NotificationTypes), type);
				var id = int.Parse(values[3]);
				switch (result) {
					case AppConfig.NotificationTypes.Article:
						// Reloads only the affected list and awaits it, so the item is looked up
						// in the fresh collection.
						await ReloadLists(true, false);
						if (showNew) {
							ListState = ListStates.Articles;
							ShowArticleById(id);
						}
						break;
					case AppConfig.NotificationTypes.Event:
						await ReloadLists(false, true);
						if (showNew) {
							ListState = ListStates.Events;
							ShowEventById(id);
						}
						break;
				}
			} catch (Exception e) {
				Console.WriteLine("Error parsing notification: " + e.Message);
			}
		}

		private void ShowSettingsPage() {
			// Builds the settings page once and attaches its handlers only on creation.
			if (this.SettingsPage == null) {
				this.SettingsPage = new SettingsPage();
				this.SettingsPage.LoginClicked += SettingsPage_LoginClickedHandler;
				this.SettingsPage.LogoutClicked += SettingsPage_LogoutClickedHandler;
			}
			this.Navigation.PushAsync(SettingsPage, true);
		}

		private void SettingsPage_LoginClickedHandler() {
			// Reuses the stored credentials without showing the login page or a failure popup, and
			// has no follow-up step.
			StartLoginProcess(new LoginOptions() { Username = AdminService.Username, Password = AdminService.Password, DelegateOnSuccess = null, ShowLoginPage = false, LoginPageTitle = "", ShowPopupOnFail = false });
		}

		private void SettingsPage_LogoutClickedHandler() {
			if (!CheckInternetConnection()) {
				return;
			}

			Logout();
		}

		/// <summary>
		/// Searches the "all" collection. Every match opens a details page; no match does nothing.
		/// </summary>
		private void ShowArticleById(int id) {
			ObservableCollection<ArticleDataItem> items = ArticleModel.ArticleCollections["all"];
			for (int i = 0; i < items.Count; i++) {
				if (items[i].id == id) {
					ShowArticleDetailsPage(items[i]);
				}
			}
		}

		/// <summary>
		/// Clearing the selection lets the same row be tapped again. This re-raises the event with
		/// a null item, which the check above ignores.
		/// </summary>
		private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e) {
			if (e.SelectedItem == null) {
				return;
			}

			(sender as ListView).SelectedItem = null;

			if (sender == EventList) {
				ShowEventDetailsPage(e.SelectedItem as EventDataItem);
			} else {
				ShowArticleDetailsPage(e.SelectedItem as ArticleDataItem);
			}
		}

		/// <summary>
		/// Detaches the previous details page's handlers before replacing it. If any page sits
		/// above the root, the top one is popped first, so a new article replaces a page there
		/// instead of stacking on it.
		/// </summary>
		private async Task ShowArticleDetailsPage(ArticleDataItem item) {
			//unregister old events
			if (CurrentArticleDetailsPage != null) {
				CurrentArticleDetailsPage.DeleteArticle -= ArticleDetailsPage_DeleteArticleHandler;
				CurrentArticleDetailsPage.AddComment -= ArticleDetailsPage_AddCommentHandler;
				CurrentArticleDetailsPage.DeleteComment -= ArticleDetailsPage_DeleteCommentHandler;
			}
			CurrentArticleDetailsPage = new ArticleDetailsPage();
			CurrentArticleDetailsPage.DeleteArticle += ArticleDetailsPage_DeleteArticleHandler;
			CurrentArticleDetailsPage.AddComment += ArticleDetailsPage_AddCommentHandler;
			CurrentArticleDetailsPage.DeleteComment += ArticleDetailsPage_DeleteCommentHandler;
			CurrentArticleDetailsPage.SetArticleData(item);
			if (this.Navigation.NavigationStack.Count > 1) {
				await this.Navigation.PopAsync();
			}
			await this.Navigation.PushAsync(CurrentArticleDetailsPage, true);
		}

		/// <summary>
		/// When offline, stops here with an alert, so no response arrives and DelegateOnSuccess is
		/// not called. Otherwise the options are stored for AdminService_LoginResponseHandler,
		/// which reads them when the result comes in.
		/// </summary>
		private void StartLoginProcess(LoginOptions options) {
			if (!CheckInternetConnection()) {
				return;
			}

			CurrentLoginOptions = options;
			if (CurrentLoginOptions.ShowLoginPage) {
				ShowLoginPage();
				// LoginPage is non-null here because ShowLoginPage creates it.
				LoginPage.SetState(App1.LoginPage.States.LoggingIn, CurrentLoginOptions.LoginPageTitle);
			}
			AdminService.Login(CurrentLoginOptions.Username, CurrentLoginOptions.Password);
		}

		/// <summary>
		/// Pushes the login page only when it is not already on the stack, so repeated failures do
		/// not stack copies.
		/// </summary>
		private void ShowLoginPage() {
			if (LoginPage == null) {
				LoginPage = new LoginPage();
				LoginPage.LoginClicked += LoginPage_LoginClickedHandler;
				LoginPage.ActionChosen += LoginPage_ActionChosenHandler;
			}
			if (!this.Navigation.NavigationStack.Contains(LoginPage)) {
				this.Navigation.PushAsync(LoginPage);
			}
		}

		/// <summary>
		/// Handles every login result. It first notifies whichever settings and details pages
		/// exist. On success it runs LoginSuccess and alerts only when wasLoggedIn is false. On
		/// failure it shows the login page in the logged-out state.
		/// </summary>
		private void AdminService_LoginResponseHandler(bool success, bool wasLoggedIn) {
			SettingsPage?.LoginComplete(success);
			CurrentArticleDetailsPage?.LoginComplete();
			CurrentEventDetailsPage?.LoginComplete();

			if (success) {
				LoginSuccess();
				if (!wasLoggedIn) {
					DisplayAlert("Anmeldung erfolgreich!", "Sie sind als " + AdminService.Username + " angemeldet.", "OK");
				}
			} else {
				ShowLoginPage();
				if (CurrentLoginOptions.ShowPopupOnFail) {
					DisplayAlert("Anmelden nicht möglich", "Bitte prüfen Sie Ihre Angaben.", "OK");
				}
				LoginPage.SetState(App1.LoginPage.States.LoggedOut, "Anmelden");
			}
		}

		private void LoginPage_LoginClickedHandler(string username, string password) {
			// Login from the form shows a popup on failure and removes the login page on success.
			StartLoginProcess(new LoginOptions() { Username = username, Password = password, DelegateOnSuccess = RemoveLoginScreen, ShowLoginPage = true, LoginPageTitle = "", ShowPopupOnFail = true });
		}

		/// <summary>
		/// Remote settings are awaited before the admin button is updated and the follow-up runs,
		/// so the daily limit check in LoginPage_ActionChosenHandler reads freshly loaded settings.
		/// </summary>
		private async Task LoginSuccess() {
			await RemoteSettingsService.LoadSettings();
			EnableAdminToolbarItem(UserListModel.UserIsInAdminGroup(AdminService.Username));
			CurrentLoginOptions.DelegateOnSuccess?.Invoke();
		}

		/// <summary>
		/// Follow-up for the add button: switches the login page to admin action selection.
		/// </summary>
		private void ChooseAdminAction() {
			LoginPage.SetState(App1.LoginPage.States.ChooseAdminAction, "Auswahl");
		}

		/// <summary>
		/// Each action is allowed only while today's upload count is below the MaxArticlesPerDay
		/// remote setting. With a limit of 3 and 3 uploads today, the alert shows instead of the
		/// form. The event branch compares against that same setting.
		/// </summary>
		private void LoginPage_ActionChosenHandler(LoginPage.AdminActions action) {
			switch (action) {
				case LoginPage.AdminActions.AddArticle:
					var max = RemoteSettingsService.Settings[RemoteSettingsService.SettingTypes.MaxArticlesPerDay];
					if (ArticleUploadService.ArticlesUploadedToday < max) {
						ShowAddArticlesPage();
					} else {
						DisplayAlert("Momentan nicht möglich", "Sie können pro Tag maximal " + max.ToString() + " Artikel erstellen.", "OK");
					}
					break;
				case LoginPage.AdminActions.AddEvent:
					var max2 = RemoteSettingsService.Settings[RemoteSettingsService.SettingTypes.MaxArticlesPerDay];
					if (EventUploadService.EventsUploadedToday < max2) {
						ShowAddEventPage();
					} else {
						DisplayAlert("Momentan nicht möglich", "Sie können pro Tag maximal " + max2.ToString() + " Termine erstellen.", "OK");
					}
					break;
			}
		}

		/// <summary>
		/// Pops the login page when it is on top, or removes it from lower in the stack. Does
		/// nothing when it is absent.
		/// </summary>
		private void RemoveLoginScreen() {
			Console.WriteLine("RemoveLoginScreen");
			if (this.Navigation.NavigationStack.Contains(LoginPage)) {
				if (this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 1] == LoginPage) {
					this.Navigation.PopAsync(false);
				} else {
					this.Navigation.RemovePage(LoginPage);
				}
			}
		}

		/// <summary>
		/// Shows the alert through the application's main page. Callers treat false as a signal to
		/// stop.
		/// </summary>
		private bool CheckInternetConnection() {
			if (!ConnectivityManager.IsConnected) {
				Application.Current.MainPage.DisplayAlert("Verbindungsproblem", "Bitte prüfen Sie Ihre Internetverbindung.", "OK");
				return false;
			}
			return true;
		}

		private void Logout() {
			AdminService.Logout();
		}

		/// <summary>
		/// Hides the add button whatever the result. SettingsPage is used without a null check,
		/// since logout is started only from the settings page here.
		/// </summary>
		private void AdminService_LogoutResponseHandler(bool success) {
			EnableAdminToolbarItem(false);

			SettingsPage.LogoutComplete();
			LoginPage?.ResetInputText();
		}

		/// <summary>
		/// Builds a fresh form on each call. It is pushed before RemoveLoginScreen runs, so the
		/// login page is removed from beneath the form rather than popped.
		/// </summary>
		private async void ShowAddArticlesPage() {
			Console.WriteLine("ShowAddArticlePage");
			if(AddArticlePage != null) {
				AddArticlePage.ArticleSubmitted -= AddArticlePage_SubmittedHandler;
			}
			AddArticlePage = new AddArticlePage();
			AddArticlePage.ArticleSubmitted += AddArticlePage_SubmittedHandler;
			AddArticlePage.Reset();
			await this.Navigation.PushAsync(AddArticlePage, false);
			RemoveLoginScreen();
		}

		private void AddArticlePage_SubmittedHandler() {
			Console.WriteLine("Article Submitted: " + AddArticlePage.CurrentArticleDataItem.title);
			// Submitting logs in again with the stored credentials and uploads only on success.
			StartLoginProcess(new LoginOptions() { Username = AdminService.Username, Password = AdminService.Password, DelegateOnSuccess = UploadNewArticle, ShowLoginPage = false, LoginPageTitle = "", ShowPopupOnFail = false });
		}

		private void UploadNewArticle() {
			// Has no effect unless the login page is still on the stack.
			RemoveLoginScreen();
			ArticleUploadService.UploadNewArticle(AddArticlePage.CurrentArticleDataItem);
		}

		/// <summary>
		/// After an upload, every page above the root is popped and articles are reloaded without
		/// awaiting.
		/// </summary>
		private async void ArticleUploadService_UploadCompleteHandler() {
			Console.WriteLine("ArticleUploadComplete");
			if (AddArticlePage != null) {
				AddArticlePage.UploadComplete();
			}
			await ResetNavigationStack();
			ReloadLists(true, false);
		}

		/// <summary>
		/// Errors go to the form only, which stays open.
		/// </summary>
		private void ArticleUploadService_UploadErrorHandler(string message) {
			if (AddArticlePage != null) {
				AddArticlePage.UploadError(message);
			}
		}

		private void ArticleDetailsPage_DeleteArticleHandler(int id) {
			// Deleting requires a fresh login; the confirmation dialog follows only on success.
			StartLoginProcess(new LoginOptions() { Username = AdminService.Username, Password = AdminService.Password, DelegateOnSuccess = ShowConfirmDeleteArticlePopup, ShowLoginPage = false, LoginPageTitle = "", ShowPopupOnFail = false });
		}

		private async void ShowConfirmDeleteArticlePopup() {
			RemoveLoginScreen();
			var answer = await DisplayAlert("Artikel löschen", "Sind Sie sicher, dass Sie diesen Artikel löschen möchten?", "JETZT LÖSCHEN", "ABBRECHEN");
			if (answer) {
				CurrentArticleDetailsPage.EnableLoader(true);
				// Takes the id from the current details page, so the delete targets the article
				// shown last.
				App1.Services.ArticleUploadService.DeleteArticle(CurrentArticleDetailsPage.CurrentArticleData.id);
			}
		}

		/// <summary>
		/// The details page is removed whatever the outcome; a failure shows the service's message.
		/// </summary>
		private void ArticleUploadService_ArticleDeletedHandler(bool success, string message) {
			this.Navigation.RemovePage(CurrentArticleDetailsPage);
			if (success) {
				ReloadLists(true, false);
			} else {
				DisplayAlert("Fehler", message, "OK");
			}
		}

		private void ArticleDetailsPage_AddCommentHandler(CommentDataItem item) {
			Console.WriteLine("MainPage.AddComment");
			ArticleFeedbackService.AddComment(item);
		}

		private void ArticleDetailsPage_DeleteCommentHandler(string id) {
			ArticleFeedbackService.DeleteComment(id);
		}

		/// <summary>
		/// Event ids are strings and are parsed for each item, so a non-numeric id throws here.
		/// Every matching event opens a page.
		/// </summary>
		private void ShowEventById(int id) {
			Console.WriteLine("ShowEventById: " + id);
			for (int i = 0; i < EventModel.EventCollection.Count; i++) {
				EventDataItem e = EventModel.EventCollection[i];
				if (int.Parse(e.id) == id) {
					Console.WriteLine("Found Event Id");
					ShowEventDetailsPage(e);
				}
			}
		}

		/// <summary>
		/// Unlike articles, an event details page is pushed without popping the page below it.
		/// </summary>
		private async void ShowEventDetailsPage(EventDataItem item) {
			//unregister old events
			if (CurrentEventDetailsPage != null) {
				CurrentEventDetailsPage.DeleteEvent -= EventDetailsPage_DeleteEventHandler;
			}
			CurrentEventDetailsPage = new EventDetailsPage();
			CurrentEventDetailsPage.DeleteEvent += EventDetailsPage_DeleteEventHandler;
			CurrentEventDetailsPage.SetData(item);
			await this.Navigation.PushAsync(CurrentEventDetailsPage, true);
		}

		/// <summary>
		/// The form is pushed and shown before locations load. The loaded list reaches it through
		/// EventService_LocationsLoadedHandler.
		/// </summary>
		private async void ShowAddEventPage() {
			Console.WriteLine("ShowAddEventPage");
			if (AddEventPage != null) {
				AddEventPage.Submitted -= AddEventPage_SubmittedHandler;
			}
			AddEventPage = new AddEventPage();
			AddEventPage.Submitted += AddEventPage_SubmittedHandler;
			await this.Navigation.PushAsync(AddEventPage, false);
			AddEventPage.Show();
			RemoveLoginScreen();

			await EventService.LoadLocations();
		}


		private void EventService_LocationsLoadedHandler(List<LocationsDataItem> results) {
			// Ignored when no add-event form has been created yet.
			AddEventPage?.LocationsLoaded(results);
		}

		private void AddEventPage_SubmittedHandler(AddEventPage page) {
			StartLoginProcess(new LoginOptions() { Username = AdminService.Username, Password = AdminService.Password, DelegateOnSuccess = UploadNewEvent, ShowLoginPage = false, LoginPageTitle = "", ShowPopupOnFail = false });
		}

		private void UploadNewEvent() {
			RemoveLoginScreen();
			EventUploadService.UploadNewEvent(AddEventPage.CurrentEventDataItem);
		}

		/// <summary>
		/// Same flow as the article upload: clear the stack down to the root, then reload events.
		/// </summary>
		private async void EventUploadService_UploadCompleteHandler() {
			Console.WriteLine("ArticleUploadComplete");
			if (AddEventPage != null) {
				AddEventPage.UploadComplete();
			}
			await ResetNavigationStack();
			ReloadLists(false, true);
		}

		private void EventUploadService_UploadErrorHandler(string message) {
			if (AddEventPage != null) {
				AddEventPage.UploadError(message);
			}
		}

		/// <summary>
		/// Refuses offline deletes before the loader appears. The loader is switched on before the
		/// login and again after confirmation.
		/// </summary>
		private void EventDetailsPage_DeleteEventHandler(string id) {
			if (CheckInternetConnection()) {
				CurrentEventDetailsPage.EnableLoader(true);
				StartLoginProcess(new LoginOptions() { Username = AdminService.Username, Password = AdminService.Password, DelegateOnSuccess = ShowConfirmDeleteEventPopup, ShowLoginPage = false, LoginPageTitle = "", ShowPopupOnFail = false });
			}
		}

		private async void ShowConfirmDeleteEventPopup() {
			RemoveLoginScreen();
			var answer = await DisplayAlert("Termin löschen", "Sind Sie sicher, dass Sie diesen Termin löschen möchten?", "JETZT LÖSCHEN", "ABBRECHEN");
			if (answer) {
				CurrentEventDetailsPage.EnableLoader(true);
				EventUploadService.DeleteEvent(CurrentEventDetailsPage.CurrentItem.id);
			}
		}

		private void EventUploadService_EventDeletedHandler(bool success, string message) {
			Console.WriteLine("Delete event complete");
			// Pops and reloads only when the current event page is on top. A failure still shows
			// an alert.
			if (this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 1] == CurrentEventDetailsPage) {
				this.Navigation.PopAsync();
				ReloadLists(false, true);
			}
			if (!success) {
				DisplayAlert("Fehler", message, "OK");
			}
		}

		/// <summary>
		/// The tab buttons switch state and reload only their own list. The add button first checks
		/// the admin group, then logs in with the login page shown and continues to action
		/// selection.
		/// </summary>
		private void OnToolbarClicked(object sender, EventArgs e) {
			if (sender == ButtonShowEvents) {
				ListState = ListStates.Events;
				ReloadLists(false, true);
			}
			if (sender == ButtonShowArticles) {
				ListState = ListStates.Articles;
				ReloadLists(true, false);
			}
			if (sender == ButtonShowSettings) {
				ShowSettingsPage();
			}
			if (sender == ButtonAddArticle) {
				if (!UserListModel.UserIsInAdminGroup(AdminService.Username)) {
					DisplayAlert("Keine Gruppe gefunden.", "Es wurde keine Administrations-Gruppe für " + AdminService.Username + " gefunden. Bitte wenden Sie sich an den Web-Admin.", "OK");
					return;
				}

				StartLoginProcess(new LoginOptions() { Username = AdminService.Username, Password = AdminService.Password, DelegateOnSuccess = ChooseAdminAction, ShowLoginPage = true, LoginPageTitle = "", ShowPopupOnFail = false });
			}
		}

		private void EnableAdminToolbarItem(bool enable) {
			ButtonAddArticle.IsVisible = enable;
		}

		/// <summary>
		/// Pops down to the root page one at a time without animation, count minus one times. For
		/// example, a stack of 3 pages is popped twice.
		/// </summary>
		public async Task ResetNavigationStack() {
			if (this.Navigation.NavigationStack.Count > 1) {
				List<Page> existingPages = this.Navigation.NavigationStack.ToList();
				for (int i = 1; i < existingPages.Count; i++) {
					await this.Navigation.PopAsync(false);
				}
			}
		}
	}
}
