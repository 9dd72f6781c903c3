/*
 * Loads reviews from the web each time the page appears and lists them. Tapping a review opens its
 * detail page, and the toolbar opens an add page that is handed this page. Calling HideAddButton
 * sets a session flag and drops the first toolbar item, and the constructor reads that flag so
 * later instances of the page drop it too.
 */
using System;
using Microsoft.Maui.Controls;

using Microsoft.Maui.Controls.Xaml;

namespace QuadaLix;

public partial class ReviewPage : ContentPage
{
    public ReviewPage()
    {
        InitializeComponent();

        Title = "Reviews";

        //removes Add Review Button if it's already been clicked this session
        if (Settings.ReviewAddedThisSession && ToolbarItems.Count > 0)
        {
            ToolbarItems.RemoveAt(0);
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        GetReviews();
    }

    async void GetReviews()
    {
        try
        {
            loadingPanel.IsRunning = true;

            var source = await WebRequests.GetReviews();

            ListView.ItemsSource = source;
        }
        finally
        {
            // Runs whether the fetch succeeds or throws, so the spinner always stops.
            loadingPanel.IsRunning = false;
        }
    }

    async void menuAddReview_Clicked(object sender, EventArgs e)
    {
        await Navigation.PushAsync(new ReviewAddPage(this));
    }

    void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        if (e.SelectedItem != null)
        {
            var info = (ReviewRecord)e.SelectedItem;

            Navigation.PushAsync(new ReviewViewPage(info));
        }

        // Clearing the selection lets the same row be tapped again; this fires the handler again
        // with null, which the check above skips.
        ListView.SelectedItem = null;
    }

    public void HideAddButton()
    {
        Settings.ReviewAddedThisSession = true;

        if (ToolbarItems.Count > 0)
        {
            ToolbarItems.RemoveAt(0);
        }
    }
}
