/*
 * A user control that edits an SIcon in the SelectedIcon dependency property through a path text
 * box, a browse button and an image preview. Any assignment of the property runs
 * OnSelectedIconChanged, which writes the path into the text box and shows the file's associated
 * icon, or clears both. Typed text flows back as a new SIcon. The two guard flags stop each side
 * from re-entering the other.
 */
namespace Selbedex.AdvInstVSIntegration.ProjectEditor.View.WpfPropertyGrid
{
	using System.IO;

	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using Microsoft.Win32;
	using System.Drawing;
	using System.Windows.Media.Imaging;
	using System.Drawing.Imaging;

	/// <summary>
	/// Interaction logic for IconSelectControl.xaml
	/// </summary>
	public partial class IconSelectControl : UserControl
	{
		public static readonly DependencyProperty SelectedIconProperty = DependencyProperty.Register(
			"SelectedIcon", typeof(SIcon),
			typeof(IconSelectControl), new FrameworkPropertyMetadata(new SIcon(), OnSelectedIconChanged));

		//variable that prevents cross calls in UI events
		bool mUpdateGuard =	false;
		/// <summary>
		/// Set only while OnSelectedIconChanged runs, so the TextChanged handler ignores the text
		/// that the callback writes.
		/// </summary>
		bool mUpdateGuardDepProp = false;

		#region .Init

		public IconSelectControl()
		{
			this.InitializeComponent();
		}

		private static void OnSelectedIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			bool iconDisplayed = false;
			IconSelectControl ctrl = (IconSelectControl)d;
			// When the change came from typing, the callback stops here, so a half-typed path to a
			// file that does not exist yet is not wiped from the editor.
			if (ctrl.mUpdateGuard)
				return;
			ctrl.mUpdateGuardDepProp = true;

			SIcon si = (SIcon)e.NewValue;
			// File.Exists is false for a null or empty path, which sends those values to the
			// clearing branch below.
			if (File.Exists(si.Path))
			{
				ctrl.IconPathEditor.Text = si.Path;
				if (!string.IsNullOrWhiteSpace(si.Path))
				{
					//extract and display icon
					System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(si.Path);

					if (icon != null)
					{
						Bitmap bitmap = icon.ToBitmap();
						// The icon is re-encoded as PNG in memory so the WPF image can load it
						// from that stream.
						MemoryStream stream = new MemoryStream();
						bitmap.Save(stream, ImageFormat.Png);
						// The PNG copy is all that is kept; the GDI objects are released.
						bitmap.Dispose();
						icon.Dispose();
						BitmapImage bimage = new BitmapImage();
						bimage.BeginInit();
						// Rewound because Save leaves the position at the end of the written data.
						stream.Seek(0, SeekOrigin.Begin);
						bimage.StreamSource = stream;
						bimage.EndInit();
						ctrl.IconShow.Source = bimage;
						iconDisplayed = true;
					}
				}
			}
			

			if (!iconDisplayed)
			{
				ctrl.IconShow.Source = null;
				ctrl.IconPathEditor.Text = string.Empty;
			}
			ctrl.mUpdateGuardDepProp = false;
		}

		#endregion

		#region INT dependency Prop

		public SIcon SelectedIcon
		{
			get { return (SIcon)GetValue(SelectedIconProperty); }
			set { SetValue(SelectedIconProperty, value); }
		}

		#endregion


		#region UI Events

		private void SelIconBtnClick(object sender, RoutedEventArgs e)
		{

			OpenFileDialog dlg = new OpenFileDialog();
			bool? userClickedOK = dlg.ShowDialog();
			if (userClickedOK.Value == true)
			{
				SelectedIcon = new SIcon(dlg.FileName);
			}
		}

		private void MouseUpDownEventForwarding(object sender, MouseButtonEventArgs e, RoutedEvent evFwd)
		{
			TextBox tb = sender as TextBox;
			if (null != tb)
			{
				DockPanel dp = tb.Parent as DockPanel;
				if (null != dp)
				{
					MouseButtonEventArgs mouseEv = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton);
					mouseEv.RoutedEvent = evFwd;
					dp.RaiseEvent(mouseEv);
				}
			}
		}

		private void IconPathEditorPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			this.MouseUpDownEventForwarding(sender, e, UIElement.MouseUpEvent);
		}

		private void IconPathEditorPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			this.MouseUpDownEventForwarding(sender, e, UIElement.MouseDownEvent);
		}

		private void IconPathEditor_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (this.mUpdateGuardDepProp)
				return;

			this.mUpdateGuard = true;
			// With the guard set, the property changes but the callback returns at once instead of
			// rewriting the text box being typed in.
			this.SelectedIcon = new SIcon(this.IconPathEditor.Text);
			this.mUpdateGuard = false;
		}
		#endregion
	}
}
