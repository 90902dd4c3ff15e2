/*
 * A value type holding one file path, which ToString returns unchanged.
 */
namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid
{

	public struct SIcon
	{
		public string Path;
		public SIcon(string aPath)
		{
			this.Path = aPath;
		}

		public override string ToString()
		{
			return Path;
		}
	}
}
