/*
 * Code-behind for a dialog that shows a title, message, feedback text and button label, prefills
 * an email box, and runs the given action when the button is clicked.
 */
using System;
using System.Windows;

namespace Garsatra.Alert
{
	/// <summary>
	/// Interaction logic for AlertManagerWeb.xaml
	/// </summary>
	public partial class AlertManagerWeb
	{
		private readonly Action _action;

		public AlertManagerWeb(string title, string message, string feedback, string buttonText, Action action, string email = null)
		{
			InitializeComponent();

			Title = title;
			MessageText.Text = message;
			FeedbackText.Text = feedback;
			ActionButton.Content = buttonText;
			EmailBox.Text = email ?? string.Empty;
			_action = action;
		}

		public string UserEmail => EmailBox.Text;

		private void ActionButton_Click(object sender, RoutedEventArgs e)
		{
			_action();
			// If the action throws, the window stays open.
			Close();
		}
	}
}
