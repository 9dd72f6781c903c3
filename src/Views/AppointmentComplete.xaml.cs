/*
 * Shows the final booking screen with no back button and button colors taken from settings when
 * set. Tapping the gesture target or the done button pops back to the navigation root.
 */
namespace QuadaLix;

public partial class AppointmentComplete : ContentPage
{
    public AppointmentComplete(string bookingMessage)
	{
		InitializeComponent();

        Title        = "Booking Complete";
        NavigationPage.SetHasBackButton(this, false);

        if (Settings.SVSettings.Color1.Trim() != "")
        {
            btnDone.BackgroundColor = Color.FromHex(Settings.SVSettings.Color1);
        }

        if (Settings.SVSettings.ColorButtonText.Trim() != "")
        {
            btnDone.TextColor = Color.FromHex(Settings.SVSettings.ColorButtonText);
        }

        // An empty message leaves the label's existing text in place.
        if (bookingMessage != "")
        {
            lblBookingMessage.Text = bookingMessage;
        }
    }

    private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {

        await Navigation.PopToRootAsync();
    }

    private async void btnDone_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopToRootAsync();
    }
}
