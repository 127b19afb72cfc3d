using System.Windows;

namespace TagReaderApp
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
    public partial class App : Application
    {
    }
}
