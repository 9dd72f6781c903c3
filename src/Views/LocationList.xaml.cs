/*
 * Lists the salon locations held in Settings and, when a row is picked, passes that record's Id
 * and SubTitle back to the page that opened this one, then goes back. The opening page's type,
 * given at construction, decides which page's SetLocation is called. Row backgrounds alternate
 * between two colors as each row's layout receives its binding context.
 */
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace QuadaLix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationList : ContentPage
    {
        /// <summary>
        /// With a null calling page, a selection only clears the highlight and the page stays open.
        /// </summary>
        private ContentPage CallingPage = null;
        private PageType PageType = PageType.MainMenu;
        private string lastColor = "FFFFFF";

        public LocationList(ContentPage callingPage, PageType pageType)
        {
            InitializeComponent();
            Title = "Location";
            this.CallingPage = callingPage;
            this.PageType = pageType;

            List<ListRecord> list = new List<ListRecord>();

            foreach (var item in Settings.salonLocations)
            {
                list.Add(new ListRecord(item.Gid, item.Company, item.Address));
            }

            ListView.ItemsSource = list;
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                if (CallingPage != null)
                {
                    // Only AppointmentBook and SignupPage receive the location; for any other page
                    // type the list still closes without passing anything back.
                    if (PageType == PageType.AppointmentBook)
                    {
                        (this.CallingPage as AppointmentBook).SetLocation((e.SelectedItem as ListRecord).Id, (e.SelectedItem as ListRecord).SubTitle);
                    }
                    if (PageType == PageType.SignupPage)
                    {
                        (this.CallingPage as SignupPage).SetLocation((e.SelectedItem as ListRecord).Id, (e.SelectedItem as ListRecord).SubTitle);
                    }

                    Navigation.PopAsync();
                }

                // Clearing the selection raises ItemSelected again with a null item, which the
                // null check above ignores; it also lets the same row be picked again later.
                ListView.SelectedItem = null; // de-select the row
            }
        }

        /// <summary>
        /// lastColor starts at FFFFFF, so the first layout bound gets eaeeef, the second FFFFFF,
        /// the third eaeeef, and so on, each call flipping the stored value.
        /// </summary>
        private void AbsoluteLayout_BindingContextChanged(object sender, System.EventArgs e)
        {
            ((AbsoluteLayout)sender).BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(lastColor == "eaeeef" ? "FFFFFF" : "eaeeef");
            lastColor = lastColor == "eaeeef" ? "FFFFFF" : "eaeeef";
        }
    }
}
