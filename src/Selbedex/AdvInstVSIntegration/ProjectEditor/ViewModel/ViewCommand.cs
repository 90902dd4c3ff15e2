/*
 * ICommand that runs a supplied action and checks an optional predicate, with CanExecuteChanged
 * forwarded to WPF's CommandManager so commands are requeried whenever WPF suggests it.
 */
using System;
using System.Windows.Input;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel
{
    public class ViewCommand : ICommand
    {
        #region Events

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Handlers are attached to CommandManager's static RequerySuggested event rather
                // than stored here.
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }
        #endregion

        #region Fields

        Action<object> mMethodToExecute;
        Predicate<object> mCanExecuteEvaluator;

        #endregion

        #region Constructors
        public ViewCommand(Action<object> aMethodToExecute, Predicate<object> aCanExecuteEvaluator = null)
        {
            mMethodToExecute = aMethodToExecute;
            mCanExecuteEvaluator = aCanExecuteEvaluator;
        }

        #endregion

        #region ICommand implementation

        public bool CanExecute(object parameter)
        {
            // An omitted predicate makes the command executable for any parameter.
            return mCanExecuteEvaluator == null || mCanExecuteEvaluator.Invoke(parameter);
        }

        public void Execute(object parameter)
        {
            mMethodToExecute.Invoke(parameter);
        }
        #endregion
    }
}
