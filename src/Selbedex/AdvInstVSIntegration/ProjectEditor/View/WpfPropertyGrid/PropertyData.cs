namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.ComponentModel.DataAnnotations;
	using System.Linq;
	using System.Reflection;
	using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel;

	/// <summary>
	/// One row of the property grid: a browsable property of the owner, read and written through
	/// reflection. Its names and texts come from the property's attributes.
	/// </summary>
	public class PropertyData : Notifiable, INotifyDataErrorInfo
	{
		#region .Init

		private readonly object mOwner;
		private readonly PropertyInfo mInfo;
		private readonly PropertyDescriptor mDescriptor;
		private bool mIsReadOnly;
		private string mError;

		/// <summary>
		/// The owner's change notices for this property re-read the row, so a value the owner changes
		/// by itself (a product code after a new version) is shown. The weak subscription lets rows
		/// that the owner replaced be collected.
		/// </summary>
		public PropertyData(object aOwner, PropertyInfo aInfo, PropertyDescriptor aDescriptor)
		{
			this.mOwner = aOwner;
			this.mInfo = aInfo;
			this.mDescriptor = aDescriptor;

			INotifyPropertyChanged notifier = aOwner as INotifyPropertyChanged;
			if (null != notifier)
				PropertyChangedEventManager.AddHandler(notifier, this.OwnerPropertyChanged, aInfo.Name);
		}

		private void OwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.NotifyPropertyChanged("Value");
		}

		#endregion

		#region Properties

		public string DisplayName
		{
			get { return this.mDescriptor.DisplayName; }
		}

		public string Category
		{
			get { return this.mDescriptor.Category; }
		}

		public string Description
		{
			get { return this.mDescriptor.Description; }
		}

		public Type PropertyType
		{
			get { return this.mInfo.PropertyType; }
		}

		/// <summary>
		/// A row is read-only when it is set so or when the property itself is ([ReadOnly(true)] or
		/// no setter).
		/// </summary>
		public bool IsReadOnly
		{
			get { return this.mIsReadOnly || this.mDescriptor.IsReadOnly; }
			set { this.mIsReadOnly = value; }
		}

		/// <summary>
		/// A value that fails one of the property's validation attributes is not written to the
		/// owner; the row reports the attribute's message as its error instead.
		/// </summary>
		public object Value
		{
			get { return this.mInfo.GetValue(this.mOwner, null); }
			set
			{
				ValidationAttribute failed = this.mInfo.GetCustomAttributes(typeof(ValidationAttribute), true)
					.Cast<ValidationAttribute>().FirstOrDefault(a => !a.IsValid(value));
				this.mError = (null != failed) ? failed.ErrorMessage : null;
				if (null != this.ErrorsChanged)
					this.ErrorsChanged(this, new DataErrorsChangedEventArgs("Value"));

				if (null == failed)
				{
					this.mInfo.SetValue(this.mOwner, value, null);
					this.NotifyPropertyChanged("Value");
				}
			}
		}

		#endregion

		#region INotifyDataErrorInfo

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		public bool HasErrors
		{
			get { return null != this.mError; }
		}

		public IEnumerable GetErrors(string propertyName)
		{
			return (null != this.mError) ? new[] { this.mError } : null;
		}

		#endregion
	}
}
