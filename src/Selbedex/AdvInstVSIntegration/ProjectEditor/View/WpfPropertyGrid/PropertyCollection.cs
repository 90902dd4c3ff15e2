namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid
{
	using System.Collections.ObjectModel;
	using System.Reflection;
	using System.ComponentModel;

	public class PropertyCollection : ObservableCollection<PropertyData>
	{
		/// <summary>
		/// Only browsable descriptors that match a public property on the runtime type are added.
		/// aIsReadOnly applies to every entry, and a null aOwner throws.
		/// </summary>
		public PropertyCollection(object aOwner, bool aIsReadOnly = false) : base()
		{
			System.Type ownerType = aOwner.GetType();
			foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(aOwner))
			{
				if (descriptor.IsBrowsable)
				{
					PropertyInfo prInfo = ownerType.GetProperty(descriptor.Name);
					if (null != prInfo)
					{
						PropertyData pdata = new PropertyData(aOwner, prInfo, descriptor);
						pdata.IsReadOnly = aIsReadOnly;
						this.Add(pdata);
					}
				}
			}
		}
	}
}
