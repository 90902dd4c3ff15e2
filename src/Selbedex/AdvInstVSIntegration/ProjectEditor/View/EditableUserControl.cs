/*
 * A UserControl base class that holds a bindable edit flag. Setting IsEditEnabled to a new value
 * stores it and raises PropertyChanged with the property name, so WPF bindings to the flag
 * refresh.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View
{

    public class EditableUserControl : UserControl, INotifyPropertyChanged
    {

        #region public properties

        public bool IsEditEnabled
        {
            get
            {
                return mIsEditEnabled;
            }
            set
            {
                // Assigning the current value raises no event, so repeated sets with the same
                // value do not trigger binding updates.
                if (value != mIsEditEnabled)
                {
                    mIsEditEnabled = value;
                    NotifyPropertyChanged("IsEditEnabled");
                }
            }
        }

        #endregion

        #region private fields

        private bool mIsEditEnabled;

        #endregion


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected and virtual, so derived controls can raise change notifications for their own
        /// properties through the same event.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string aPropertyName)
        {
            // The event is null while no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(aPropertyName));
            }
        }

        #endregion

    }
}
