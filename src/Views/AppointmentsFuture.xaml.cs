/*
 * Lists the client's future appointments and lets the client cancel one by tapping it. The list is
 * reloaded each time the page appears and again after a successful cancel. The two buttons replace
 * this page with the past-appointments page or the booking page.
 */
namespace QuadaLix;

public partial class AppointmentsFuture : ContentPage
{
	public AppointmentsFuture()
	{
		InitializeComponent();
		this.Title = "Future Appointments";
	}
	
	protected override void OnAppearing()
    {
		base.OnAppearing();
		RefreshAppointments();
	}

	async void RefreshAppointments()
	{
		try
		{
			loadingPanel.IsRunning = true;
			var serviceHistory = await WebRequests.GetAppointments(false);

			// An empty result clears the list and tells the client there is nothing scheduled.
			if (serviceHistory.Count > 0)
			{
				ListView.ItemsSource = serviceHistory;
			}
			else
			{
				ListView.ItemsSource = null;
				await DisplayAlert("Information", "You have no future appointments scheduled.", "OK");
			}
		}
        finally
		{
			// Runs even if the fetch throws, so the spinner is never left spinning.
			loadingPanel.IsRunning = false;
		}			
	}

	private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
	{
		if (e.SelectedItem != null)
		{
			if (await DisplayAlert("Confirm", "Cancel this future appointment?", "Yes", "No"))
			{
                try
                {
                    loadingPanel.IsRunning = true;

                    if (await WebRequests.CancelAppointment(((AppointmentRecord)e.SelectedItem).Gid))
                    { 
                        // This call is not awaited, so the reload runs while the alert is shown;
                        // its own finally also stops the spinner.
                        RefreshAppointments();
                        await DisplayAlert("Alert", "Appointment has been cancelled.", "OK");
                    }
                    else
                        await DisplayAlert("Alert", "There was a problem cancelling this appointment. Please contact us to modify this appointment.", "OK");
                }
				finally
				{
					loadingPanel.IsRunning = false;
				}
			}
            // Clearing the selection lets the same row be tapped again; the null selection this
            // raises is ignored by the check above.
            ListView.SelectedItem = null;
		}
	}

	async void btnPast_Clicked(System.Object sender, System.EventArgs e)
	{
		// Popping first replaces this page rather than stacking the new one on top of it.
		await Navigation.PopAsync();
		await Navigation.PushAsync(new AppointmentsPast());
	}

	async void btnNew_Clicked(System.Object sender, System.EventArgs e)
	{
		await Navigation.PopAsync();
		await Navigation.PushAsync(new AppointmentBook());
	}
}
