/*
 * Collects an email and password, sends them to Settings.AttemptLogin, and on success closes
 * itself and opens a new page of the type given at construction through the main menu page. The
 * tap-gesture and button-click handlers both check for blank fields before calling LoginNow, which
 * checks again. Button colors come from Settings.SVSettings where those values are not blank, and
 * separate handlers open the sign-up and forgot-password pages.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace QuadaLix
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoginPage : ContentPage
	{
		MainMenu MainMenuPage = null;
		/// <summary>
		/// Created with Activator.CreateInstance after a successful login, so it needs a
		/// parameterless constructor, and it is pushed as a ContentPage.
		/// </summary>
		Type RedirectPageType = null;

		public LoginPage(MainMenu mainMenuPage, Type redirectPageType)
		{
			InitializeComponent();
			Title = "Login";
			MainMenuPage = mainMenuPage;
			RedirectPageType = redirectPageType;

			// A blank color value keeps the button's XAML default; ColorButtonText sets the text
			// color of both buttons.
			if (Settings.SVSettings.Color1.Trim() != "")
			{
				loginButton.BackgroundColor = Color.FromHex(Settings.SVSettings.Color1);
			}
			if (Settings.SVSettings.ColorButtonText.Trim() != "")
			{
				loginButton.TextColor = Color.FromHex(Settings.SVSettings.ColorButtonText);
			}

			if (Settings.SVSettings.Color2.Trim() != "")
			{
				forgotButton.BackgroundColor = Color.FromHex(Settings.SVSettings.Color2);
			}
			if (Settings.SVSettings.ColorButtonText.Trim() != "")
			{
				forgotButton.TextColor = Color.FromHex(Settings.SVSettings.ColorButtonText);
			}
		}

		void SignUpGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			Navigation.PushAsync(new SignupPage(this));
		}

		async void ForgotPWGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new ForgotPasswordPage());
		}

		async void LoginGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			if (edtEmail.Text.Trim() == "" || edtPassword.Text.Trim() == "")
			{
				await DisplayAlert("Alert", "Login information missing. Please fill out all required fields.", "OK");
				return;
			}

			await LoginNow(edtEmail.Text.Trim(), edtPassword.Text.Trim());
		}

		/// <summary>
		/// Returns false only when a field is blank; after an attempt it returns true whether the
		/// login succeeded or an error message was shown.
		/// </summary>
		public async Task<bool> LoginNow(string username, string password)
		{
			if (username.Trim() == "" || password.Trim() == "")
			{
				await DisplayAlert("Alert", "Login information missing. Please fill out all required fields.", "OK");
				return false;
			}

			try
			{
				loadingPanel.IsRunning = true;
				// The username is trimmed and lower-cased, the password only trimmed.
				var result = await Settings.AttemptLogin(this, username.Trim().ToLower(), password.Trim());

				// An empty result means success; any other text is shown to the user as the reason
				// for failure.
				if (result == "")
				{
					// The login page is popped before the redirect page is pushed, so going back
					// from that page does not return to the login form.
					await Navigation.PopAsync();
					var o = Activator.CreateInstance(RedirectPageType);
					MainMenuPage.PushTo(o as ContentPage);
				}
				else
					await DisplayAlert("Alert", result, "OK");
			}
			finally
			{
				// Stops the spinner even when AttemptLogin throws, and the exception still
				// propagates to the caller.
				loadingPanel.IsRunning = false;
			}

			return true;
		}

		private async void loginButton_Clicked(object sender, EventArgs e)
		{
			if (edtEmail.Text.Trim() == "" || edtPassword.Text.Trim() == "")
			{
				await DisplayAlert("Alert", "Login information missing. Please fill out all required fields.", "OK");
				return;
			}

			await LoginNow(edtEmail.Text.Trim(), edtPassword.Text.Trim());
		}

		private async void forgotButton_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new ForgotPasswordPage());
		}
	}
}
