/*
 * Maps a reader's GPIO inputs and outputs onto two fixed banks of eight check boxes. Reset hides
 * every box, frees every slot, then gives each GPIO number the reader reports to the first free
 * slot and shows it. Outputs are driven low as they are claimed. The Checked and Unchecked
 * handlers look up the sender among the output slots and call the reader's SetGpioOutput, and the
 * refresh button re-reads the input states into their boxes. All handlers share the reader field
 * and do nothing while it is null.
 */
using BriraVo;
using BriraVo.UI;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SharedControls
{
    public partial class GpioTab : BaseUIDataControl
    {
        //
        // Indexable controls for GPIO IO assignment
        //
        private GpioInfo[] gpioOutAssignments;
        /// <summary>
        /// Each slot pairs a box with a GPIO number, where -1 marks a free slot. Input boxes are
        /// set disabled in Reset and never enabled, so they only display state.
        /// </summary>
        private GpioInfo[] gpioInAssignments;

        //
        // Reader to control
        //
        private TagReader reader; 

        public GpioTab()
        {
            InitializeComponent();

            // Slot order follows the boxes 0 to 7. Because assignment takes the first free slot,
            // the numbers fill the boxes in the order the reader returns them.
            gpioOutAssignments = new GpioInfo[] 
            { 
                new GpioInfo { CheckBoxCtrl = gpioOut0Check, GpioNum=-1 },
                new GpioInfo { CheckBoxCtrl = gpioOut1Check, GpioNum=-1 },
                new GpioInfo { CheckBoxCtrl = gpioOut2Check, GpioNum=-1 },
                new GpioInfo { CheckBoxCtrl = gpioOut3Check, GpioNum=-1 },
                new GpioInfo { CheckBoxCtrl = gpioOut4Check, GpioNum=-1 },
                new GpioInfo { CheckBoxCtrl = gpioOut5Check, GpioNum=-1 },
                new GpioInfo { CheckBoxCtrl = gpioOut6Check, GpioNum=-1 },
                new GpioInfo { CheckBoxCtrl = gpioOut7Check, GpioNum=-1 }
            };
            gpioInAssignments  = new GpioInfo[]
            { 
                new GpioInfo { CheckBoxCtrl = gpioIn0Check, GpioNum=-1 },
                new GpioInfo { CheckBoxCtrl = gpioIn1Check, GpioNum=-1 },
                new GpioInfo { CheckBoxCtrl = gpioIn2Check, GpioNum=-1 },
                new GpioInfo { CheckBoxCtrl = gpioIn3Check, GpioNum=-1 },
                new GpioInfo { CheckBoxCtrl = gpioIn4Check, GpioNum=-1 },
                new GpioInfo { CheckBoxCtrl = gpioIn5Check, GpioNum=-1 },
                new GpioInfo { CheckBoxCtrl = gpioIn6Check, GpioNum=-1 },
                new GpioInfo { CheckBoxCtrl = gpioIn7Check, GpioNum=-1 }
            };
        }


        //
        // BaseUIDataControl Implementation
        //
        public override void Reset(TagReader newReader = null)
        {
            // The reader is stored before any box changes, so every handler sees the new reader,
            // or null, from here on. With null, all boxes stay hidden and both labels ask for a
            // reader.
            reader = newReader;
            bool hasGpioInput = false;
            bool hasGpioOutput = false;

            // Disable out GPIO controls
            foreach (GpioInfo gpioEntry in gpioOutAssignments)
            {
                gpioEntry.CheckBoxCtrl.Visibility = Visibility.Hidden;
                // Freeing every slot makes the assignment loops below start again from slot 0. A
                // box's Unchecked event sees -1 until its slot is claimed.
                gpioEntry.GpioNum = -1;
            }

            // Disable in GPIO controls
            foreach (GpioInfo gpioEntry in gpioInAssignments)
            {
                gpioEntry.CheckBoxCtrl.Visibility = Visibility.Hidden;
                gpioEntry.GpioNum = -1;
                gpioEntry.CheckBoxCtrl.IsEnabled = false;
            }

            if (newReader != null)
            {
                // Assign input GPIOs to first available CheckBox
                int[] gpioInputs = newReader.GetAvailableGpioInputs();
                if (gpioInputs != null)
                {
                    foreach (int gpioNum in gpioInputs)
                    {
                        // The state is read before a slot is looked for. With more than eight
                        // inputs, the read still happens for the extras but nothing shows it.
                        bool checkState = newReader.GetGpioInput(gpioNum);
                        try
                        {
                            // FirstOrDefault yields null once all eight slots are taken, and the
                            // null check below skips that number.
                            GpioInfo gpioEntry = gpioInAssignments.FirstOrDefault(
                                delegate(GpioInfo gpioInfo)
                                {
                                    return gpioInfo.GpioNum == -1;
                                });
                            if (gpioEntry != null && gpioEntry.CheckBoxCtrl != null)
                            {
                                // For example, input number 3 landing in the first free slot shows
                                // "GPIO In 3", is made visible, and is checked if the read
                                // returned true.
                                gpioEntry.CheckBoxCtrl.Content = gpioInCheckStr + " " + gpioNum.ToString();
                                gpioEntry.CheckBoxCtrl.Visibility = Visibility.Visible;
                                gpioEntry.CheckBoxCtrl.IsChecked = checkState;
                                gpioEntry.GpioNum = gpioNum;
                                hasGpioInput = true;
                            }
                        }
                        catch { } // Could not find entry 
                    }
                }

                // Assign output GPIOs to first available CheckBox
                int[] gpioOutputs = newReader.GetAvailableGpioOutputs();
                if (gpioOutputs != null)
                {
                    foreach (int gpioNum in gpioOutputs)
                    {
                        bool checkState = false;
                        // Every output the reader lists is driven low here, even one that then
                        // finds no free slot and gets no box.
                        newReader.SetGpioOutput(gpioNum, checkState);
                        try
                        {
                            GpioInfo gpioEntry = gpioOutAssignments.FirstOrDefault(
                                delegate(GpioInfo gpioInfo)
                                {
                                    return gpioInfo.GpioNum == -1;
                                });
                            if (gpioEntry != null && gpioEntry.CheckBoxCtrl != null)
                            {
                                gpioEntry.CheckBoxCtrl.Content = gpioOutCheckStr + " " + gpioNum.ToString();
                                gpioEntry.CheckBoxCtrl.Visibility = Visibility.Visible;
                                // If the box was checked, this line can raise Unchecked. GpioNum
                                // is assigned only on the next line, so that handler sees the
                                // slot's -1 and sends nothing; the output was driven low above.
                                gpioEntry.CheckBoxCtrl.IsChecked = checkState;
                                // Only output slots that claimed a number become clickable;
                                // unclaimed ones stay hidden.
                                gpioEntry.CheckBoxCtrl.IsEnabled = true;
                                gpioEntry.GpioNum = gpioNum;
                                hasGpioOutput = true;
                            }
                        }
                        catch { } // Could not find entry 
                    }
                }

                // Set labels based on what's been assigned
                if (hasGpioOutput)
                {
                    // The flags are set only when a number actually got a slot, not merely when
                    // the reader returned a non-empty array.
                    gpioOutStatusLabel.Content = gpioOutHasGpioStr;
                }
                else
                {
                    gpioOutStatusLabel.Content = gpioOutNoGpioStr;
                }

                if (hasGpioInput)
                {
                    gpioInStatusLabel.Content = gpioInHasGpioStr;
                }
                else
                {
                    gpioInStatusLabel.Content = gpioInNoGpioStr;
                }
            }
            else
            {
                gpioOutStatusLabel.Content = gpioOutNoReaderStr;
                gpioInStatusLabel.Content = gpioInNoReaderStr;
            }
            
        }

        public override void StartData()
        {
        }

        public override void StopData()
        {
        }

        /// <summary>
        /// The tag list is ignored. Box states change only through Reset, the refresh button, or
        /// user clicks.
        /// </summary>
        public override bool UpdateData(List<BraviRenTag> tagList)
        {
            // GPIO updates are independent of tag logging
            return true;
        }

        /// <summary>
        /// Finds the slot by check box reference and drives its output low; a free slot (-1) sends
        /// nothing. Any exception from the reader is swallowed, so the box can disagree with the
        /// hardware.
        /// </summary>
        private void gpioOutCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            if (reader == null)
            {
                return;
            }
            
            try
            {
                // The slot is matched by box reference, so one handler serves all eight output
                // boxes.
                CheckBox checkBox = sender as CheckBox;
                if (checkBox != null)
                {
                    GpioInfo gpioEntry = gpioOutAssignments.FirstOrDefault(
                        delegate(GpioInfo gpioInfo)
                        {
                            return gpioInfo.CheckBoxCtrl == checkBox;
                        });
                    if (gpioEntry != null && gpioEntry.GpioNum != -1)
                    {
                        int gpioNum = gpioEntry.GpioNum;
                        reader.SetGpioOutput(gpioNum, false);
                    }
                }
            }
            catch
            {
            }
        }

        private static string gpioOutCheckStr = "GPIO Out";
        private static string gpioInCheckStr = "GPIO In";
        private static string gpioOutHasGpioStr = "Select GPIO outputs to set or clear from reader:";
        private static string gpioInHasGpioStr = "Input GPIO available to reader:";
        private static string gpioOutNoGpioStr = "No output GPIO available from reader";
        private static string gpioInNoGpioStr = "No input GPIO available to reader";
        private static string gpioOutNoReaderStr = "Select reader on Reader tab";
        private static string gpioInNoReaderStr = "Select reader on Reader tab";

        /// <summary>
        /// Counterpart of the Unchecked handler: drives the slot's output high. When the reader
        /// does not set it, the box is cleared again.
        /// </summary>
        private void gpioOutCheck_Checked(object sender, RoutedEventArgs e)
        {
            if (reader == null)
            {
                return;
            }

            try
            {
                CheckBox checkBox = sender as CheckBox;
                if (checkBox != null)
                {
                    GpioInfo gpioEntry = gpioOutAssignments.FirstOrDefault(
                        delegate(GpioInfo gpioInfo) 
                        { 
                            return gpioInfo.CheckBoxCtrl == checkBox; 
                        });
                    if (gpioEntry != null)
                    {
                        int gpioNum = gpioEntry.GpioNum;
                        if (!reader.SetGpioOutput(gpioNum, true))
                        {
                            // Clearing the box here raises Unchecked, which drives this slot's
                            // output low through the other handler.
                            checkBox.IsChecked = false;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if (reader == null)
            {
                return;
            }

            // Only claimed input slots are read. GetGpioInput is not wrapped in a try here, so an
            // exception from the reader leaves this handler.
            foreach (GpioInfo gpioEntry in gpioInAssignments)
            {
                if (gpioEntry != null && gpioEntry.CheckBoxCtrl != null && gpioEntry.GpioNum != -1)
                {
                    bool checkState = reader.GetGpioInput(gpioEntry.GpioNum);
                    gpioEntry.CheckBoxCtrl.IsChecked = checkState;
                }
            }
        }

        /// <summary>
        /// GpioInfo is a class, so the entry that FirstOrDefault returns is the array's own slot.
        /// Setting its GpioNum in Reset changes the shared array that the handlers later search.
        /// </summary>
        class GpioInfo
        {
            public CheckBox CheckBoxCtrl { get; set; }
            public int GpioNum { get; set; }
        }
    }
}
