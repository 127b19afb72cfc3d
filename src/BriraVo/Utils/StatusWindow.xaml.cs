using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using System.Runtime.InteropServices;

namespace BriraVo.Utils
{
  /// <summary>
  /// Interaction logic for StatusWindow.xaml
  /// </summary>
  public partial class StatusWindow : Window
  {
    // Constants that we need to pass into affect the close button
    const int GWL_STYLE = -16;   //hex constant for style changing
    /// <summary>
    /// Clearing WS_SYSMENU from the window style removes the system menu, and the title-bar close
    /// button with it.
    /// </summary>
    const int WS_SYSMENU = 0x80000; //hex constant for close button

    // the DLLImports affect the close button in the dialog, they are needed to stop the close
    [DllImport("user32.dll", SetLastError = true)]
    static extern int GetWindowLong(IntPtr hWnd, int nIndex);
    /// <summary>
    /// GetWindowLong and SetWindowLong are 32-bit style calls; the value passed is the current
    /// style with one bit cleared.
    /// </summary>
    [DllImport("user32.dll")]
    static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    /// <summary>
    /// Constructor that loads the window layout
    /// </summary>
    public StatusWindow()
    {
      // The window is built here but not shown; StartModal sets the owner, title and text before
      // Show.
      InitializeComponent();
    }

    /// <summary>
    /// Start the modal dialog
    /// </summary>
    /// <param name="parent">the main windows is usually passed in here so we don't need to calculate it</param>
    /// <param name="statusTitle">the text to use on the title bar of the window</param>
    /// <param name="statusText">the informational text to put in the dialog, which will clue the user in on what is happening</param>
    /// <returns>true if ok, false on error</returns>
    public bool StartModal(UIElement parent, string statusTitle, string statusText)
    {
      // assume success...
      bool success = true;

      // set the main window...
      Owner = Application.Current.MainWindow;

      // lock the main window from receiving clicks if it's valid
      if (Owner != null)
      {
        // Disabling the owner stands in for a modal loop: Show returns at once, unlike ShowDialog,
        // so the caller keeps running while the main window ignores input.
        Owner.IsEnabled = false;
      }

      // set the status title....
      Title = statusTitle;

      // set the status text...
      UpdateStatus(statusText);

      // center on the owner window...
      WindowStartupLocation = WindowStartupLocation.CenterOwner;

      // start it up...
      Show();

      // Always true; nothing in this method reports failure.
      return success;
    }

    /// <summary>
    /// Stop the modal dialog
    /// </summary>
    /// <returns>true if ok, false if error</returns>
    public bool StopModal()
    {
      // assume success...
      bool success = true;

      // unlock the main window so clicks are accepted again
      if (Owner != null)
      {
        // StopModal must be called for every StartModal or the main window stays disabled.
        Owner.IsEnabled = true;
      }

      // close up the window...
      Close();

      return success;
    }

    /// <summary>
    /// Update the contents in the status dialog, this is typically used to 
    /// update the status dialog text in the Connect/Disconnect code where an
    /// asynchornous operation is underway.
    /// </summary>
    /// <param name="updateString">The new string to set the consoleTextBox value to</param>
    public void UpdateStatus(string updateString)
    {
      // set the text...
      statusTextBox.Text = updateString;
    }

    /// <summary>
    /// capture the activation method to disable the close button
    /// </summary>
    /// <param name="sender">the activate sender, which we don't use</param>
    /// <param name="e">the argument for this event, which we don't use</param>
    private void Window_Activated(object sender, EventArgs e)
    {
      // get the window handle
      IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;

      // disable the close button...
      SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
    }
  }
}
