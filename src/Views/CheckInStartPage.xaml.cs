/*
 * Asks for today's appointments once, when the page is built, and shows the check-in choices only
 * if at least one exists; confirming presence opens ProfileDetails, while declining shows an alert
 * and closes the page.
 */
namespace QuadaLix;

public partial class CheckInStartPage : ContentPage
{
    public CheckInStartPage()
    {
        InitializeComponent();
        Title = "Check In";

        // Called from the constructor, so the check does not repeat when the page reappears.
        GetAppointments();
    }

    async void GetAppointments()
    {
        try
        {
            loadingPanel.IsRunning = true;
            var results = await WebRequests.GetTodaysAppointments();

            stackButtons.IsVisible = (results.Count > 0);
            lblAppointments.IsVisible = (results.Count > 0);
            lblNoAppointments.IsVisible = (results.Count == 0);
        }
        finally
        {
            // The spinner stops even if the request throws.
            loadingPanel.IsRunning = false;
        }
    }

    private async void HereGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ProfileDetails(false));
    }

    private async void NotHereGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        await DisplayAlert("Information", "Please wait to use this option until you are in our establishment", "OK");
        await Navigation.PopAsync();
    }
}
