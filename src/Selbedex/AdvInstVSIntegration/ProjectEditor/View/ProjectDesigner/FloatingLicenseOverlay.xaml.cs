/*
 * Overlay for the floating-license state. Its button asks the data provider to acquire a license,
 * and the provider decides what happens next.
 */
using System.Windows;
using System.Windows.Controls;
  
namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner
{
    /// <summary>
    /// Interaction logic for FloatingLicenseOverlay.xaml
    /// </summary>
public partial class FloatingLicenseOverlay : UserControl
{ 
    IAdvinstDataProvider mDataProvider; 
 
    public FloatingLicenseOverlay(IAdvinstDataProvider aDataProvider)
    {
      this.InitializeComponent(); 
      mDataProvider = aDataProvider; 
    }
 
    void Button_Click(object sender, RoutedEventArgs e)
    {
        mDataProvider.AcquireLicense(); 
    }
} 
}
