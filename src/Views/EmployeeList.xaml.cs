/*
 * Shows the employees who can perform an appointment's service at its location, and hands the
 * chosen one back to the page that opened it. The list is fetched again each time the page
 * appears. When the caller is an appointment book, the selected employee's id and full name go to
 * it, and then this page pops itself. Rows alternate between two background colors using a field
 * that flips as each row's binding context changes.
 */
namespace QuadaLix;

public partial class EmployeeList : ContentPage
    {
        private string lastColor = "FFFFFF";
        private AppointmentRecord AppointmentDetails;
        ContentPage CallingPage;
        private PageType PageType;

        public EmployeeList(AppointmentRecord details, ContentPage callingPage, PageType pageType)
        {
            InitializeComponent();
            Title = "Provider List";
            CallingPage = callingPage;
            PageType = pageType;
            AppointmentDetails = details;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GetEmployees();
        }

        async void GetEmployees()
        {
            try
            {
                loadingPanel.IsRunning = true;
                // The schedule value comes from the first entry in the saved salon locations, and
                // the location and service ids come from the appointment.
                List<EmployeeRecord> employees = await WebRequests.GetAppointmentEmployees(Settings.salonLocations[0].SrvSchedule, AppointmentDetails.LocationGid, AppointmentDetails.ServiceGid);
                if (employees == null || employees.Count == 0)
                {
                    await DisplayAlert("Alert", "No employees can perform this service.", "OK");
                    // The finally block still stops the spinner after this early return, and the
                    // list keeps whatever items it had before.
                    return;
                }
                ListView.ItemsSource = employees;
            }
            finally
            {
                loadingPanel.IsRunning = false;
            }
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem at the end of this handler fires the event again with null,
            // and this guard ignores it.
            if (e.SelectedItem == null) return;
            if (CallingPage != null)
            {
                if (PageType == PageType.AppointmentBook)
                {
                    AppointmentBook callingPage = (AppointmentBook)CallingPage;
                    callingPage.SetEmployee(((EmployeeRecord)e.SelectedItem).Gid, ((EmployeeRecord)e.SelectedItem).FullName);
                }
                // The page pops for any page type, but only an appointment book is given the
                // employee.
                Navigation.PopAsync(true);
            }
            ListView.SelectedItem = null;
        }

        private void AbsoluteLayout_BindingContextChanged(object sender, EventArgs e)
        {
            AbsoluteLayout absoluteLayout = (AbsoluteLayout)sender;
            // Each row gets the opposite of lastColor, and then lastColor flips. Starting from
            // FFFFFF, the first row is eaeeef, the second FFFFFF, and so on.
            absoluteLayout.BackgroundColor = Color.FromHex(lastColor == "eaeeef" ? "FFFFFF" : "eaeeef");
            lastColor = lastColor == "eaeeef" ? "FFFFFF" : "eaeeef";
        }
    }
