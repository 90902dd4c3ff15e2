namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid
{
	using System.Collections.ObjectModel;
	using System.Reflection;
	using System.ComponentModel;

	public class PropertyCollection : ObservableCollection<PropertyData>
	{
		/// <summary>
		/// Only browsable descriptors that match a public property on the runtime type are added.
		/// aIsReadOnly applies to every entry, and a null obj throws.
		/// </summary>
		public PropertyCollection(object obj, bool aIsReadOnly = false) : base()
		{
			System.Type objType = obj.GetType();
			foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(obj))
			{
				if (descriptor.IsBrowsable)
				{
					PropertyInfo prInfo = objType.GetProperty(descriptor.Name);
					if (null != prInfo)
					{
						PropertyData pdata = new PropertyData(obj, prInfo, descriptor);
						pdata.IsReadOnly = aIsReadOnly;
						this.Add(pdata);
					}
				}
			}
		}
	}
}
