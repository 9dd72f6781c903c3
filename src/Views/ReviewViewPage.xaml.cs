namespace QuadaLix;

public partial class ReviewViewPage : ContentPage
{
	private ReviewRecord Review;

    public ReviewViewPage(ReviewRecord review)
	{
		InitializeComponent();

        Title = "View Review";

        this.Review = review;

        lblDate.Text = review.DateString;
        lblName.Text = review.Name;
        lblText.Text = review.Text;
        lblTitle.Text = review.Title;

        img1.Source = review.Review1StarImage;
        img2.Source = review.Review2StarImage;
        img3.Source = review.Review3StarImage;
        img4.Source = review.Review4StarImage;
        img5.Source = review.Review5StarImage;

    }
}
