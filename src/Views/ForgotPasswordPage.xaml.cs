/*
 * Asks for an email address and requests a password email for it, tinting the continue button from
 * configured colors. Success tells the user and pops this page off the navigation stack; failure
 * alerts and keeps the user here.
 */
namespace QuadaLix;

public partial class ForgotPasswordPage : ContentPage
{
	public ForgotPasswordPage()
	{
		InitializeComponent();

        Title = "Forgot Password";

        // Blank or whitespace-only color settings leave the button's default look in place.
        if (Settings.SVSettings.Color1.Trim() != "")
        {
            btnContinue.BackgroundColor = Color.FromHex(Settings.SVSettings.Color1);
        }

        if (Settings.SVSettings.ColorButtonText.Trim() != "")
        {
            btnContinue.TextColor = Color.FromHex(Settings.SVSettings.ColorButtonText);
        }

    }

    private async void btnContinue_Clicked(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(edtEmail.Text))
        {
            await DisplayAlert("Alert", "Please enter your email address.", "OK");
            return;
        }

        try
        {
            loadingPanel.IsRunning = true;

            // The address is trimmed and lowercased before sending, so stray spaces or capitals in
            // the entry do not change what is sent.
            if (await WebRequests.SendForgotPasswordEmail(edtEmail.Text.Trim().ToLower()))
            {
                await DisplayAlert("Alert", "Your password has been sent! " + Environment.NewLine + Environment.NewLine +
                    "Please check your email for your password.", "OK");
                await Navigation.PopAsync();
            }
            else
            {
                await DisplayAlert("Alert", "Could not send password! " + Environment.NewLine + Environment.NewLine +
                    "Please try a different email address or create a new account to continue.", "OK");
            }
        }
        finally
        {
            // Running this in finally stops the spinner even when the request throws.
            loadingPanel.IsRunning = false;
        }
    }
}
