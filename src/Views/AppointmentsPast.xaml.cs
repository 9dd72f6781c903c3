/*
 * Lists past appointments fetched through WebRequests.GetAppointments(true) each time the page
 * appears, with a spinner running during the load; two buttons replace this page with the booking
 * page or the future-appointments page.
 */
namespace QuadaLix;

public partial class AppointmentsPast : ContentPage
{
    public AppointmentsPast()
    {
        InitializeComponent();
        Title = "Past Appointments";
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        GetAppointments();
    }

    async void GetAppointments()
    {
        try
        {
            loadingPanel.IsRunning = true;

            var results = await WebRequests.GetAppointments(true);

            ListView.ItemsSource = results;
        }
        finally
        {
            loadingPanel.IsRunning = false;
        }
    }

    void ListView_ItemSelected(System.Object sender, Microsoft.Maui.Controls.SelectedItemChangedEventArgs e)
    {
        // Clearing the selection at once means a tapped row is not left highlighted.
        ListView.SelectedItem = null;
    }

    private async void btnNew_Clicked(System.Object sender, System.EventArgs e)
    {
        // Popping before pushing replaces this page instead of stacking the new one above it.
        await Navigation.PopAsync();
        await Navigation.PushAsync(new AppointmentBook());
    }

    private async void btnFuture_Clicked(System.Object sender, System.EventArgs e)
    {
        await Navigation.PopAsync();
        await Navigation.PushAsync(new AppointmentsFuture());
    }
}
