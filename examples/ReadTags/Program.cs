// Reads tags from the command line with the BriraVo library:
//   dotnet run --project examples/ReadTags -- <address | serial port | discover> [results]
using System;
using System.Collections.Generic;
using System.Threading;
using BriraVo;

namespace ReadTags
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Number of results to print before reading stops; an optional second argument
            // replaces the default of 3. A value of 0 or less still lets one result through, since
            // after the first result the check finds 1 >= wanted.
            int wanted = 3;
            // An argument count other than one or two, or a second argument that isn't an integer,
            // ends with exit code 2 before any reader is touched.
            if (args.Length < 1 || args.Length > 2 || (args.Length == 2 && !Int32.TryParse(args[1], out wanted)))
            {
                Console.Error.WriteLine("usage: ReadTags <address | serial port | discover> [results]");
                return 2;
            }

            TagReaderManager manager = new TagReaderManager();
            DiscoveryData selected;
            if (args[0] == "discover")
            {
                manager.InitDiscoverReaders();
                manager.DiscoverReaders();
                manager.DeinitDiscoverReaders();
                foreach (DiscoveryData found in manager.readersList)
                {
                    Console.WriteLine("Found: " + found.Name + " (" + found.ReaderType + ")");
                }
                // The first discovered reader is the one used; the check below reports a null here
                // as no reader found.
                selected = manager.GetReader(0);
            }
            else if (args[0].StartsWith("COM", StringComparison.OrdinalIgnoreCase) || args[0].StartsWith("/dev/"))
            {
                // A serial port, as the Select Reader window builds it.
                selected = new DiscoveryData() { Name = args[0], COMPort = args[0], ReaderType = TagReaderType.ThingMagic };
            }
            else
            {
                // A typed address, as the Select Reader window builds it.
                selected = new DiscoveryData() { Name = args[0], Address = args[0], IPAddress = args[0], ReaderType = TagReaderType.Any };
            }

            // Result blocks until the connection attempt finishes. Because || short-circuits,
            // SelectReader is never called with null.
            if (selected == null || !manager.SelectReader(selected).Result)
            {
                Console.Error.WriteLine(selected == null ? "No reader found." : "Could not connect to " + selected.Name + ".");
                return 1;
            }

            TagReader reader = manager.ReaderSelected;
            Console.WriteLine("Reader: " + reader.GetReaderName() + ", id " + reader.ReaderId + ", region " + reader.GetCurrentRegion());

            // Select the connected antennas, as the Readers tab does, and ask for every data type.
            for (int index = 1; index <= 8; index++)
            {
                // Each of ports 1 to 8 is set explicitly, so a port that is unavailable or has
                // nothing connected is deselected rather than left as it was.
                reader.SelectAntenna(index, reader.IsAntennaAvailable(index) && reader.IsAntennaConnected(index));
            }
            reader.ReaderDataTypes = TagReaderReadDataType.Model | TagReaderReadDataType.Temperature | TagReaderReadDataType.SensorCodeS2 |
                TagReaderReadDataType.RssiCodeS2 | TagReaderReadDataType.SensorCodeS3 | TagReaderReadDataType.RssiCodeS3 |
                TagReaderReadDataType.TempCalibration | TagReaderReadDataType.FarsensAndyData | TagReaderReadDataType.FarsensRockyData;

            int results = 0;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                ReadResultsDelegate print = (TagReader source, List<BraviRenTag> tags) =>
                {
                    // Once done is set, later calls print nothing. Output therefore stops at the
                    // wanted count, even though the reader keeps running until StopReading.
                    if (done.IsSet)
                    {
                        return;
                    }
                    results++;
                    Console.WriteLine("Result " + results + ":");
                    foreach (BraviRenTag tag in tags)
                    {
                        Console.WriteLine("  EPC " + tag.Epc + " | " + tag.ModelWithName + " | antenna " + tag.Antenna + " | frequency " + tag.Frequency +
                            " | RSSI code " + tag.RssiCode + " | sensor code " + tag.SensorCode + " | °C " + tag.TempDegC +
                            " | soil moisture " + tag.FarsensSoilMoistureStr + " | reads " + tag.Count);
                        // As the main window does once its tabs have the result.
                        tag.ClearUpdated();
                    }
                    // With wanted = 3, the third call sets done, which releases the Wait below.
                    if (results >= wanted)
                    {
                        done.Set();
                    }
                };

                // If the read doesn't start, the readers are still closed before exit code 1.
                if (!reader.StartReading(print))
                {
                    Console.Error.WriteLine("Starting the read failed.");
                    manager.CloseReaders();
                    return 1;
                }
                // There is no timeout: if no result ever arrives, this waits indefinitely.
                done.Wait();
            }

            reader.StopReading(true);
            manager.CloseReaders();
            return 0;
        }
    }
}
