/*
 * Validation attribute for a property or field that accepts a value only when its string form
 * passes Extensions.IsValidVersion. On failure it reports the InvalidVersionFormat resource text
 * as its error message.
 */
namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid
{
    using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class VersionValidationAttribute : ValidationAttribute
    {
        public VersionValidationAttribute()
        : base()
        {
            ErrorMessage = Selbedex.AdvInstVSIntegration.Properties.AppResources.InvalidVersionFormat;
        }

        public override bool IsValid(object value)
        {
            // A null value counts as invalid, so an empty property fails validation rather than
            // being ignored.
            if (value == null)
            {
                return false;
            }
            return Extensions.IsValidVersion(value.ToString());
        }
    }
}
