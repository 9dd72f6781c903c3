/*
 * Displays one event on its own page, titled with the event's formatted date and showing the
 * event's text in a label.
 */
namespace QuadaLix;

public partial class EventFullPage : ContentPage
    {
        private EventRecord eventInfo;

        public EventFullPage(EventRecord selectedEvent)
        {
            InitializeComponent();

            eventInfo = selectedEvent;
            this.Title = selectedEvent.EventDateFormatted;
            lblEventText.Text = selectedEvent.EventText;
        }
    }
