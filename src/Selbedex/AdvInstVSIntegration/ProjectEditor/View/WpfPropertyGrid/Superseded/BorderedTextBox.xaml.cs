/*
 * Forwards mouse button presses and releases from an inner text box to the Border that directly
 * contains it, so the Border sees clicks that land on the text box. The two preview handlers pass
 * their event on to one shared forwarding method. The control also offers a PropertyChanged event
 * and a public method that raises it.
 */
namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.ComponentModel;

    /// <summary>
    /// Interaction logic for BorderedTextBox.xaml
    /// </summary>
    public partial class BorderedTextBox : UserControl, INotifyPropertyChanged
    {
        public BorderedTextBox()
        {
            InitializeComponent();
        }

        private void TextBoxPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            MouseUpDownEventForwarding(sender, e, MouseUpEvent);
        }

        /// <summary>
        /// Builds a new MouseButtonEventArgs with the same device, timestamp and button, tags it
        /// with the given routed event and raises it on the Border. Nothing happens unless the
        /// sender is a TextBox whose direct parent is a Border. The original event is not marked
        /// handled, so it keeps routing as usual.
        /// </summary>
        private void MouseUpDownEventForwarding(object sender, MouseButtonEventArgs e, RoutedEvent evFwd)
        {
            TextBox txtBx = sender as TextBox;
            if (null != txtBx)
            {
                Border brd = txtBx.Parent as Border;
                if (null != brd)
                {
                    MouseButtonEventArgs mClickArgs =
                        new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton);
                    mClickArgs.RoutedEvent = evFwd;
                    brd.RaiseEvent(mClickArgs);
                }
            }
        }

        private void TextBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            MouseUpDownEventForwarding(sender, e, MouseDownEvent);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name, or does nothing when there are no
        /// subscribers.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }


        #endregion
    }
}
