/*
 * Copies a dialog sequence's name and its dialog array at construction; the private setters mean
 * only the constructor ever sets them.
 */
using Advinst.Interop;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner
{
    public class DialogSequenceVM : Notifiable
    {
        public string Name { get; private set; }
        public string[] Dialogs { get; private set; }

        public DialogSequenceVM(IAdvinstDialogsSequence aDialogSequence)
        {
            Name = aDialogSequence.Name;
            Dialogs = aDialogSequence.Dialogs;
        }
    }
}
