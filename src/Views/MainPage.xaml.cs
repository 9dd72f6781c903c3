/*
 * Counts button taps, shows the total on the button with singular or plural wording, and has
 * screen readers announce the new label.
 */
using Microsoft.Maui.Accessibility;

namespace QuadaLix;

public partial class MainPage : ContentPage
{
	int count = 0;
	
	public MainPage()
	{
		InitializeComponent();
	}

	private void OnCounterClicked(object sender, EventArgs e)
	{
		count++;

		if (count == 1)
			CounterBtn.Text = $"Clicked {count} time";
		else
			CounterBtn.Text = $"Clicked {count} times";

		SemanticScreenReader.Announce(CounterBtn.Text);
	}
}
