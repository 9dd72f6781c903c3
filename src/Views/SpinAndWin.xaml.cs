/*
 * Runs a one-time spin game page. The constructor shows a still spinner image in a web view. A tap
 * swaps in the animated image, hides the tap overlay and awaits a server result. A three-second
 * one-shot timer then hides the spinner and shows the winner or loser frame.
 */
using Device = Microsoft.Maui.Controls.Device;
using WebView = Microsoft.Maui.Controls.WebView;

namespace QuadaLix;

public partial class SpinAndWin : ContentPage
{
  public SpinAndWin()
  {
    InitializeComponent();
    Title = "Spin and Win";

    frameLoser.BackgroundColor = Color.FromHex("424242");
    frameWinner.BackgroundColor = Color.FromHex("1eae91");

    //Setup our Back Browser
    var spinnerHtml = $@"<html><head><title></title></head><body style='border: 0; background-color: #fafafa; margin: 0; padding: 0;margin-left: auto; margin-right: auto;'><div style='margin-top: 40px; margin-left: auto; margin-right: auto; width:90%; text-align: center;'><img src='spinandwinspin.png' style='width: 90%; max-width:400px; ' /></div></body></html>";
    browserSpinning.Source = new HtmlWebViewSource { Html = spinnerHtml };
    browserSpinning.IsVisible = true;

  }//end constructor
      
  async void SpinGestureRecognizer_Tapped(Object sender, EventArgs e)
  {
      //Setup our Back Browser
      var spinnerHtml = $@"<html><head><title></title></head><body style='border: 0; background-color: #fafafa; margin: 0; padding: 0;margin-left: auto; margin-right: auto;'><div style='margin-top: 40px; margin-left: auto; margin-right: auto; width:90%; text-align: center;'><img src='spinandwin.gif' style='width: 90%; max-width:400px; ' /></div></body></html>";
      browserSpinning.Source = new HtmlWebViewSource { Html = spinnerHtml };
      // Nothing on this page shows clickOverlay again once it is hidden.
      clickOverlay.IsVisible = false;

      // The request runs while the animation plays. A null result is handled below as a loss.
      var thisResult = await WebRequests.PlaySpinToWin();

      //Do a delay with our soft timer
      Device.StartTimer(TimeSpan.FromSeconds(3), () =>
      {
				browserSpinning.IsVisible = false;

			  if (thisResult != null && thisResult.IsWinner.ToLower() == "true")
		  {
					//Show the winner frame.
					frameWinner.IsVisible = true;
					DisplayAlert("Winner!", $"You won: {thisResult.Message}. You will receive an email confirmation of your prize.", "OK");

				}
		  else
		  {
			  frameLoser.IsVisible = true;
				// Only a message containing "already played" adds the once-per-day alert. Other
				// losses show the loser frame with no alert.
				if (thisResult != null && thisResult.Message.ToLower().Contains("already played"))
			  {
					DisplayAlert("Information", "You can only spin once per day. Please try again tomorrow. ", "OK");
				}

			}

					// Returning false stops the timer after its single run.
					return false;
      }); //end soft timer

  }//End spinner 


  async void RulesTapGestureRecognizer_Tapped(Object sender, EventArgs e)
  {
    await Navigation.PushAsync(new SpinRulesPage());
  }

} //End page
