/*
 * Code-behind for a resource dictionary whose text box handlers re-raise each preview mouse down
 * or up press as a plain MouseDown or MouseUp event on the sender's logical parent.
 */
namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	/// <summary>
	/// Interaction logic for PropertyGridResources.xaml
	/// </summary>
	public partial class PropertyGridResources : ResourceDictionary
	{
		#region .Init

		public PropertyGridResources()
		{
			this.InitializeComponent();
		}

		#endregion

		#region UI Events

		private void TextBoxPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			this.MouseUpDownEventForwarding(sender, e, UIElement.MouseUpEvent);
		}

		private void MouseUpDownEventForwarding(object sender, MouseButtonEventArgs e, RoutedEvent evFwd)
		{
			FrameworkElement tb = sender as FrameworkElement;
			// Any FrameworkElement sender is accepted here, and a parent that is null or is not a
			// UIElement means the press is not forwarded.
			if ((null != tb) && (tb.Parent is UIElement))
			{
				MouseButtonEventArgs mouseEv = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton);
				mouseEv.RoutedEvent = evFwd;
				((UIElement)tb.Parent).RaiseEvent(mouseEv);
			}
		}

		private void TextBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			this.MouseUpDownEventForwarding(sender, e, UIElement.MouseDownEvent);
		}

		#endregion
	}
}
