/*
 * Property grid view model that builds its property collection from itself, read-only when there
 * is no project or the project is read-only, groups it by Category, and rebuilds it whenever the
 * project's read-only state changes.
 */
using System.Windows.Data;
using System.ComponentModel;

using Selbedex.AdvInstVSIntegration.VsPackage.Utils;
using Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner
{
    public class AdvinstPropertyGridViewModel : AdvinstDataViewModel
    {
        PropertyCollection mProperties;

        [Browsable(false)]
        public PropertyCollection Properties { get { return mProperties; } }

        public AdvinstPropertyGridViewModel(IAdvinstDataProvider aDataProvider) : base(aDataProvider)
        {
            mProperties = new PropertyCollection(this, Project == null || Project.IsReadOnly);

            CollectionViewSource.GetDefaultView(this.Properties).
            GroupDescriptions.Add(new PropertyGroupDescription(@"Category"));
            if (Project != null)
            {
                // Subscribed only when a project exists now; a project that arrives later is
                // hooked up through RegisterProjectEvents.
                Project.ReadOnlyChanged += ReadOnlyChanged;
            }
        }

        protected override void RegisterProjectEvents()
        {
            // Removed first, so a project is never subscribed to twice.
            Project.ReadOnlyChanged -= ReadOnlyChanged;
            Project.ReadOnlyChanged += ReadOnlyChanged;
        }

        protected override void Dispose(bool aDispose)
        {
            base.Dispose(aDispose);
            if (Project != null)
            {
                Project.ReadOnlyChanged -= ReadOnlyChanged;
            }
        }

        void ReadOnlyChanged(object sender, bool aValue)
        {
            Refresh();
        }

        /// <summary>
        /// Refills the existing collection in place instead of replacing it, so the grouped default
        /// view set up in the constructor stays on the same instance, then signals Properties for
        /// bindings.
        /// </summary>
        protected void Refresh()
        {
            mProperties.Clear();
            foreach (PropertyData lData in new PropertyCollection(this, Project == null || Project.IsReadOnly))
            {
                mProperties.Add(lData);
            }
            NotifyPropertyChanged(@"Properties");
        }
    }
}
