namespace QuadaLix;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EmployeeBiosPage : ContentPage
{
	public EmployeeBiosPage()
	{
		InitializeComponent();
        this.Title = "Provider Bios";
         
        GetEmployeeBios();
	}

    /// <summary>
    /// Runs from the constructor as async void, so the page opens empty and fills in later. The
    /// finally stops the spinner on every exit, including the early returns after an alert.
    /// </summary>
    private async void GetEmployeeBios()
    {
        try
        {
            loadingPanel.IsRunning = true;
            string strError = "";

            // Task returned object contains an object, generally, a list returned in general.  Could also be a single return
            TaskReturn taskReturn = await WebRequests.GetEmployeeBios();
            // A null result leaves the list empty and shows no alert.
            if (taskReturn != null)
            {
                // TaskObject must be a List<EmployeeBio> or null. Any other type throws
                // InvalidCastException here.
                List<EmployeeBio> returnList = (List<EmployeeBio>)taskReturn.TaskObject;
                // Returned object could also contain a string message which can be used for returning an error message from API side
                strError = taskReturn.ErrorMessage;
                // Error text other than an empty string wins over any list, so nothing is bound.
                if (strError != "")
                {
                    await DisplayAlert("Alert", strError, "OK");
                    return;
                }
                if (returnList == null)
                {
                    await DisplayAlert("Alert", "We do not have our employee bios setup at this time.", "OK");
                    return;
                }

                ListView.ItemsSource = returnList;

            }
        }
        finally
        { loadingPanel.IsRunning = false; }
    }

    private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        // if the item selected isn't empty, let's go ahead and process, otherwise, do nothing
        if (e.SelectedItem != null)
        {
            // Reset the list so it does not highlight for embellishment purposes
            ListView.SelectedItem = null;
            // Create a new instance of the EmployeeFullBioPage page passing in the selected object
            var page = new EmployeeFullBioPage((EmployeeBio)e.SelectedItem);
            // Push that page instance on the navigation stack
            await Navigation.PushAsync(page);
        }
    }
}
