/*
 * Collects a location, service, employee and date into one AppointmentRecord, then asks the web
 * service for open times and opens either the time-selection page or, for a last-minute offer, the
 * confirmation page. The list pages it opens are handed this page, and the public Set methods
 * write a choice into the record and onto the matching button. LastMinutePage is handed this page,
 * and TryBookingLastMinute fills every field from an offer and starts booking at once. The
 * apptDetails record is shared by every handler, and StartBookingProcess can swap it for a record
 * returned by the server.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.Xaml;
using System.Threading.Tasks;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace QuadaLix
{
    public partial class AppointmentBook : ContentPage
    {
        /// <summary>
        /// The record being filled in. StartBookingProcess may swap it for the matching server
        /// slot, so later edits go to that object.
        /// </summary>
        AppointmentRecord apptDetails;
        /// <summary>
        /// OnAppearing runs again each time a pushed page is popped, so this flag keeps the
        /// last-minute prompt to the first appearance only.
        /// </summary>
        bool alreadyCheckedLastMinute = false;

        public AppointmentBook()
        {
            InitializeComponent();

            this.Title = "New Appointment";

            apptDetails = new AppointmentRecord();

            // With a single location there is nothing to choose, so the location button and its
            // label stay hidden and the current location is used.
            buttonLocation.IsVisible = Settings.salonLocations.Count > 1;
            lblLocationLabel.IsVisible = Settings.salonLocations.Count > 1;

            // If no location matches this Gid, Location stays unset and the button keeps the text
            // it was given in the XAML.
            apptDetails.LocationGid = Settings.GetCurrentLocationGid();
            foreach (LocationRecord lr in Settings.salonLocations)
            {
                if (lr.Gid == apptDetails.LocationGid)
                {
                    apptDetails.Location = lr.Address;
                    buttonLocation.Text = lr.Address;
                    break;
                }
            }

            // Defaults to tomorrow. StartDate uses the fixed yyyy-MM-dd form sent to the web
            // requests, while the label uses the culture's short date pattern "d".
            apptDetails.StartDate = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
            lblDate.Text = DateTime.Now.AddDays(1).ToString("d");
            picker.Date = DateTime.Now.AddDays(1);

            // Theme colours are applied only when the setting is non-blank, so an empty setting
            // never reaches Color.FromHex.
            if (Settings.SVSettings.Color1.Trim() != "")
            {
                buttonLocation.BackgroundColor = Color.FromHex(Settings.SVSettings.Color1);
                btnService.BorderColor = Color.FromHex(Settings.SVSettings.Color1);
                btnEmployee.BorderColor = Color.FromHex(Settings.SVSettings.Color1);
                btnContinue.BackgroundColor = Color.FromHex(Settings.SVSettings.Color1);
            }
            if (Settings.SVSettings.ColorButtonText.Trim() != "")
            {
                buttonLocation.TextColor = Color.FromHex(Settings.SVSettings.ColorButtonText);
                btnContinue.TextColor = Color.FromHex(Settings.SVSettings.ColorButtonText);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The flag is set below even when the feature is off, so turning it on later does not
            // trigger the prompt on this page instance.
            if(!alreadyCheckedLastMinute && Settings.SVSettings.EnableLastMinuteAppointments)
            {
                AskForLastMinuteAppointments();
            }

            alreadyCheckedLastMinute = true;
        }

        async void AskForLastMinuteAppointments()
        {
            // A null result skips the prompt silently. Otherwise TaskObject is cast to the offer
            // list.
            TaskReturn tr = await WebRequests.GetLastMinuteAppointments(Settings.GetCurrentLocationGid());
            if(tr != null)
            {
                List<LastMinuteAppointment> lastMinuteAppointments = (List<LastMinuteAppointment>)tr.TaskObject;
                if(lastMinuteAppointments.Count > 0)
                {
                    if(await DisplayAlert("Last Minute Appointments", "We have some upcoming last minute appointments you may receive a discount on. Would you like to see them?", "Yes", "No"))
                    {
                        await Navigation.PushAsync(new LastMinutePage(this, lastMinuteAppointments));
                    }
                }
            }
        }

        /// <summary>
        /// Copies every choice from the offer and stores the full date-time in both StartDate and
        /// StartTime. Setting LastMinuteRecord sends StartBookingProcess down its last-minute
        /// branch.
        /// </summary>
        public async void TryBookingLastMinute(LastMinuteAppointment lastMinute)
        {
            apptDetails.LocationGid = lastMinute.LocationId;
            apptDetails.Location = lastMinute.LocationDesc;
            apptDetails.ServiceGid = lastMinute.ServiceId;
            apptDetails.Service = lastMinute.ServiceDesc;
            apptDetails.EmpGid = lastMinute.EmployeeId;
            apptDetails.Employee = lastMinute.EmployeeDesc;
            apptDetails.StartDate = lastMinute.ApptTime.ToString("yyyy-MM-dd HH:mm:ss");
            apptDetails.StartTime = lastMinute.ApptTime.ToString("yyyy-MM-dd HH:mm:ss");
            buttonLocation.Text = apptDetails.Location;
            btnService.Text = apptDetails.Service;
            btnEmployee.Text = apptDetails.Employee;
            lblDate.Text = apptDetails.DateValue.ToString("d");

            apptDetails.LastMinuteRecord = lastMinute;

            await StartBookingProcess();
        }

        public void SetLocation(string id, string description)
        {
            this.apptDetails.Location = description;
            this.apptDetails.LocationGid = id;
            buttonLocation.Text = description;
        }

        public void SetService(string id, string description)
        {
            this.apptDetails.Service = description;
            this.apptDetails.ServiceGid = id;
            btnService.Text = description;
        }

        /// <summary>
        /// Keeps StartDate in yyyy-MM-dd form, matching the constructor's default.
        /// </summary>
        private void picker_DateSelected(object sender, DateChangedEventArgs e)
        {
            this.apptDetails.StartDate = picker.Date.ToString("yyyy-MM-dd");
            lblDate.Text = picker.Date.ToString("d");
        }

        public void SetEmployee(string id, string description)
        {
            this.apptDetails.Employee = description;
            this.apptDetails.EmpGid = id;
            btnEmployee.Text = description;
        }

        private async void PastGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AppointmentsPast());
        }

        private async void FutureGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AppointmentsFuture());
        }

        private void DateGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Seeds the picker from the stored StartDate before showing it. This parses either the
            // date-only form or the date-time form left by a last-minute offer.
            picker.Date = DateTime.Parse(apptDetails.StartDate);
            picker.IsVisible = true;
            picker.Focus();
        }

        private async void ServiceGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ServiceList(this, PageType.AppointmentBook));
        }

        private async void EmployeeGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new EmployeeList(apptDetails, this, PageType.AppointmentBook));
        }

        /// <summary>
        /// Checks date, location, service and employee in that order and alerts on the first one
        /// missing. It returns false only for a missing field, and true even when no booking page
        /// was opened.
        /// </summary>
        private async Task<bool> StartBookingProcess()
        {
            if (string.IsNullOrEmpty(apptDetails.StartDate))
            {
                await DisplayAlert("Alert", "Please select a date.", "OK");
                return false;
            }
            else if (string.IsNullOrEmpty(apptDetails.LocationGid))
            {
                await DisplayAlert("Alert", "Please select a location.", "OK");
                return false;
            }
            else if (string.IsNullOrEmpty(apptDetails.ServiceGid))
            {
                await DisplayAlert("Alert", "Please select a service.", "OK");
                return false;
            }
            else if (string.IsNullOrEmpty(apptDetails.EmpGid))
            {
                await DisplayAlert("Alert", "Please select an employee.", "OK");
                return false;
            }

            try
            {
                // The spinner is cleared in the finally block, so it stops even if a request
                // throws.
                loadingPanel.IsRunning = true;

                AppointmentRecord lastMinuteApptToBook = null;

                List<AppointmentRecord> listApptRecords = await WebRequests.GetAvailableTimes(apptDetails.StartDate, apptDetails.LocationGid, apptDetails.EmpGid, apptDetails.ServiceGid, apptDetails.Location);

                //iterate through time slots to find the one matching last minute time to book
                if (apptDetails.LastMinuteRecord != null)
                {
                    for(int i = 0; i < listApptRecords.Count; i++)
                    {
                        // Builds a date-time from the slot's StartDate day plus its StartTime
                        // clock time and compares it to the offer to the second. For example, a
                        // slot on the offer's day with StartTime 14:30 gives 14:30:00 on that day,
                        // which matches only an offer at exactly 14:30:00.
                        if(apptDetails.LastMinuteRecord.ApptTime == DateTime.Parse(DateTime.Parse(listApptRecords[i].StartDate).ToString("yyyy-MM-dd") + " " + DateTime.Parse(listApptRecords[i].StartTime).ToString("HH:mm:ss")))
                        {
                            lastMinuteApptToBook = listApptRecords[i];
                            lastMinuteApptToBook.LastMinuteRecord = apptDetails.LastMinuteRecord;
                            // From here on the page works with the server's slot record, which
                            // carries the offer along.
                            apptDetails = lastMinuteApptToBook;
                            break;
                        }
                    }

                    // No slot matched, so the offer is marked through UpdateLastMinuteAppointment.
                    // The page does not await this call.
                    if(lastMinuteApptToBook == null)
                    {
                        //void the last minute booking because it's not available anymore
                        WebRequests.UpdateLastMinuteAppointment(apptDetails.LastMinuteRecord.LastMinuteId, 0);
                    }
                }

                // A last-minute attempt never falls through to the regular time list. It either
                // confirms the matched slot or reports that the offer is gone.
                if (apptDetails.LastMinuteRecord != null)
                {
                    if (lastMinuteApptToBook != null)
                    {
                        await Navigation.PushAsync(new AppointmentConfirm(apptDetails));
                        return true;
                    }
                    else
                    {
                        // Clearing the offer means the next Continue press takes the regular path,
                        // using the choices already filled in from the offer.
                        apptDetails.LastMinuteRecord = null;
                        await DisplayAlert("Alert", "That last minute appointment is no longer available. Press continue to view other available times on that date.", "OK");
                        return true;
                    }
                }
                
                if (listApptRecords.Count > 0)
                {
                    bool okay = true;
                    // Only the first returned record is checked. If its date is on or after the
                    // day after the selected date, nothing was free on the chosen day. For
                    // example, choosing day D and getting a first slot on D+2 asks the user before
                    // showing D+2's times.
                    DateTime firstAvailableDate = DateTime.Parse(listApptRecords[0].StartDate);
                    if (firstAvailableDate >= DateTime.Parse(apptDetails.StartDate).AddDays(1))
                    {
                        okay = await DisplayAlert("Alert", "There were no available times on the date selected. We can fit your appointment on " + firstAvailableDate.ToString("d") + ". Would you like to see the available times on this date?", "Yes", "No");
                    }

                    // okay stays true when times exist on the selected day, so the list opens
                    // without asking.
                    if (okay)
                    {
                        await Navigation.PushAsync(new AppointmentSelectTime(listApptRecords));
                    }
                }
                else
                {
                    // An empty list means no times were returned for these choices at all.
                    await DisplayAlert("Alert", "There are no available appointments on the selected day. Please call us to make your appointment or choose different options.", "OK");
                }
            }
            finally
            {
                loadingPanel.IsRunning = false;
            }

            return true;
        }

        async void buttonLocation_Clicked(System.Object sender, System.EventArgs e)
        {
            // LocationList is given this page and PageType.AppointmentBook.
            await Navigation.PushAsync(new LocationList(this, PageType.AppointmentBook));
        }

        async void btnContinue_Clicked(System.Object sender, System.EventArgs e)
        {
            // The bool result is ignored, because the alerts have already told the user what is
            // missing.
            await StartBookingProcess();
        }

        void btnDate_Clicked(System.Object sender, System.EventArgs e)
        {
            // Same as the date gesture handler: seed the picker from StartDate, show it and focus
            // it.
            picker.Date = DateTime.Parse(apptDetails.StartDate);
            picker.IsVisible = true;
            picker.Focus();
        }

        async void btnService_Clicked(System.Object sender, System.EventArgs e)
        {
            // Same navigation as the service gesture handler.
            await Navigation.PushAsync(new ServiceList(this, PageType.AppointmentBook));
        }

        async void btnEmployee_Clicked(System.Object sender, System.EventArgs e)
        {
            // EmployeeList receives the current record along with this page, like the gesture
            // handler.
            await Navigation.PushAsync(new EmployeeList(apptDetails, this, PageType.AppointmentBook));
        }
    }
}
