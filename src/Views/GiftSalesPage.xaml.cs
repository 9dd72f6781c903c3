/*
 * Loads the saved login, then points the page's browser control at a gift purchase page with those
 * credentials.
 */
namespace QuadaLix;

public partial class GiftSalesPage : ContentPage
{
	public GiftSalesPage()
	{
		InitializeComponent();

        Title = "Purchase a Gift";

        SetupPage();

    }


    /// <summary>
    /// Runs without being awaited, so the constructor returns before the browser has a source.
    /// </summary>
    private async void SetupPage()
    {
        var database = new Database();
        var login = await database.GetLoginInfo();

        // URL-encoding keeps characters such as & or spaces in the credentials from breaking the
        // query string.
        browser.Source = "https://www.lorravio.com/" + Settings.SVWebFolder + "/GiftCertificatePop.aspx?id=app&e=" + System.Net.WebUtility.UrlEncode(login.Username) + "&p=" + System.Net.WebUtility.UrlEncode(login.Password);
    }
}
