/*
 * Displays one review read-only by copying its date, name, title, text and five star images into
 * the page's controls when the page is constructed.
 */
namespace QuadaLix;

public partial class ReviewViewPage : ContentPage
{
	private ReviewRecord Review;

    public ReviewViewPage(ReviewRecord review)
	{
		// Must run first, because it creates the named controls from the XAML that the assignments
		// below fill.
		InitializeComponent();

        Title = "View Review";

        this.Review = review;

        lblDate.Text = review.DateString;
        lblName.Text = review.Name;
        lblText.Text = review.Text;
        lblTitle.Text = review.Title;

        // The record supplies each star's image itself, so this page holds no rating logic.
        imgStar1.Source = review.Review1StarImage;
        imgStar2.Source = review.Review2StarImage;
        imgStar3.Source = review.Review3StarImage;
        imgStar4.Source = review.Review4StarImage;
        imgStar5.Source = review.Review5StarImage;

    }
}
