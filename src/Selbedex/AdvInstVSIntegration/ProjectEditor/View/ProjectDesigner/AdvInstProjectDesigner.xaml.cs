/*
 * Hosts the installer project designer. It builds a view model from the data provider and shows or
 * hides the digital signature tab when the project reports a signature update. Whenever the
 * provider reports a new state, it can cover the blurred, grayscaled designer with an overlay.
 * Holding Ctrl while turning the mouse wheel zooms the main panel. Dispose releases the view model
 * and removes both event subscriptions.
 */
using System.Windows;
using System.Windows.Controls;
using Selbedex.AdvInstVSIntegration.ExtUtils;
using Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel.ProjectDesigner;
using Selbedex.AdvInstVSIntegration.VsPackage.Utils;
using System;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Input;

namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.ProjectDesigner
{
    /// <summary>
    /// Interaction logic for AdvInstProjectDesigner.xaml
    /// </summary>
public partial class AdvInstProjectDesigner : UserControl, IDisposable
{

    /// <summary>
    /// The digital signature tab is shown only when the running COM server version is at least
    /// 20.2, so a server at 20.2.0 qualifies.
    /// </summary>
    static readonly Version kDigiSignSupportVersion = new Version(20, 2);

    /// <summary>
    /// Zoom limits are checked before each step is applied, so zooming stops once the scale has
    /// reached either bound.
    /// </summary>
    const double kMinZoom = 0.5;
    const double kMaxZoom = 2;

    /// <summary>
    /// Position of the digital signature tab among the items of the designer's view selector.
    /// </summary>
    const int kDigiSignViewIndex = 1;

    /// <summary>
    /// The overlay currently in mainPanel, or null when the state needs none. It is kept so
    /// UpdateView can remove it before adding the next one.
    /// </summary>
    Control mDisableOverlay;

    IAdvinstDataProvider mAdvinstDataProvider;

    public AdvInstProjectDesigner(IAdvinstDataProvider aAdvinstDataProvider, AIPathFromRegistry.AdvinstState aAdvinstState)
    {
      this.InitializeComponent();
      this.DataContext = new ProjectDesignerViewModel(aAdvinstDataProvider);

      mAdvinstDataProvider = aAdvinstDataProvider;
      // This subscription is removed again in Dispose(bool).
      mAdvinstDataProvider.AdvinstStateChanging += OnAdvinstStateChanging;

      // Only the project present at construction gets the signature handler. With no project,
      // nothing is attached.
      AttachProjectLoadedHandlers(aAdvinstDataProvider.AdvinstProject);
      UpdateView(aAdvinstState);
    }

    void OnAdvinstStateChanging(object aSender, VsIntegration.StateChangedEventArgs aArgs)
    {
        UpdateView(aArgs.NewValue);
    }

    void AttachProjectLoadedHandlers(AdvinstProjectExtender aProject)
    {
        if (aProject == null)
          return;

        aProject.DigiSignUpdated += Project_DigiSignUpdated;
    }

    private void Project_DigiSignUpdated(object sender, ProjectEventArgs e)
    {
        AdvinstProjectExtender project = sender as AdvinstProjectExtender;
        if (project == null) { return; }

        this.ShowDigiSignView(ComServerLauncher.Instance.CurrentVersion >= kDigiSignSupportVersion);
    }

        private void ShowDigiSignView(Boolean aShow)
    {
        (mDesigner.ViewSelector.Items[kDigiSignViewIndex] as TabItem).Visibility = aShow ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Effects and any earlier overlay are cleared first, so repeated state changes never stack
    /// overlays or leave a stale blur. Only when BuildStateOverlay returns a control are a blur of
    /// radius 5 and a grayscale effect applied. The overlay is then spanned over two rows of
    /// mainPanel.
    /// </summary>
    void UpdateView(AIPathFromRegistry.AdvinstState aState)
    {
        BlurPanel.Effect = null;
        DesignerGrid.Effect = null;

        if (mDisableOverlay != null)
        {
            mainPanel.Children.Remove(mDisableOverlay);
        }

        mDisableOverlay = BuildStateOverlay(aState);
        if (mDisableOverlay == null) { return; }

        BlurPanel.Effect = new BlurEffect() { Radius = 5 };
        DesignerGrid.Effect = new GrayscaleEffect();

        Grid.SetRowSpan(mDisableOverlay, 2);
        mainPanel.Children.Add(mDisableOverlay);
    }

    /// <summary>
    /// NotInstalled maps to the install overlay and FloatingLicense maps to the license overlay.
    /// Every other state returns null, which leaves the designer usable.
    /// </summary>
    Control BuildStateOverlay(AIPathFromRegistry.AdvinstState aState)
    {
        if (aState == AIPathFromRegistry.AdvinstState.NotInstalled)
            return new AdvinstNotInstalledOverlay();

        if (aState == AIPathFromRegistry.AdvinstState.FloatingLicense)
            return new FloatingLicenseOverlay(mAdvinstDataProvider);

        return null;
    }

    public void Dispose()
    {
      this.Dispose(true);
    }
    /// <summary>
    /// Releases the view model and unsubscribes from the provider and from whichever project the
    /// provider exposes at this moment.
    /// </summary>
    protected virtual void Dispose(bool aDispose)
    {
      (this.DataContext as ProjectDesignerViewModel).Dispose();
      mAdvinstDataProvider.AdvinstStateChanging -= OnAdvinstStateChanging;
      if (mAdvinstDataProvider.AdvinstProject != null)
        mAdvinstDataProvider.AdvinstProject.DigiSignUpdated -= Project_DigiSignUpdated;
    }

    /// <summary>
    /// Zooms only when Control is the sole modifier held, so Ctrl+Shift does nothing. Each notch
    /// moves the scale by 0.05 whatever its Delta size. For example, ten upward notches from 1.0
    /// reach 1.5. The event stays unhandled when not zooming, so normal scrolling still works.
    /// </summary>
    void OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (Keyboard.Modifiers != ModifierKeys.Control) { return; }

        // The ScaleTransform is created on first use and reused on later calls.
        var scaleTransform = this.mainPanel.LayoutTransform as ScaleTransform;
        if (scaleTransform == null)
        {
            scaleTransform = new ScaleTransform(1.0, 1.0);
            this.mainPanel.LayoutTransform = scaleTransform;
        }

        double delta = e.Delta > 0 ? 0.05 : -0.05;

        bool toHigh = delta > 0 && scaleTransform.ScaleX >= kMaxZoom;
        bool toLow = delta < 0 && scaleTransform.ScaleX <= kMinZoom;
        if (toHigh || toLow) { return; }

        scaleTransform.ScaleX += delta;
        scaleTransform.ScaleY += delta;
        e.Handled = true;
    }
}
}
