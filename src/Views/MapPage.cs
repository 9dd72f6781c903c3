/*
 * Keeps the given address and, on construction, starts an asynchronous latitude/longitude lookup
 * for it without waiting for the result.
 */
namespace QuadaLix;

public class MapPage : ContentPage
{
	private string Address;
	public MapPage(String address)
	{
		Address = address;
		SetupPage();
    }
    
    public async void SetupPage()
	{
		var taskReturn = await WebRequests.GetLatLong(Address);

    }
}
