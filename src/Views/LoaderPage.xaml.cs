/*
 * Start-up page whose timer fires after 200 ms and opens, as a modal navigation page, either
 * MainMenu (when CustomSysaNix.CustomSysaNixId is positive, after copying it into
 * Settings.SVSiteId) or MainPage. It can also show push-notification alerts, download custom
 * images in the background before opening the main menu, and replace its text with a notice that
 * the app is no longer in use.
 */
using Microsoft.Maui.Controls;

namespace QuadaLix;

public partial class LoaderPage : ContentPage
{
	private IDispatcherTimer timer;
	public LoaderPage()
	{
		InitializeComponent();
		NavigationPage.SetHasNavigationBar(this, false);
		try
		{
			if (CustomSysaNix.RegisterPushNotifications)
			{
				SubscribeToPushNotificationAlerts();
			}
		}
		catch { }
		timer = Application.Current.Dispatcher.CreateTimer();
		timer.Interval = TimeSpan.FromMilliseconds(200);
        timer.Tick += (s, e) =>
		{
			OpenMainMenu();
		};

        timer.Start();
    }
	void OpenMainMenu()
	{
        // Stopping the timer on its first tick makes it fire once.
        timer.Stop();
        if (CustomSysaNix.CustomSysaNixId > 0)
        {
            Settings.SVSiteId = CustomSysaNix.CustomSysaNixId.ToString();
            var mainMenu = new NavigationPage(new MainMenu(this));
            // App.NavModal keeps a reference to the modal main menu.
            App.NavModal = mainMenu;
            Navigation.PushModalAsync(mainMenu);
        }
        else
            Navigation.PushModalAsync(new NavigationPage(new MainPage()));
    }

	void SubscribeToPushNotificationAlerts()
	{
		MessagingCenter.Subscribe<App, string>(this, "PushNote", async (sender, arg) =>
		{
			// An empty message raises no alert.
			if (arg == "") return;

			await DisplayAlert("Notification", arg, "OK");
		});
	}

	public void RunDownloadTask(ThemeSetting themeSettings)
	{
		// The download runs on a pool thread, and the caller does not wait for it.
		Task.Run(() => {
			DownloadAllImagesTask(themeSettings);
		});
	}
	public void ShowAppDisabledPage()
	{
		lblMain.Text = Settings.CompanyName + " no longer uses the mobile booking application services. \n\n If you would like to be able to use this service again, please contact " + Settings.CompanyName + " and express your desire to use this app again!";
		loadingPanel.IsRunning = false;
	}
	async Task DownloadAllImagesTask(ThemeSetting themeSettings)
	{
		await WebRequests.DownloadAllCustomImages();
		// The pack id falls back to 1 when settings are missing or the id is 0, so an id of 0 is
		// stored as 1 and an id of 7 as 7.
		themeSettings.LastCustomImagePackId = Settings.SVSettings == null || Settings.SVSettings.CustomImagePackId == 0 ? 1 : Settings.SVSettings.CustomImagePackId;
		await new Database().UpdateThemeInfo(themeSettings);
		// This method runs off the UI thread, so the navigation is dispatched back to it.
		await Application.Current.Dispatcher.DispatchAsync(() =>
		{
			var mainMenu = new NavigationPage(new MainMenu(this));
			App.NavModal = mainMenu;
			Navigation.PushModalAsync(mainMenu);
		});
    }

    /// <summary>
    /// Applies the same routing as OpenMainMenu but leaves the timer untouched.
    /// </summary>
    private void Button_Clicked(object sender, EventArgs e)
    {
        if (CustomSysaNix.CustomSysaNixId > 0)
        {
            Settings.SVSiteId = CustomSysaNix.CustomSysaNixId.ToString();
            var mainMenu = new NavigationPage(new MainMenu(this));
            App.NavModal = mainMenu;
            Navigation.PushModalAsync(mainMenu);
        }
        else
            Navigation.PushModalAsync(new NavigationPage(new MainPage()));
    }
}
