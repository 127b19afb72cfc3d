using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BriraVo.UI
{
    /// <summary>
    /// This is the base class for panels that show tag data and are driven by start, stop, update
    /// and reset calls.
    /// </summary>
    public abstract class BaseUIDataControl : UserControl
    {
        public abstract void Reset(TagReader newReader = null);
        public abstract void StartData();
        public abstract void StopData();
        public abstract bool UpdateData(List<BraviRenTag> tagList);

        public virtual bool CanStartData()
        {
            return true;
        }

        /// <summary>
        /// Finds the list item whose container holds the given point by walking up the visual tree
        /// from the element that was hit. It returns null when the point hits nothing or reaches
        /// the list box itself before finding a container.
        /// </summary>
        public static object GetDataFromListBox(ListBox source, Point point)
        {
            if (source.InputHitTest(point) is UIElement element)
            {
                object data = DependencyProperty.UnsetValue;
                while (data == DependencyProperty.UnsetValue)
                {
                    data = source.ItemContainerGenerator.ItemFromContainer(element);

                    if (data == DependencyProperty.UnsetValue)
                    {
                        // If the element has no UIElement parent, element becomes null.
                        element = VisualTreeHelper.GetParent(element) as UIElement;
                    }

                    // Reaching the ListBox, or the top of the walk without it, means the point was
                    // on the list's own chrome, not on an item.
                    if (element == null || element == source)
                    {
                        return null;
                    }
                }

                if (data != DependencyProperty.UnsetValue)
                {
                    return data;
                }
            }
            return null;
        }

    }
}
