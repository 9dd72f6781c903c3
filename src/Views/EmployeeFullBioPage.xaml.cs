namespace QuadaLix;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EmployeeFullBioPage : ContentPage
{
    EmployeeBio bio;
	public EmployeeFullBioPage(EmployeeBio Bio)
	{
		InitializeComponent();
        this.Title = Bio.FullName;
        bio = Bio;
        imgEmployee.Source = Bio.ImageUrl;
        lblFullBio.Text = Bio.Bio;
    }
}
