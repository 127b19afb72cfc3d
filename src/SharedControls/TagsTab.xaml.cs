using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.ComponentModel;

using BriraVo;
using BriraVo.UI;

namespace SharedControls
{
  /// <summary>
  /// Interaction logic for TagsTab.xaml
  /// </summary>
  public partial class TagsTab : BaseUIDataControl
  {
    /// <summary> The ListViewItem column header we're sorting on. </summary>
    private GridViewColumnHeader listViewSortCol;
    /// <summary> The adorner we'll use to draw the column header's sort direction. </summary>
    private SortAdorner listViewSortAdorner;

    /// <summary> 
    /// Constructor 
    /// </summary>
    public TagsTab()
    {
      // The ListView starts empty; rows only appear once StartData or UpdateData runs.
      InitializeComponent();
    }

    /// <summary>
    /// Clear the window in preparation for a new read
    /// </summary>
    public override void Reset(TagReader newReader = null)
    {
      // Invoke blocks until the UI thread has cleared the list, so a caller on a reader thread can
      // rely on the list being empty once this returns.
      tagsListView.Dispatcher.Invoke(new Action(() => { tagsListView.Items.Clear(); }));
    }

    /// <summary>
    /// Start the read data, clear the list and add a placeholder "Searching for tags..." row.
    /// </summary>
    public override void StartData()
    {
      // clear all the old data and get ready for new
      Reset();

      // placeholder to show we're working...
      var findingString = new { Index = "Searching for tags...", Epc = "", Model = "", Antenna = "", Frequency = "", RssiCode = "", SensorCode = "", TempDegC = "", TempCode = "", TimeStamp = "", Count = "", FarsensResistance = "", FarsensSoilMoisture = "" };
      // This Add runs on the calling thread without a Dispatcher hop, so StartData must be called
      // from the UI thread.
      tagsListView.Items.Add(findingString);

      return;
    }

    /// <summary>
    /// Stop the data read, currently does nothing
    /// </summary>
    public override void StopData()
    {
    }

    /// <summary>
    /// Update the Tags tab with new data
    /// </summary>
    /// <param name="tagList">the list of found tags</param>
    /// <returns>always true once the display has been updated</returns>
    public override bool UpdateData(List<BraviRenTag> tagList)
    {
      // make sure we have valid data for updating...
      if ((tagList == null) || (tagList.Count <= 0))
      {
        // An empty or null list shows the placeholder row again instead of an empty table, and
        // still returns true.
        tagsListView.Dispatcher.Invoke(() =>
        {
          tagsListView.Items.Clear();

          // The anonymous row carries every column property as an empty string so each bound
          // column resolves and shows blank.
          var findingString = new { Index = "Searching for tags...", Epc = "", Model = "", Antenna = "", Frequency = "", RssiCode = "", SensorCode = "", TempDegC = "", TempCode = "", TimeStamp = "", Count = "", FarsensResistance = "", FarsensSoilMoisture = "" };
          tagsListView.Items.Add(findingString);
        });
        return true;
      }

      // Update the tags displayed on our Dispatcher's thread
      tagsListView.Dispatcher.Invoke(() =>
      {
      // clear all the old data and get ready for new
      tagsListView.Items.Clear();

      // add the new entries, update their all to the tag number
      int tagNum = 1;
      foreach (BraviRenTag tag in tagList)
      {
        // Index is rewritten on every update, so row numbers follow the order of tagList and not
        // any earlier numbering.
        tag.Index = tagNum;
        tagsListView.Items.Add(tag);
        tagNum++;
      }

        // Items.Clear drops nothing from SortDescriptions, but the sort is applied again after
        // refilling so new rows follow the chosen column.
        UpdateListSorting();
      });
      
      return true;
    }

    /// <summary>
    /// Add the sorting tag to the ListViewItem so we can sort on it, this must be called when we finish loading data
    /// or when the button is clicked. This is needed to update the sorting order on the data.
    /// </summary>
    private void UpdateListSorting()
    {
      // if there was a sorting column stored add the sorting indicator
      if ((listViewSortCol != null) && (listViewSortAdorner != null))
      {
        // The header Tag must match a property name on the row objects, since SortDescription
        // sorts by that name.
        string sortBy = listViewSortCol.Tag.ToString();

        ListSortDirection dir = listViewSortAdorner.Direction;
        // Only one sort key is kept at a time; clearing first stops an older column from acting as
        // a tie-breaker.
        tagsListView.Items.SortDescriptions.Clear();
        tagsListView.Items.SortDescriptions.Add(new SortDescription(sortBy, dir));
      }
    }

    /// <summary>
    /// catch the column header clicks and set the sorting of this column ascending/descending on repeated clicks
    /// </summary>
    /// <param name="sender">the sender of the click message</param>
    /// <param name="e">the event that was sent</param>
    private void ListViewColumnHeader_Click(object sender, RoutedEventArgs e)
    {
      // turn sender back into our column header type
      GridViewColumnHeader column = sender as GridViewColumnHeader;

      // If there was a sort, we remove it to reset the sort when clicked
      if (listViewSortCol != null)
      {
        // The adorner is removed from the old header before a new one is added, otherwise both
        // headers would show arrows.
        AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
        tagsListView.Items.SortDescriptions.Clear();
      }

      // establish the default sorting direction
      ListSortDirection newDir = ListSortDirection.Ascending;

      // if this is the same column and the direction isn't the default, then we'll flip the sorting direction
      // this lets the user click on the column header to toggle sorting order
      if ((listViewSortCol == column) && (listViewSortAdorner.Direction == newDir))
        newDir = ListSortDirection.Descending;

      // save the current sorting as our default state
      listViewSortCol = column;

      // create a new rendering class for our sorting
      listViewSortAdorner = new SortAdorner(listViewSortCol, newDir);

      // add the rendering to the list header
      AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);

      // update the row sort values and the sorting list
      UpdateListSorting();
    }

    /// <summary>
    /// This class encapsulates the information needed to adorn the column header of our list view.
    /// In this case we're rendering the sort indicator (ascending/descending)
    /// At the end of the class we hardcode the geometry for our rendering,
    /// this is the shape needed to draw the two arrows.
    /// </summary>
    public class SortAdorner : Adorner
    {
      /// <summary> The geometry needed to draw the sorted ascending arrow </summary>
      private static Geometry ascGeometry = Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");
      /// <summary> The geomatry needed to draw the sorted descending arrow </summary>
      private static Geometry descGeometry = Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

      /// <summary> Get the sorting direction </summary>
      public ListSortDirection Direction { get; private set; }

      /// <summary>
      /// Save the direction we're sorting on when drawing our sorting arrow indicators
      /// </summary>
      /// <param name="element">the column we are adorning</param>
      /// <param name="dir">the direction to indicate, ascending/descending</param>
      public SortAdorner(UIElement element, ListSortDirection dir) : base(element)
      {
        // Direction is fixed at construction; a new click builds a new adorner rather than
        // changing this one.
        Direction = dir;
        // We'll disable any clicks on these arrows so the user doesn't thing it does something directly
        this.IsHitTestVisible = false;
      }

      /// <summary>
      /// override the render to draw our indicator
      /// </summary>
      /// <param name="drawingContext"></param>
      protected override void OnRender(DrawingContext drawingContext)
      {
        // call the base class
        base.OnRender(drawingContext);

        // if our column is too small, don't draw the indicator...
        Size size = AdornedElement.RenderSize;
        // Headers under 20 pixels wide get no arrow, because the 7-unit glyph would cover the
        // header text.
        if (size.Width < 20)
          return;

        // we'll translate the column up and out to position our sorting arrows
        TranslateTransform transform = new TranslateTransform(AdornedElement.RenderSize.Width / 2 - 3.5, 1);
        // Shifting by half the width minus 3.5 centres the 7-unit-wide arrow, so a 100-pixel
        // header puts it at x = 46.5 to 53.5.
        drawingContext.PushTransform(transform);

        // get the geometry for the arrow depending on the direction
        Geometry geometry = ascGeometry;
        // Ascending uses the upward arrow and Descending the downward one.
        if (Direction == ListSortDirection.Descending)
          geometry = descGeometry;

        // render the directed geometry with a black brush to our new location in the column header
        drawingContext.DrawGeometry(Brushes.Black, null, geometry);

        // get the original, untransformed location back
        drawingContext.Pop();
      }
    }
  }
}
