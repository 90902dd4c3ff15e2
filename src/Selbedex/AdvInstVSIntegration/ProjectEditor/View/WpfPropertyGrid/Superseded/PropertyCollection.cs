/*
 * Turns an object's browsable properties into an observable list of PropertyData entries for the
 * property grid. Each entry wraps the object, the reflected property and its descriptor, and every
 * entry gets the same read-only flag.
 */
namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Reflection;

    public class PropertyCollection : ObservableCollection<PropertyData>
    {
        public PropertyCollection(object obj, bool aIsReadOnly = false)
        {
            var t = obj.GetType();
            var properties = TypeDescriptor.GetProperties(obj);
            foreach (PropertyDescriptor propertDesc in properties)
            {
                if (propertDesc.IsBrowsable)
                {
                    // The lookup by name finds only public properties of the runtime type. A
                    // descriptor with no matching public property is skipped and never appears in
                    // the list.
                    PropertyInfo pi = t.GetProperty(propertDesc.Name);
                    if (null != pi)
                    {
                        var pd = new PropertyData(obj, pi, propertDesc);
                        pd.IsReadOnly = aIsReadOnly;
                        Add(pd);
                    }
                }
            }

        }
    }
}
