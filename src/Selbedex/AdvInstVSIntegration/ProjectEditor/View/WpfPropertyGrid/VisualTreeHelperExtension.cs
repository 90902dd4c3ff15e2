/*
 * Walks up the visual tree from an element and returns the nearest ancestor of type T, never the
 * starting element itself, or null when none exists.
 */
namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid
{
	using System.Windows;
	using System.Windows.Media;

	public static class VisualTreeHelperExtension
	{
		public static T FindAncestor<T>(DependencyObject dependencyObject)
			where T : class
		{

			DependencyObject target = dependencyObject;
			do
			{
				target = VisualTreeHelper.GetParent(target);
			}
			while (target != null && !(target is T));
			return target as T;
		}
	}
}
