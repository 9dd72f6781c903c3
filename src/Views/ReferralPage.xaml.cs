/*
 * A referral form page that tints its Continue button from configured colors, then on click
 * validates the first name and email, sends the trimmed fields to WebRequests.StoreReferralData
 * and reports the outcome in an alert. The loading indicator is stopped in a finally block even if
 * the request throws.
 */
using static QuadaLix.Settings;
using Microsoft.Maui.Graphics;


namespace QuadaLix;

public partial class ReferralPage : ContentPage
{
	public ReferralPage()
	{
		InitializeComponent();
		Title = "Referrals";
        // Blank color settings are skipped, so the button keeps its XAML default.
        if (SVSettings.Color1.Trim() != "")
        {
            btnContinue.BackgroundColor = Color.FromHex(SVSettings.Color1);
        }
        if (SVSettings.ColorButtonText.Trim() != "")
        {
            btnContinue.TextColor = Color.FromHex(SVSettings.ColorButtonText);
        }
    }
    async void btnContinue_Clicked(System.Object sender, System.EventArgs e)
    {
        if (string.IsNullOrEmpty(edtFirst.Text))
        {
            await DisplayAlert("Problem Saving", "Please enter a first name.", "OK");
            return;
        }
        // The only email format check is that the text contains an "@", so "a@b" passes.
        if (string.IsNullOrEmpty(edtEmail.Text) || !edtEmail.Text.Contains("@"))
        {
            await DisplayAlert("Problem Saving", "Please enter an email address.", "OK");
            return;
        }
        try
        {
            loadingPanel.IsRunning = true;
            string msg = "";
            TaskReturn result = await WebRequests.StoreReferralData(edtFirst.Text.Trim(), edtLast.Text.Trim(), edtPhone.Text.Trim(), edtEmail.Text.Trim(), edtCustomMessage.Text.Trim());
            // A null result ends the handler without any alert.
            if (result != null)
            {
                var referralStored = (bool)result.TaskObject;
                msg = result.ErrorMessage;
                // On success the name, phone and email fields are cleared, and any returned
                // message is appended to the thank-you text.
                if (referralStored)
                {
                    edtEmail.Text = "";
                    edtFirst.Text = "";
                    edtLast.Text = "";
                    edtPhone.Text = "";
                    await DisplayAlert("Thank You", "We have received your referral. " + msg, "OK");
                }
                else
                {
                    // An empty message falls back to a generic failure text.
                    if (msg == "")
                    {
                        await DisplayAlert("Alert", "Could not send referral.", "OK");
                    }
                    else
                    {
                        await DisplayAlert("Alert", msg, "OK");
                    }
                }
            }
        }
        finally
        {
            loadingPanel.IsRunning = false;
        }
    }
}
