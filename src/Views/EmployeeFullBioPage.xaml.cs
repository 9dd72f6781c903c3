/*
 * Shows one bio in detail, filling the page title, image and text once from the object passed to
 * the constructor.
 */
namespace QuadaLix;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EmployeeFullBioPage : ContentPage
{
    EmployeeBio bio;
	public EmployeeFullBioPage(EmployeeBio selectedBio)
	{
		InitializeComponent();
        // selectedBio must not be null, since its members are read directly.
        this.Title = selectedBio.FullName;
        bio = selectedBio;
        imgEmployee.Source = selectedBio.ImageUrl;
        lblFullBio.Text = selectedBio.Bio;
    }
}
