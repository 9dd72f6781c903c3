using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace QuadaLix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RetailHistoryPage : ContentPage
    {
        /// <summary>
        /// Set only after a search button press, so clearing the box reloads the unfiltered list
        /// once after a search and never when no search was run.
        /// </summary>
        bool searchJustPerformed = false;

        public RetailHistoryPage()
        {
            InitializeComponent();

            this.Title = "Purchase History";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Load/Reload the Retail history items
            SetupListViewData("");
        }

        // Load the retail history
        private async void SetupListViewData(string searchText)
        {
            try
            {
                loadingPanel.IsRunning = true;

                // Retrieve the latest retail sales history from the client
                List<RetailRecord> myRecords = await WebRequests.GetRetailList(searchText);

                // Bind to the listview
                ListView.ItemsSource = myRecords;
            }
            finally
            {
                // Runs even when the request throws, so the indicator never keeps spinning after a
                // failure.
                loadingPanel.IsRunning = false;
            }
        }

        // Clear the Search Results when Text is deleted from SearchBox
        private void RetailSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // If Old Text Length > 0, the user has deleted text
            // If New Text Length = 0, the user has cleared out the text, clear the Search results
            if (searchJustPerformed && e.OldTextValue.Length > 0 && e.NewTextValue.Length == 0)
            {
                // NewTextValue is empty here, so this reloads the full, unfiltered history.
                SetupListViewData((sender as SearchBar).Text);
                searchJustPerformed = false;
            }
        }

        /// <summary>
        /// Called when the Search button has been clicked on the software keyboard. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RetailSearch_SearchButtonPressed(object sender, EventArgs e)
        {
            SetupListViewData((sender as SearchBar).Text);
            searchJustPerformed = true;
        }

        /// <summary>
        /// Clearing the selection leaves no row highlighted and lets the same row be tapped again.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Nothing to do with a selected retail sale at the moment,
            ListView.SelectedItem = null;
        }

        // Used to alternate the row color
        string lastColor = "FFFFFF";
        /// <summary>
        /// Colors follow the order in which rows receive a binding context, not item position.
        /// lastColor starts as "FFFFFF", so the first bound row gets "eaeeef", the second "FFFFFF",
        /// and so on.
        /// </summary>
        private void AbsoluteLayout_BindingContextChanged(object sender, EventArgs e)
        {
            // Customize the Background color
            (sender as AbsoluteLayout).BackgroundColor = Color.FromHex(lastColor == "eaeeef" ? "FFFFFF" : "eaeeef");
            lastColor = (lastColor == "eaeeef" ? "FFFFFF" : "eaeeef");
        }
    }   // public partial class RetailHistoryPage : ContentPage
}   // namespace QuadaLix
