/*
 * A validation attribute that checks the value's string form with Extensions.IsValidVersion and
 * reports the InvalidVersionFormat resource text on failure.
 */
namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid
{
	using System;
	using System.ComponentModel.DataAnnotations;
	using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel;
	using Selbedex.AdvInstVSIntegration.Properties;

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class VersionValidationAttribute : ValidationAttribute
	{
		public VersionValidationAttribute()
		{
			this.ErrorMessage = AppResources.InvalidVersionFormat;
		}

		public override bool IsValid(object value)
		{
			// A null value fails outright instead of counting as empty.
			if (null == value)
				return false;
			//Validate is not static C# cannot override static methods
			return Extensions.IsValidVersion(value.ToString());
		}
	}
}
