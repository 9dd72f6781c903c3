/*
 * Shows an HTML string it is given in a white web view on a page titled More Info.
 */
namespace QuadaLix;

public partial class NotificationPage : ContentPage
{
	public string HtmlText = "";

	public NotificationPage(string htmlText)
	{
		InitializeComponent();
		HtmlText = htmlText;
		// Runs last because it reads the browser control created by InitializeComponent and the
		// HtmlText just assigned.
		SetupPage();
	}

    private void SetupPage()
    {
		Title = "More Info";
        BackgroundColor = Colors.White;

        HtmlWebViewSource html = new HtmlWebViewSource();
        html.Html = HtmlText;
        browser.Source = html;
        browser.BackgroundColor = Colors.White;
    }

     
}
