/*
 * Shows the logged-in client's details bound to the page, then either saves them or, in check-in
 * mode, saves them and records a check-in through WebRequests. The constructors bind
 * Settings.loggedInClient before building the UI, apply optional colours from Settings.SVSettings,
 * and choose which buttons, title and labels appear. Save clicks and taps all run SaveChanges. The
 * delete button asks for confirmation before DeleteAccount removes the account on the server,
 * clears stored login data and returns to the root page. Both async workflows start loadingPanel
 * and stop it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace QuadaLix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileDetails : ContentPage
    {
        /// <summary>
        /// Typed view of the page's BindingContext. The getter's cast throws if the context holds
        /// something other than a ClientRecord, and the setter raises a change notification so
        /// bindings on Model refresh.
        /// </summary>
        public ClientRecord Model
        {
            get { return (ClientRecord)BindingContext; }
            set
            {
                BindingContext = value;
                OnPropertyChanged("Model");
            }
        }

        /// <summary>
        /// True means plain profile editing and false switches the page to client check-in; the
        /// parameterless constructor keeps the default of true.
        /// </summary>
        private bool IsOnlyUpdatingClientDetails = true;
       List<AppointmentRecord> AppointmentList;
        Database database;

        public ProfileDetails()
        {
            // Bound before InitializeComponent so the XAML bindings resolve against the client as
            // soon as the controls are created.
            Model = Settings.loggedInClient;

            InitializeComponent();
            Title = "Your Details";
            btnSave.Text = "Update";
            btnDelete.IsVisible = true;
            btnSave.IsVisible = false;

            // Blank or whitespace-only colour settings are skipped, leaving the button colours set
            // in the XAML.
            if (Settings.SVSettings.Color1.Trim() != "")
            {
                btnSave.BackgroundColor = Color.FromHex(Settings.SVSettings.Color1);
                btnDelete.BackgroundColor = Color.FromHex(Settings.SVSettings.Color1);
            }

            if (Settings.SVSettings.ColorButtonText.Trim() != "")
            {
                btnSave.TextColor = Color.FromHex(Settings.SVSettings.ColorButtonText);
                btnDelete.TextColor = Color.FromHex(Settings.SVSettings.ColorButtonText);
            }


        }

        /// <summary>
        /// Lets the caller pick the mode; with false, delete is hidden and the save button becomes
        /// "Check In".
        /// </summary>
        public ProfileDetails(bool isOnlyUpdatingClientDetails)
        {
            Model = Settings.loggedInClient;

            InitializeComponent();

            IsOnlyUpdatingClientDetails = isOnlyUpdatingClientDetails;
            if (Settings.SVSettings.Color1.Trim() != "")
            {
                btnSave.BackgroundColor = Color.FromHex(Settings.SVSettings.Color1);
            }

            if (Settings.SVSettings.ColorButtonText.Trim() != "")
            {
                btnDelete.TextColor = Color.FromHex(Settings.SVSettings.ColorButtonText);
            }

                if (IsOnlyUpdatingClientDetails)
            {
                btnDelete.IsVisible = true;
                btnSave.IsVisible = false;
                Title = "Your Details";
                btnSave.Text = "Update";
            }
            else
            {
                btnDelete.IsVisible = false;
                btnSave.IsVisible = true;
                Title = "Client Check In";
                btnSave.Text = "Check In";
            }
            
        }

        private void menuSave_Clicked(object sender, EventArgs e)
        {
            SaveChanges();
        }

        private void btnSave_Clicked(object sender, EventArgs e)
        {
            SaveChanges();
        }

        async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            SaveChanges();
        }

        async void TapGestureRecognizerDelete_Tapped(System.Object sender, System.EventArgs e)
        {
        }

        async void btnDelete_Clicked(object sender, EventArgs e)
        {
            // Deletion goes ahead only on "Yes"; "No" leaves the account and local data untouched.
            var confirm = await DisplayAlert("Confirm", "This will permanently remove your account from this app. This cannot be undone. Are you sure?", "Yes", "No");
            if (confirm)
            {
                DeleteAccount();
            }
        }

        async void DeleteAccount()
        {
            try
            {
                this.loadingPanel.IsRunning = true;
                bool callSucceeded = await WebRequests.DeleteClientAccount();

                // Local state is cleared only after the server reports success; otherwise the
                // client stays logged in and is asked to call.
                if (callSucceeded)
                {
                    database = new Database();
                    try
                    {
                        database.ClearLoginDetails();
                        Settings.loggedInClient = null;
                        
                        // When CustomSysaNix.CustomSysaNixId is 0, the salon settings and
                        // locations are also cleared, and the site id is reset to "0" rather than
                        // null.
                        if (CustomSysaNix.CustomSysaNixId == 0)
                        {
                            Settings.SVSettings = null;
                            Settings.salonLocations = null;
                            Settings.SVSiteId = "0";
                        }
                    }
                    finally
                    {
                        // Placed in finally so navigation back to the root page happens even if
                        // clearing the local data throws.
                        await Navigation.PopToRootAsync();
                        await DisplayAlert("Info", "Your account has been removed.", "OK");
                    }
                    
                }
                else
                {
                    await DisplayAlert("Information", "There was a problem removing your account. Please call us to remove your account.", "OK");
                }
                
            }
            finally { this.loadingPanel.IsRunning = false; }
        }

        async void SaveChanges()
        {
            // Both messages are chosen up front from the mode, so one flow serves both profile
            // updates and check-ins.
            string successMessage = IsOnlyUpdatingClientDetails ? "Thank you for updating your information." : "You have been checked in. Thank you.";
            string failMessage = IsOnlyUpdatingClientDetails ? "There was a problem updating your information. Please contact us for help with this." : "Could not check in. Please speak to the front desk to check in.";
            try
            {
                this.loadingPanel.IsRunning = true;
                bool callSucceeded = await WebRequests.SaveClientInfo();

                // In check-in mode the save result is overwritten, so the outcome shown depends
                // only on UpdateCheckInStatus, which is called whether or not the save succeeded.
                if (!IsOnlyUpdatingClientDetails)
                {
                    callSucceeded = await WebRequests.UpdateCheckInStatus();
                }

                // The success alert is awaited before navigating, so the page closes only after
                // the user dismisses it; on failure the page stays open.
                if (callSucceeded)
                {
                    await DisplayAlert("Success", successMessage, "OK");
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    await DisplayAlert("Information", failMessage, "OK");
                }
            }
            finally { this.loadingPanel.IsRunning = false; }
        }
    }
}
