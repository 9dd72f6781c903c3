/*
 * Lists upcoming events, fetched again each time the page appears. Tapping an event opens a full
 * page for it.
 */
namespace QuadaLix;

public partial class EventsPage : ContentPage
    {
        public EventsPage()
        {
            InitializeComponent();
            Title = "Upcoming Events";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GetEvents();
        }

        async void GetEvents()
        {
            try
            {
                loadingPanel.IsRunning = true;
                // If the result is null, no alert is shown and the list keeps its current items.
                // Otherwise the result's TaskObject is cast to a list of events.
                TaskReturn taskReturn = await WebRequests.GetEvents();
                if (taskReturn != null)
                {
                    List<EventRecord> events = (List<EventRecord>)taskReturn.TaskObject;
                    // For an empty or null list, an alert is shown and the list keeps its items,
                    // while the finally block still stops the spinner.
                    if (events == null || events.Count == 0)
                    {
                        await DisplayAlert("Alert", "We have no future events scheduled at this time.", "OK");
                        return;
                    }
                    ListView.ItemsSource = events;
                }

            }
            finally
            {
                loadingPanel.IsRunning = false;
            }
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null) return;
            // Clearing the selection lets the same event be tapped again. The null selection this
            // raises exits at the guard above.
            ListView.SelectedItem = null;
            EventFullPage p = new EventFullPage((EventRecord)e.SelectedItem);
            await Navigation.PushAsync(p);
        }
    }
