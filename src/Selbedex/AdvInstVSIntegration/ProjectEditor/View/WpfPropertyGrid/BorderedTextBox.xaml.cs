/*
 * A user control whose text box re-raises its preview mouse down and up presses on the Border that
 * directly contains it, as plain MouseDown and MouseUp events, and which offers a PropertyChanged
 * event that NotifyPropertyChanged raises by property name.
 */
namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid
{
	using System.ComponentModel;

	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	/// <summary>
	/// Interaction logic for BorderedTextBox.xaml
	/// </summary>
	public partial class BorderedTextBox : UserControl, INotifyPropertyChanged
	{
		#region .Init

		public BorderedTextBox()
		{
			this.InitializeComponent();
		}

		#endregion


		#region UI Events

		private void TextBoxPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			this.MouseUpDownEventForwarding(sender, e, UIElement.MouseUpEvent);
		}

		/// <summary>
		/// A new args object is built with the same device, timestamp and button, because the
		/// incoming args already carry their own routed event; nothing is raised unless the sender
		/// is a TextBox whose logical parent is a Border.
		/// </summary>
		private void MouseUpDownEventForwarding(object sender, MouseButtonEventArgs e, RoutedEvent evFwd)
		{
			TextBox tb = sender as TextBox;
			if (null != tb)
			{
				Border bd = tb.Parent as Border;
				if (null != bd)
				{
					MouseButtonEventArgs mouseEv = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton);
					mouseEv.RoutedEvent = evFwd;
					bd.RaiseEvent(mouseEv);
				}
			}
		}

		private void TextBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			this.MouseUpDownEventForwarding(sender, e, UIElement.MouseDownEvent);
		}

		#endregion


		#region ProperyValue

		public event PropertyChangedEventHandler PropertyChanged;
		public void NotifyPropertyChanged(string propName)
		{
			// With no subscribers the call does nothing.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		#endregion

	}
}
