namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid
{
	using System.Windows.Controls;

	/// <summary>
	/// Shows the Properties (a PropertyCollection) of its data context, grouped by category, with
	/// an editor per row and the selected row's description below.
	/// </summary>
	public partial class PropertyGrid : UserControl
	{
		#region .Init

		public PropertyGrid()
		{
			this.InitializeComponent();
		}

		#endregion
	}
}
