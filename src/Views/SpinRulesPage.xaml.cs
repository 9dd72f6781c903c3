/*
 * Builds the game's rules text inside the constructor, one line at a time, into a single label.
 */
namespace QuadaLix;

public partial class SpinRulesPage : ContentPage
{
  public SpinRulesPage()
  {
    InitializeComponent();
    Title = "Official Rules";

    // Plain assignment replaces any text the label already had. Each += then appends a line, and
    // "\n\n" leaves a blank line between items.
    lblRules.Text = "Spin and Win Instant Win Game Official Rules\n\n";
		lblRules.Text += "* Open to individuals who are 8 years of age or older\n";
		lblRules.Text += "* Void where prohibited\n";
		lblRules.Text += "\n";
		lblRules.Text += "1. NO PURCHASE NECESSARY. No purchase is necessary to use spin and win.\n\n";
		lblRules.Text += "2. PRIZES. You have the opportunity to win a random discount or offer at our business.\n\n";
		lblRules.Text += "3. ASSOCIATION. This game is only associated with our business and not at all sponsored or associated with any other entity, including Apple.\n";

	} //end construct

} //End class
