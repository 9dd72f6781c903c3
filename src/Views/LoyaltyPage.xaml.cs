/*
 * Shows the user's loyalty point totals: each time the page appears it requests loyalty data from
 * the server, fills three labels and runs a spinner while waiting.
 */
namespace QuadaLix;

public partial class LoyaltyPage : ContentPage
{
    public LoyaltyPage()
    {
        InitializeComponent();
        Title = "Loyalty Points";
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();

        GetLoyaltyInfo();
    }

    /// <summary>
    /// Called without awaiting from OnAppearing; the finally block stops the spinner whether the
    /// request succeeds, returns null or throws.
    /// </summary>
    async private void GetLoyaltyInfo()
    {
        try
        {
            loadingPanel.IsRunning = true;

            // Get loyalty information from server
            var results = await WebRequests.GetLoyaltyInfo();

            if (results != null)
            {
                // Take the Loyalty info returned from the server
                LoyaltyInfo loyaltyInfo = (LoyaltyInfo)results.TaskObject;

                // A null result or null TaskObject skips the update, so the labels keep their
                // previous text.
                if (loyaltyInfo != null)
                {
                    // Check fields for empty and set zero is true
                    if (loyaltyInfo.PointsAvailable == "")
                    {
                        loyaltyInfo.PointsAvailable = "0";
                    }

                    if (loyaltyInfo.PointsUsed == "")
                    {
                        loyaltyInfo.PointsUsed = "0";
                    }

                    if (loyaltyInfo.PointsEarned == "")
                    {
                        loyaltyInfo.PointsEarned = "0";
                    }

                    lblPointsAvailable.Text = loyaltyInfo.PointsAvailable;
                    // The spent label shows PointsUsed and the total label shows PointsEarned.
                    lblPointsSpent.Text = loyaltyInfo.PointsUsed;
                    lblTotalPoints.Text = loyaltyInfo.PointsEarned;
                }
            }
        }
        finally
        {
            loadingPanel.IsRunning = false;
        }
    }
}
