/*
 * Base for view models, raising PropertyChanged for a named property only when a handler is
 * subscribed.
 */
using System.ComponentModel;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel
{
    public class Notifiable : INotifyPropertyChanged
    {
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
