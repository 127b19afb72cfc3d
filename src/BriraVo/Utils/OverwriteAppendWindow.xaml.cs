/*
 * Asks whether to overwrite or append and reports the choice through Result, which stays Cancel
 * unless a button handler sets it; the constructor shows the system exclamation icon in the
 * dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace BriraVo.Utils
{
    /// <summary>
    /// Interaction logic for OverwriteAppendWindow.xaml
    /// </summary>
    public partial class OverwriteAppendWindow : Window
    {
        public enum ResultValue
        {
            Overwrite,
            Append,
            Cancel
        }
        public ResultValue Result { get { return result; } }
        ResultValue result = ResultValue.Cancel;
        public OverwriteAppendWindow()
        {
            InitializeComponent();

            // The icon handle is converted into a WPF image source so the XAML image element can
            // display it.
            System.Drawing.Icon sysicon = System.Drawing.SystemIcons.Exclamation;

            System.Windows.Media.ImageSource icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                sysicon.Handle,
                System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            this.messageBoxIconImage.Source = icon;
        }

        private void Overwrite_Click(object sender, RoutedEventArgs e)
        {
            result = ResultValue.Overwrite;
            // Setting DialogResult to true makes ShowDialog return true for both Overwrite and
            // Append, so callers read Result to tell them apart.
            DialogResult = true;
            this.Close();
        }

        private void Append_Click(object sender, RoutedEventArgs e)
        {
            result = ResultValue.Append;
            DialogResult = true;
            this.Close();
        }
    }
}
