/*
 * Fetches the specials HTML from WebRequests.GetSpecials when the page is built and shows it in
 * the web view, with the spinner running during the request.
 */
namespace QuadaLix;

public partial class SpecialsPage : ContentPage
{
	public SpecialsPage()
	{   
        InitializeComponent();
        this.Title = "Current Specials";
        GetSpecials();
    }
    private async void GetSpecials()
    {
        try
        {
            loadingPanel.IsRunning = true;
            string result = await WebRequests.GetSpecials();
            HtmlWebViewSource source = new HtmlWebViewSource();
            source.Html = result;
            browser.Source = source;

        }
        finally
        {
            loadingPanel.IsRunning = false;
        }
    }
}
