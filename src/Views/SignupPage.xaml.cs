/*
 * Collects a new client's details, checks them in order and submits them through
 * WebRequests.StoreClient along with a chosen location id. That id comes from Settings when
 * exactly one salon location exists, or from LocationList calling SetLocation back on this page.
 * On success the page closes and passes the email and trimmed password to the LoginPage given to
 * the constructor.
 */
namespace QuadaLix;

public partial class SignupPage : ContentPage
{
    LoginPage loginPage;
    /// <summary>
    /// Stays null until the constructor or SetLocation fills it, and submission is refused while it
    /// is null or empty.
    /// </summary>
    string? SelectedLocationId;

    public SignupPage()
	{
		InitializeComponent();
    }
    public SignupPage(LoginPage callingPage)
	{
		InitializeComponent();
        Title = "Create Account";
        loginPage = callingPage;

        // Each brand color is applied only when its setting is not blank.
        if (Settings.SVSettings.Color1.Trim() != "")
            btnLocation.BackgroundColor = Color.FromHex(Settings.SVSettings.Color1);
        if (Settings.SVSettings.ColorButtonText.Trim() != "")
            btnLocation.TextColor = Color.FromHex(Settings.SVSettings.ColorButtonText);
        if (Settings.SVSettings.Color2.Trim() != "")
            btnCreateAccount.BackgroundColor = Color.FromHex(Settings.SVSettings.Color2);
        if (Settings.SVSettings.ColorButtonText.Trim() != "")
            btnCreateAccount.TextColor = Color.FromHex(Settings.SVSettings.ColorButtonText);

        // With no locations or a null list, the button is hidden and no id is set, so the form
        // stops at the location check unless SetLocation is called.
        btnLocation.IsVisible = Settings.salonLocations != null && Settings.salonLocations.Count > 1;

        if (Settings.salonLocations != null && Settings.salonLocations.Count == 1)
        {
            SelectedLocationId = Settings.GetCurrentLocationGid();
        }
    }
    private async void LoginGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
    /// <summary>
    /// LocationList calls this back, and the description becomes the button text.
    /// </summary>
    public void SetLocation(string id, string description)
    {
        SelectedLocationId = id;
        btnLocation.Text = description;
    }
    private async void LocationGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new LocationList(this, PageType.SignupPage));
    }
    /// <summary>
    /// Only null or an empty ToString counts as empty, so whitespace-only text passes.
    /// </summary>
    private bool IsEmptyOrNull(Object value)
    {
        if (value == null || value.ToString() == "") return true;
        return false;
    }
    private async void btnCreateAccount_Clicked(object sender, EventArgs e)
    {
        // Checks run top to bottom and only the first failure is shown. The email check only needs
        // an "@", so "a@" passes.
        if (IsEmptyOrNull(edtFirstName.Text))
            await DisplayAlert("Alert", "First name is required.", "OK");
        else if (IsEmptyOrNull(edtLastName.Text))
            await DisplayAlert("Alert", "Last name is required.", "OK");
        else if (Settings.SVSettings.RegistrationRequirePhone && IsEmptyOrNull(edtPhone.Text))
            await DisplayAlert("Alert", "A phone number is required.", "OK");
        else if (IsEmptyOrNull(edtEmail.Text) || edtEmail.Text.IndexOf("@") < 0)
            await DisplayAlert("Alert", "A valid email address is required.", "OK");
        else if (IsEmptyOrNull(edtPassword.Text))
            await DisplayAlert("Alert", "A password is required.", "OK");
        else if (IsEmptyOrNull(edtPassword2.Text))
            await DisplayAlert("Alert", "Please re-enter your password", "OK");
        else if (edtPassword.Text != edtPassword2.Text)
            await DisplayAlert("Alert", "Your passwords do not match. Please make sure to enter the same password into both boxes.", "OK");
        else if (SelectedLocationId == null || SelectedLocationId == "")
            await DisplayAlert("Alert", "Please select a location.", "OK");
        else
        {
            try
            {
                string message = "";

                loadingPanel.IsRunning = true;
                
                // The phone is sent even when empty, if the settings do not require it.
                TaskReturn returnvalue = await WebRequests.StoreClient(edtFirstName.Text, edtLastName.Text, edtPhone.Text, edtEmail.Text, edtPassword.Text, SelectedLocationId);
                // A null result leaves the page open with no alert.
                if (returnvalue != null)
                {
                    // TaskObject must hold a boolean, or this cast throws.
                    bool result = (bool)returnvalue.TaskObject;
                    message = returnvalue.ErrorMessage;

                    if (result)
                    {
                        await Navigation.PopAsync();
                        // Login uses the trimmed password, while StoreClient received it
                        // untrimmed.
                        loginPage.LoginNow(edtEmail.Text, edtPassword.Text.Trim());
                    }
                    else
                    {
                        await DisplayAlert("Alert", message, "OK");
                    }
                }
            }
            finally
            {
                // Runs even if StoreClient throws, so the spinner always stops.
                loadingPanel.IsRunning = false;
            }
        }        
    }
    private async void btnLocation_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new LocationList(this, PageType.SignupPage));
    }
}
