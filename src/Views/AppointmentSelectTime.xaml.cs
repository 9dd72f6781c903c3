/*
 * Shows one day's open appointment slots as tappable time tiles in a four-column grid, and sends
 * the chosen slot on to the next booking step. The constructor keeps the list and builds the grid
 * only when the list has items. ProcessTimes writes each tile's Id into its record's
 * SelectionGuid. The tap handler later uses that Id to find the tapped record.
 */
using System.Collections.Generic;

namespace QuadaLix;

public partial class AppointmentSelectTime : ContentPage
{
	List<AppointmentRecord> AvailableTimes;
	
	public AppointmentSelectTime(List<AppointmentRecord> appointments)
	{
		InitializeComponent();
		// Every record is taken to share one date, so the title uses the first record's date; a
		// null or empty list leaves the title unset.
		if (appointments != null && appointments.Count > 0)
			this.Title = "Select Time on " + appointments[0].DateValue.ToString("d");
		
		// Stored even when null or empty; in that case ProcessTimes is skipped and the grid stays
		// empty.
		AvailableTimes = appointments;

		if (appointments != null && appointments.Count > 0)
			ProcessTimes();
	}
	
	private void ProcessTimes()
	{				
        grid.BackgroundColor = Colors.Transparent;

        // Integer width of each of the four columns, e.g. ScreenWidth 400 gives (400-64)/4 = 84.
        int boxSize = (App.ScreenWidth-64)/4;
        int boxMargin = 20;

        var columnDefinition = new ColumnDefinition();
        columnDefinition.Width = boxSize;
        grid.ColumnDefinitions.Add(columnDefinition);

        var columnDefinition2 = new ColumnDefinition();
        columnDefinition2.Width = boxSize;
        grid.ColumnDefinitions.Add(columnDefinition2);
            
        var columnDefinition3 = new ColumnDefinition();
        columnDefinition3.Width = boxSize;
        grid.ColumnDefinitions.Add(columnDefinition3);
        
        var columnDefinition4 = new ColumnDefinition();
        columnDefinition4.Width = boxSize;
        grid.ColumnDefinitions.Add(columnDefinition4);
        
        // The first 30-high row is added up front; later rows are added in the loop as each group
        // of four fills.
        var rowDefinition = new RowDefinition();
        rowDefinition.Height = 30;
        grid.RowDefinitions.Add(rowDefinition);

        int col = 0;
        int row = 0;

        for (int i = 0; i < AvailableTimes.Count; i++)
        {
            Frame timeFrame = new Frame();
            timeFrame.BorderColor = Colors.Silver;
            timeFrame.VerticalOptions = LayoutOptions.Center;
            timeFrame.HorizontalOptions = LayoutOptions.Center;
            timeFrame.Margin = new Thickness(0, 0, boxMargin, boxMargin);
            timeFrame.Padding = new Thickness(12, 6);
            timeFrame.HasShadow = false;
            timeFrame.BackgroundColor = Color.FromHex("2196f3");

            // Links the record to its tile so the tap handler can find the record from the tapped
            // Frame.
            AvailableTimes[i].SelectionGuid = timeFrame.Id;
            
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TimeGestureRecognizer_Tapped; 
            timeFrame.GestureRecognizers.Add(tapGestureRecognizer);

            Label timeLabel = new Label();
            timeLabel.WidthRequest = 66;
            timeLabel.HeightRequest = 24;
            timeLabel.Text = AvailableTimes[i].TimeValue.ToString("t");
            timeLabel.VerticalOptions = LayoutOptions.Center;
            timeLabel.HorizontalOptions = LayoutOptions.Center;
            timeLabel.HorizontalTextAlignment = TextAlignment.Center;
            timeLabel.TextColor = Colors.White;
            timeFrame.Content = timeLabel;

			// Indexes 4, 8, 12… start a new row, so 9 slots fill rows 0, 1 and 2, with one tile on
			// the last row.
			if (i > 0 && i % 4 == 0)
			{
				row = row + 1;
				var newRowDefinition = new RowDefinition();
				newRowDefinition.Height = 30;
				grid.RowDefinitions.Add(newRowDefinition);
			}
			
			grid.Add(timeFrame,col,row);

			col=col +1;
			
			// Wraps the column back to 0 after the fourth tile, matching the row change at the
			// next multiple of four.
			if (col == 4)
				col = 0;
        }        
	}

    private async void TimeGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        for (int i = 0; i < AvailableTimes.Count; i++)
        {

            // The tile is found by comparing the sender Frame's Id with the Id stored in
            // ProcessTimes.
            if (AvailableTimes[i].SelectionGuid == ((Frame)sender).Id)
            {
                // The credit card page comes first only when all three flags call for it;
                // otherwise the slot goes straight to confirmation.
                if (Settings.SVSettings.RequireCCOnFile == true && Settings.loggedInClient.CCRequired == true && Settings.CreditCardAddedThisSession == false)
                    await Navigation.PushAsync(new AppointmentCreditCard(AvailableTimes[i]));
                else
                    await Navigation.PushAsync(new AppointmentConfirm(AvailableTimes[i]));
                break;
            }
        }
    }
}
