/*
 * Shows a page telling the user the mobile booking service is no longer offered, naming the
 * company from Settings.CompanyName in a single padded label.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace QuadaLix
{
    public partial class AppDisabled : ContentPage
    {
        public AppDisabled()
        {
            InitializeComponent();

            // Assigning Content after InitializeComponent replaces any content the XAML defined,
            // so this label is the page's only content.
            Content = new StackLayout()
            {
                Padding = new Thickness(16),
                Children = {
                    new Label {
                        Text = Settings.CompanyName + " no longer uses the mobile booking application services. \n\n" +
                        " If you would like to be able to use this service again, please contact " + 
                        Settings.CompanyName + " and express your desire to use this app again! \n\n"
                    }
                }
            };
        }
    }
}
