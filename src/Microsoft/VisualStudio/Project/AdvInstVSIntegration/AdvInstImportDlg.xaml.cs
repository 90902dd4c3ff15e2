/*
 * Provides a WPF dialog that lists projects as checkboxes, all checked at first and labelled with
 * each project's unique name in the solution. On OK, every unchecked project is removed from the
 * list the caller passed in, so the caller sees the narrowed list. Cancel leaves the list
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Project.AdvInstVSIntegration
{
    /// <summary>
    /// Interaction logic for AdvInstImportDlg.xaml
    /// </summary>
    public partial class AdvInstImportDlg : Window
    {
        /// <summary>
        /// Pairs each checkbox with its project so that OK can map unchecked boxes back to
        /// projects.
        /// </summary>
        private List<Tuple<CheckBox, IVsHierarchy>> mCheckboxList;
        private List<IVsHierarchy> mProjectList;
        private IVsSolution mSolution;
        private IVsUIShell mVsUiShell;

        public AdvInstImportDlg(ref List<IVsHierarchy> aProjectsList, IVsSolution aSolution, IVsUIShell aVsUiShell)
        {
            mVsUiShell = aVsUiShell;
            // Holds the caller's List instance, not a copy, so removals in BtnOk_Click change the
            // caller's list.
            mProjectList = aProjectsList;
            mSolution = aSolution;
            mCheckboxList = new List<Tuple<CheckBox, IVsHierarchy>>();

            InitializeComponent();

            foreach(IVsHierarchy project in mProjectList)
            {
                mCheckboxList.Add(new Tuple<CheckBox, IVsHierarchy>(new CheckBox(), project));
                Tuple<CheckBox, IVsHierarchy> checkBoxLast = mCheckboxList.Last();

                string uniqueName;

                // If the solution cannot supply a unique name, an exception is thrown and the
                // dialog is not constructed.
                ErrorHandler.ThrowOnFailure(mSolution.GetUniqueNameOfProject(project, out uniqueName));

                checkBoxLast.Item1.IsChecked = true;
                checkBoxLast.Item1.Content = uniqueName;
                StackPanelProjects.Children.Add(checkBoxLast.Item1);
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // The loop runs over mCheckboxList, so removing items from mProjectList does not
            // disturb the enumeration.
            foreach(Tuple<CheckBox, IVsHierarchy> projectCheckbox in mCheckboxList)
            {
                if(projectCheckbox.Item1.IsChecked.Value == false)
                {
                    // Remove deletes only the first equal entry, so a project listed twice keeps
                    // one entry.
                    mProjectList.Remove(projectCheckbox.Item2);
                }
            }

            this.DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
