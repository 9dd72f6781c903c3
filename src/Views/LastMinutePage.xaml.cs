/*
 * Shows a list of last-minute appointments and hands the tapped one back to the AppointmentBook
 * page that opened it.
 */
namespace QuadaLix;

public partial class LastMinutePage : ContentPage
{
    List<LastMinuteAppointment> appointments;
    AppointmentBook ParentPage;
    

    public LastMinutePage(AppointmentBook parent, List<LastMinuteAppointment> lastMinuteAppointments)
    {
        InitializeComponent();
        Title = "Last Minute Appointments";
		appointments = lastMinuteAppointments;
		ParentPage = parent;
		ListView.ItemsSource = appointments;
	}

	private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
	{
		if (e.SelectedItem != null)
		{
			// This page is popped first, so the parent's booking attempt runs once the parent is
			// back on top.
			await Navigation.PopAsync(true);
			ParentPage.TryBookingLastMinute((LastMinuteAppointment)e.SelectedItem);
		}
	}
}
