/*
 * Lets the user pick a star rating and submit a titled review through WebRequests.SaveReview, then
 * tells the parent ReviewPage to hide its add button and returns to it.
 */
namespace QuadaLix;

public partial class ReviewAddPage : ContentPage
{
	ReviewPage parentPage;

	public ReviewAddPage(ReviewPage parent)
    {
        InitializeComponent();

		Title = "Add Review";
		parentPage = parent;
	}

	/// <summary>
	/// Stays 5 until a star is tapped.
	/// </summary>
	int selectedRating = 5;

	private void StarGestureRecognizer_Tapped(object sender, EventArgs e)
	{
		Image[] stars = { imgStar1, imgStar2, imgStar3, imgStar4, imgStar5 };
		// Tapping the third star gives index 2, so the rating is 3.
		selectedRating = Array.IndexOf(stars, sender) + 1;
		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].Source = ReviewRecord.StarImage(i + 1, selectedRating);
		}
	}

	private async void menuSave_Clicked(object sender, EventArgs e)
	{
		if ((edtTitle.Text ?? "").Trim() == "" || (edtReview.Text ?? "").Trim() == "")
		{
			await DisplayAlert("Alert", "You must enter a title and review.", "OK");
			return;
		}

		string errMsg = "";
		if (edtReview.Text == null || edtReview.Text.Trim() == "")
		{
			await DisplayAlert("Alert", "You must enter a review.", "OK");
			return;
		}

		try
		{
			loadingPanel.IsRunning = true;

			// Title and review are trimmed before sending, and the rating is sent as text.
			TaskReturn tr = await WebRequests.SaveReview(edtTitle.Text.Trim(), edtReview.Text.Trim(), selectedRating.ToString());
			// When no result comes back, no message is shown and only the spinner stops.
			if (tr != null)
			{
				var rValue = (bool)tr.TaskObject;
				errMsg = tr.ErrorMessage;
				if (rValue)
				{
					await DisplayAlert("Thank You", "We have received your review. Thank you for your feedback." + errMsg, "OK");

					parentPage.HideAddButton();
					await Navigation.PopAsync();
				}
				else
					await DisplayAlert("Alert", "Could not save review. " + errMsg, "OK");
			}
		}
		finally
		{
			loadingPanel.IsRunning = false;
		}
	}
}
