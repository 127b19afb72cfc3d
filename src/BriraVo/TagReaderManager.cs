using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Management;

using Bonjour;

namespace BriraVo
{
    /**
    *   Manager for talking to Tags via Reader.  A seperate object just to maintain state.
    *   Uses either a specified Tag Reader type, or auto detects which Reader to use.
    */
    public class TagReaderManager
    {
        /// <summary>
        /// Set only by SelectReader on success and cleared by CloseReaders. Null means no reader is
        /// open.
        /// </summary>
        public TagReader ReaderSelected { get { return this.readerSelected; } set { this.readerSelected = value; } }
        private TagReader readerSelected = null;

        public List<DiscoveryData> readersList = new List<DiscoveryData>();

        /**
        *   Select Reader of indicated type
        */
        public Task<bool> SelectReader(DiscoveryData selectedReaderData)
        {
            // Runs on a worker thread. The address is tried in order: IP address first, then host
            // name, then COM port, and the first one that is not null wins.
            return Task.Run(() =>
            {
                bool readerSet = false;
                TagReader selectedReader = null;

                if (selectedReaderData != null)
                {
                    if (selectedReaderData.IPAddress != null)
                    {
                        selectedReader = TagReader.CreateAndInitialize(selectedReaderData.ReaderType, TagReaderPortType.Ip, selectedReaderData.IPAddress);
                    }
                    else if (selectedReaderData.Address != null)
                    {
                        selectedReader = TagReader.CreateAndInitialize(selectedReaderData.ReaderType, TagReaderPortType.Ip, selectedReaderData.Address);
                    }
                    else if (selectedReaderData.COMPort != null)
                    {
                        selectedReader = TagReader.CreateAndInitialize(selectedReaderData.ReaderType, TagReaderPortType.Serial, selectedReaderData.COMPort);
                    }
                }

                // A failed creation leaves any earlier selected reader in place, and false is
                // returned. A new reader replaces the earlier one, which is stopped and closed.
                if (selectedReader != null)
                {
                    CloseReaders();
                    readerSelected = selectedReader;
                    readerSet = true;
                }

                return readerSet;
            });
        }


        /**
         * Get reader from index
         */
        public DiscoveryData GetReader(int readerIndex)
        {
            DiscoveryData readerdata = null;

            // An index out of range gives null instead of throwing.
            if ((readerIndex >= 0) && (readerIndex < this.readersList.Count))
            {
                readerdata = this.readersList[readerIndex];
            }

            return readerdata;
        }

        /**
         * Get the number of readers available
         */
        public int AvailableReaders()
        {
            return this.readersList.Count;
        }

        public void ClearReaderList()
        {
            this.readersList.Clear();
        }

        /**
       * Close any open Tag Readers
       */
        public bool CloseReaders()
        {
            // Always returns true, and with no reader open the method does nothing.
            bool didWork = true;
         
            if (readerSelected != null)
            {
                // Reading is stopped before the port is closed, and the reference is cleared so a
                // second call does nothing.
                this.readerSelected.StopReading();
                this.readerSelected.Close();
                this.readerSelected = null;
            }
         


            return didWork;
        }

        #region Reader Discovery

        /// <summary>
        /// At 200 ms per wait, the 5000 ms limit allows about 25 polls before the results are taken
        /// as they are.
        /// </summary>
        static long DiscoveryTimeout_ms = 5000; /// 5 seconds 
        static int DiscoveryWait_ms = 200; ///200 ms 

        private ReaderDiscovery readerDiscovery;

        /**
        *   Init Discover readers
        */
        public bool InitDiscoverReaders()
        {
            bool didOpen = false;

            // A discovery object left from an earlier start is disposed first, which stops its
            // Bonjour browsers and resolvers before new ones begin.
            if (readerDiscovery != null)
            {
                readerDiscovery.Dispose();
                readerDiscovery = null;
            }

            readerDiscovery = new ReaderDiscovery();
            if (readerDiscovery != null)
            {
                didOpen = readerDiscovery.Start();
            }

            return didOpen;
        }

        /**
        *   Deinit Discover readers.  This is not done during each discover.
        *   It could be done when the application that uses the library is ready to close.
        *   Typically done at application shutdown or setup.
        */
        public bool DeinitDiscoverReaders()
        {
            // Returns false when discovery was never started or was already torn down.
            bool didClose = false;

            if (readerDiscovery != null)
            {
                readerDiscovery.Stop();
                readerDiscovery.Dispose();
                readerDiscovery = null;

                didClose = true;
            }

            return didClose;
        }

        /**
        *   Discover Tag readers
        */
        public bool DiscoverReaders()
        {
            // Needs InitDiscoverReaders first, or it returns false with an empty list. It blocks
            // the calling thread while it polls.
            bool didWork = false;

            //Close any readers first.
            //For them to be discovered again, they need to be reset anyway.
            ///Hence the readers will not be in discovery anymore and they cannot be used.
            CloseReaders();

            readersList.Clear();

            //Check for readers
            if (readerDiscovery == null)
            {
                return false;
            }

            /// Wait for results for DiscoveryTimeout_ms.
            Stopwatch readerDiscoveryStopWatch = Stopwatch.StartNew();
            // Stops waiting early once a resolve arrives without the more-coming flag. Otherwise
            // it waits until the timeout runs out.
            while (!readerDiscovery.IsDiscoveryCompleted && (readerDiscoveryStopWatch.ElapsedMilliseconds < DiscoveryTimeout_ms))
            {
                Thread.Sleep(DiscoveryWait_ms); // Wait till the discovery is completed, or DiscoveryTimeout_ms
            }
            readerDiscoveryStopWatch.Stop();

            ///Retrieve the results and add it to the list of discovered readers
            List<DiscoveryData> discovered = readerDiscovery.GetDiscoveryData();
            // Returns true only when at least one reader, serial or network, was found.
            if (discovered != null && discovered.Count > 0)
            {
                readersList.AddRange(discovered);
                didWork = true;
            }

            return didWork;
        }


        #endregion
    }
}
