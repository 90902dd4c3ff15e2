/*
 * Lets the user choose an icon file, either by typing a path or through an open-file dialog, and
 * shows the file's associated icon as a preview. The SelectedIcon dependency property and the path
 * text box are kept in step in both directions. A change to the property fills the text box, and
 * typing in the text box sets the property. Two guard flags stop each side from writing back into
 * the other and looping.
 */
namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid
{
    using System.Drawing;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using System.Drawing.Imaging;
    using System.Windows.Media.Imaging;
    using Microsoft.Win32;


    /// <summary>
    /// Interaction logic for IconSelectControl.xaml
    /// </summary>
    public partial class IconSelectControl : UserControl
    {
        /// <summary>
        /// True while a text box edit is writing SelectedIcon, so that the change callback leaves
        /// the text box and preview alone.
        /// </summary>
        private bool mUpdateGuard;
        /// <summary>
        /// True while the change callback is writing the text box, so that TextChanged does not
        /// push the same path back into SelectedIcon.
        /// </summary>
        private bool mUpdateGuardDepProp;

        public static readonly DependencyProperty SelectedIconProperty =
            DependencyProperty.Register("SelectedIcon", typeof(SIcon), typeof(IconSelectControl),
                    new FrameworkPropertyMetadata(default(SIcon)
                        , new PropertyChangedCallback(OnSelectedIconChanged))
                );

        /// <summary>
        /// When the path names an existing file, the callback shows the path and builds a preview
        /// from the file's associated icon. Changes that come from typing return before this, so a
        /// half-typed or missing path leaves the old preview and the typed text untouched.
        /// </summary>
        private static void OnSelectedIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool sourceIsSet = false;
            IconSelectControl isc = (IconSelectControl)d;
            if(isc.mUpdateGuard)
            {
                return;
            }

            isc.mUpdateGuardDepProp = true;
            SIcon icon = (SIcon)e.NewValue;

            if (File.Exists(icon.Path))
            {
                isc.IconPathEditor.Text = icon.Path;
                if (!string.IsNullOrWhiteSpace(icon.Path))
                {
                    System.Drawing.Icon sysicon = System.Drawing.Icon.ExtractAssociatedIcon(icon.Path);
                    if (sysicon != null)
                    {
                        System.Drawing.Bitmap bitmap = sysicon.ToBitmap();
                        MemoryStream memory = new MemoryStream();
                        bitmap.Save(memory, ImageFormat.Png);
                        // The PNG copy is all that is kept; the GDI objects are released.
                        bitmap.Dispose();
                        sysicon.Dispose();
                        BitmapImage bitmapimage = new BitmapImage();
                        bitmapimage.BeginInit();
                        // Save leaves the stream positioned at its end. BitmapImage reads from the
                        // current position, so the stream has to be rewound first.
                        memory.Seek(0, System.IO.SeekOrigin.Begin);
                        bitmapimage.StreamSource = memory;
                        bitmapimage.EndInit();
                        isc.IconShow.Source = bitmapimage;
                        sourceIsSet = true;

                    }
                }
            }
            // This branch runs when the file does not exist or no icon could be extracted, and it
            // clears both the preview and the path text.
            if(!sourceIsSet)
            {
                isc.IconShow.Source = null;
                isc.IconPathEditor.Text = string.Empty;
            }
            isc.mUpdateGuardDepProp = false;
        }

        public SIcon SelectedIcon
        {
            get { return (SIcon)GetValue(SelectedIconProperty); }
            set { SetValue(SelectedIconProperty, value); }
        }

        public IconSelectControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If the dialog is cancelled, ShowDialog returns false and the selection does not change.
        /// Confirming sets SelectedIcon, and the change callback then fills the text box while the
        /// guard is set.
        /// </summary>
        private void SelIconBtnClick(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // Show open file dialog box
            if (dlg.ShowDialog().Value)
            {
                SelectedIcon = new SIcon(dlg.FileName);
            }
        }

        /// <summary>
        /// Same forwarding as in the bordered text box, but the target is the DockPanel that
        /// directly contains the text box.
        /// </summary>
        private void MouseUpDownEventForwarding(object sender, MouseButtonEventArgs e, RoutedEvent evFwd)
        {
            TextBox txtBx = sender as TextBox;
            if (null != txtBx)
            {
                DockPanel brd = txtBx.Parent as DockPanel;
                if (null != brd)
                {
                    MouseButtonEventArgs mClickArgs =
                        new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton);
                    mClickArgs.RoutedEvent = evFwd;
                    brd.RaiseEvent(mClickArgs);
                }
            }
        }

        private void IconPathEditorPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            MouseUpDownEventForwarding(sender, e, MouseUpEvent);
        }

        private void IconPathEditorPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            MouseUpDownEventForwarding(sender, e, MouseDownEvent);
        }

        /// <summary>
        /// Each text change that does not come from the change callback creates a new SIcon from
        /// the typed text. For example, typing "a.ico" sets SelectedIcon five times.
        /// </summary>
        private void IconPathEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(mUpdateGuardDepProp)
            {
                return;
            }
            
            mUpdateGuard = true;
            SelectedIcon = new SIcon(IconPathEditor.Text);
            mUpdateGuard = false;
        }
    }
}
