/*
 * Collects a credit card for an appointment booking, checks the entered fields, and sends the card
 * to the server. On success it opens the appointment confirmation page and records in Settings
 * that a card has been added. The constructor fills the month and year pickers and applies message
 * text and colors from Settings. OnAppearing removes this page once that flag is set, so coming
 * back from the confirmation page skips past it.
 */
using System;
using System.Collections.Generic;
using System.Net;
namespace QuadaLix;

public partial class AppointmentCreditCard : ContentPage
{
	/// <summary>
	/// The appointment is kept only to pass on to AppointmentConfirm after the card is saved.
	/// </summary>
	AppointmentRecord SelectedTime=null;
	public AppointmentCreditCard(AppointmentRecord selectedTime)
	{
		InitializeComponent();
        Title = "Credit Card Required";
        SelectedTime = selectedTime;
        // The default label text stays unless the setting has text, which is stored URL-encoded.
        if (Settings.SVSettings.RequireCCText != "")
        {
            lblCCRequiredMessage.Text = WebUtility.UrlDecode(Settings.SVSettings.RequireCCText);
        }
        // Each Id is a two-digit month that is parsed to an int later, so "01" is sent to the
        // server as "1".
        List<PickerRecord> list = new List<PickerRecord>();
        list.Add(new PickerRecord("01", "01 - January"));
        list.Add(new PickerRecord("02", "02 - February"));
        list.Add(new PickerRecord("03", "03 - March"));
        list.Add(new PickerRecord("04", "04 - April"));
        list.Add(new PickerRecord("05", "05 - May"));
        list.Add(new PickerRecord("06", "06 - June"));
        list.Add(new PickerRecord("07", "07 - July"));
        list.Add(new PickerRecord("08", "08 - August"));
        list.Add(new PickerRecord("09", "09 - September"));
        list.Add(new PickerRecord("10", "10 - October"));
        list.Add(new PickerRecord("11", "11 - November"));
        list.Add(new PickerRecord("12", "12 - December"));
        pickerMM.ItemsSource = list;
        List<PickerRecord> list2 = new List<PickerRecord>();
        // Offers the current year and the eleven years after it, using the year as both Id and
        // label.
        for (int i = 0; i < 12; i++)
        {
            list2.Add(new PickerRecord(DateTime.Now.AddYears(i).Year.ToString(), DateTime.Now.AddYears(i).Year.ToString()));
        }
        pickerYY.ItemsSource = list2;
        // Custom colors are applied only when the setting is not blank after trimming.
        if (Settings.SVSettings.Color1.Trim() != "")
        {
            btnContinue.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(Settings.SVSettings.Color1);
        }
        if (Settings.SVSettings.ColorButtonText.Trim() != "")
        {
            btnContinue.TextColor = Microsoft.Maui.Graphics.Color.FromHex(Settings.SVSettings.ColorButtonText);
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The flag is set only after a successful save, so this page is never popped on its first
        // appearance.
        if (Settings.CreditCardAddedThisSession)
        {
            Navigation.PopAsync();
        }
    }

    private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
    }

    private async void btnContinue_Clicked(object sender, EventArgs e)
    {
        int mmInt = 0;
        int yyInt = 0;
        // The checks run in order, and the first one that fails shows an alert and ends the
        // handler. The card number must be at least 10 characters after trimming.
        if (edtCCNumber.Text.Trim().Length < 10)
        {
            await DisplayAlert("Alert", "Enter a credit card number", "OK");
        }
        else if (pickerMM.SelectedItem == null || !int.TryParse(((PickerRecord)(pickerMM.SelectedItem)).Id, out mmInt))
        {
            await DisplayAlert("Alert", "Enter a month", "OK");
        }
        else if (pickerYY.SelectedItem == null || !int.TryParse(((PickerRecord)(pickerYY.SelectedItem)).Id, out yyInt))
        {
            await DisplayAlert("Alert", "Enter a year", "OK");
        }
        else if (string.IsNullOrEmpty(edtPostal.Text))
        {
            await DisplayAlert("Alert", "Enter postal code", "OK");
        }
        else if (string.IsNullOrEmpty(edtNameOnCard.Text.Trim()))
        {
            await DisplayAlert("Alert", "Enter name on card", "OK");
        }
        else
        {
            try
            {
                loadingPanel.IsRunning = true;
                string resMsg = "";
                // Passes the client's existing card record id, so the server call can either add
                // or update the card.
                TaskReturn result = await WebRequests.AddOrUpdateCCOnFile(Settings.loggedInClient.CCRecordGid, edtCCNumber.Text.Trim(), mmInt.ToString(), yyInt.ToString(), edtPostal.Text.Trim(), edtNameOnCard.Text.Trim());
                if (result == null)
                {
                    // A null result ends the handler without any alert, but the finally block
                    // still stops the spinner.
                    return;
                }
                else
                {
                    bool cardAdded = (bool)result.TaskObject;
                    resMsg = result.ErrorMessage;
                    if (cardAdded==true)
                    {
                        // The page is pushed before the flags are cleared. Setting
                        // CreditCardAddedThisSession makes this page pop itself when the user
                        // navigates back to it.
                        await Navigation.PushAsync(new AppointmentConfirm(SelectedTime));
                        Settings.SVSettings.RequireCCOnFile = false;
                        Settings.loggedInClient.CCRequired = false;
                        Settings.CreditCardAddedThisSession = true;
                    }
                    else if (resMsg!="")
                    {
                        await DisplayAlert("Alert", resMsg, "OK");
                    }
                    else
                    {
                        await DisplayAlert("Alert", "There was an issue storing your card on file.", "OK");
                    }
                }
            }
            finally
            {
                // The spinner stops on every exit, even when an exception is thrown.
                loadingPanel.IsRunning = false;
            }
        }
    }
}
