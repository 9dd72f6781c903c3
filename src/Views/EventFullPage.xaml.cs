namespace QuadaLix;

public partial class EventFullPage : ContentPage
    {
        private EventRecord eventInfo;

        public EventFullPage(EventRecord EventInfo)
        {
            InitializeComponent();

            eventInfo = EventInfo;
            this.Title = EventInfo.EventDateFormatted;
            lblEventText.Text = EventInfo.EventText;
        }
    }
