/*
 * Shows the selected appointment's details for confirmation, then books it when continue is
 * pressed. Success pushes AppointmentComplete with the returned message, and failure shows that
 * message in an alert. The loading indicator stops in the finally block even if the booking call
 * throws.
 */
namespace QuadaLix;

public partial class AppointmentConfirm : ContentPage
{
    AppointmentRecord SelectedTime;

    public AppointmentConfirm( AppointmentRecord selectedTime)
	{
		InitializeComponent();

        Title        = "Confirm Appointment";
        SelectedTime = selectedTime;


        if (Settings.SVSettings.Color1.Trim() != "")
        {
            btnContinue.BackgroundColor = Color.FromHex(Settings.SVSettings.Color1);
        }

        if (Settings.SVSettings.ColorButtonText.Trim() != "")
        {
            btnContinue.TextColor = Color.FromHex(Settings.SVSettings.ColorButtonText);
        }

        lblDate.Text      = SelectedTime.DateTimeString;
        lblLocation.Text  = selectedTime.Location;
        lblProvider.Text  = SelectedTime.Employee;
        lblService.Text   = SelectedTime.Service;

        // The location row appears only when more than one salon location exists, so a single
        // location hides it.
        layoutLocation.IsVisible = Settings.salonLocations.Count > 1;
    }

    private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {

    }

    private async void btnContinue_Clicked(object sender, EventArgs e)
    {
        try
        {
            loadingPanel.IsRunning = true;

            string bookingMessage = "";
            TaskReturn rtn = await WebRequests.AttemptBookAppointment(SelectedTime);

            // A null result does nothing: no alert and no navigation.
            if (rtn != null)
            {
                // ErrorMessage carries the text for both outcomes, either the completion page
                // message or the alert text.
                bool bookingSuccess = (bool)rtn.TaskObject;
                bookingMessage = rtn.ErrorMessage;

                // Only a successful booking with a last-minute record whose id is positive updates
                // that record with 1; a null record skips it.
                if ((SelectedTime.LastMinuteRecord != null && SelectedTime.LastMinuteRecord.LastMinuteId > 0) && bookingSuccess)
                {
                    WebRequests.UpdateLastMinuteAppointment(SelectedTime.LastMinuteRecord.LastMinuteId, 1);
                }

                if ( bookingSuccess )
                {
                    await Navigation.PushAsync(new AppointmentComplete(bookingMessage));
                }
                else
                {
                    await DisplayAlert("Alert", bookingMessage, "OK");
                }
            }
        }

        finally
        {
            loadingPanel.IsRunning = false;
        }
    }
}
