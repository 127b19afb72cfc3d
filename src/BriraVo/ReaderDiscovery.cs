using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Management;
using Bonjour;
using System;

namespace BriraVo
{
    public class DiscoveryData
    {
        public string Name;
        public string Address;      // Host Name for IP reader
        public string IPAddress;    // IP Address for IP reader
        public string COMPort;      // COM port reader
        public TagReaderType ReaderType = TagReaderType.Unknown;    // Type of reader
        public override string ToString()
        {
            return this.Name;
        }
    };

    public class BrowseData
    {
        public uint InterfaceIndex;
        public string Name;
        public string Type;
        public string Domain;
        /// <summary>
        /// The same service name can be seen on several network interfaces. The entry is dropped
        /// only when every interface has reported it lost.
        /// </summary>
        public int Refs;                        /** ref count in case of same host name on different interfaces (ex. ethernet, wifi) */
        public ResolveData Data;
        public DNSSDService resolver;

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Equality and hashing use Name alone. Any object whose ToString matches the name counts
        /// as equal, and a null Name makes GetHashCode throw.
        /// </summary>
        public override bool Equals(object other)
        {
            bool isEqual = false;

            if (other != null)
            {
                isEqual = this.Name == other.ToString();
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }
    };

    public class ResolveData
    {
        public uint InterfaceIndex;
        public string FullName;
        public string HostName;
        public int Port;
        public TXTRecord TxtRecord;

        public override string ToString()
        {
            return this.FullName;
        }
    };

    public partial class ReaderDiscovery : IDisposable
    {
        const string browseTypeBriraVo = "_briravo-reader._tcp";
        const string browseTypeThingMagic = "_llrp._tcp";
        #region Private Data Members
        private DNSSDEventManager eventManager;
        private DNSSDService service;
        private DNSSDService browserBriraVo;
        private DNSSDService browserThingMagic;
        private bool disposed = false;
        private bool inited = false;
        private List<BrowseData> browseList = new List<BrowseData>();
        private List<DiscoveryData> browseComList = new List<DiscoveryData>();
        /// <summary>
        /// Starts out true so polling does not block before Start. Start sets it false only once
        /// browsing has begun.
        /// </summary>
        private bool discoveryCompleted = true;
        #endregion

        #region Public Data Members
        public DiscoveryResultsDelegate DiscoveryResults;
        public bool IsDiscoveryCompleted { get { return discoveryCompleted; } }

        #endregion

        #region Public Functions


        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);

            // Suppress finalisation.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by the disposed flag, so disposing twice does not stop or deinit twice.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Indicate that the instance has been disposed.
            if (disposed == true)
            {
                return;
            }

            // If disposing equals true, dispose all managed and unmanaged resources.
            if (disposing)
            {
                // Dispose of managed resources.
                Stop(); /// Stop discovery
                Deinit(); /// Deinit

            }

            // Set the disposed field to true.
            disposed = true;
        }

        /// <summary>
        /// On a repeat start the earlier browsers and resolvers are stopped first. The COM port
        /// scan runs before the Bonjour browse, so serial readers are reported even when Bonjour
        /// gives no callbacks.
        /// </summary>
        public bool Start(DiscoveryResultsDelegate discoveryResults = null)
        {
            bool didWork = false;
            DiscoveryResults = discoveryResults;

            if (!inited)
            {
                inited = Init();
            }

            else
            {
                Stop();
            }

            if (inited)
            {
                didWork = BrowseComPorts();
                if (didWork && DiscoveryResults != null)
                {
                    /*
                     * In some cases where Bonjour has issues (ex. no network whatsoever), we may not receive any callbacks.
                     * In these cases, just send back the COM port(s) we found and exit.
                     */

                    List<DiscoveryData> discovered = GetDiscoveryData();
                    if (discovered != null && discovered.Count > 0)
                    {
                        DiscoveryResults(discovered);
                    }
                }

                if (didWork)
                {
                    didWork = Browse();

                    if (didWork)
                    {
                        this.discoveryCompleted = false;
                    }
                }

            }


            return didWork;
        }

        /// <summary>
        /// Only stops operations and leaves browseList in place. Resolved entries stay visible to
        /// GetDiscoveryData.
        /// </summary>
        public void Stop()
        {
            if (browserBriraVo != null)
            {
                browserBriraVo.Stop();
                browserBriraVo = null;
            }

            if (browserThingMagic != null)
            {
                browserThingMagic.Stop();
                browserThingMagic = null;
            }

            foreach (var data in this.browseList)
            {
                if (data.resolver != null)
                {
                    data.resolver.Stop();
                    data.resolver = null;
                }
            }
        }

        #endregion

        #region Internal Functions

        /// <summary>
        /// Creates the DNS-SD service and its event manager and hooks the handlers below. Returns
        /// false when the DNS-SD service can't be created, which means Bonjour is not installed.
        /// </summary>
        private bool Init()
        {
            try
            {
                service = new DNSSDService();
                eventManager = new DNSSDEventManager();
                eventManager.ServiceFound += new _IDNSSDEvents_ServiceFoundEventHandler(this.ServiceFound);
                eventManager.ServiceLost += new _IDNSSDEvents_ServiceLostEventHandler(this.ServiceLost);
                eventManager.ServiceResolved += new _IDNSSDEvents_ServiceResolvedEventHandler(this.ServiceResolved);
                eventManager.OperationFailed += new _IDNSSDEvents_OperationFailedEventHandler(this.OperationFailed);
            }
            catch
            {
                service = null;
                eventManager = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unhooks the handlers, stops the service and drops both, so that a later Start inits
        /// again.
        /// </summary>
        private void Deinit()
        {
            if (eventManager != null)
            {
                eventManager.ServiceFound -= new _IDNSSDEvents_ServiceFoundEventHandler(this.ServiceFound);
                eventManager.ServiceLost -= new _IDNSSDEvents_ServiceLostEventHandler(this.ServiceLost);
                eventManager.ServiceResolved -= new _IDNSSDEvents_ServiceResolvedEventHandler(this.ServiceResolved);
                eventManager.OperationFailed -= new _IDNSSDEvents_OperationFailedEventHandler(this.OperationFailed);
                eventManager = null;
            }

            if (service != null)
            {
                service.Stop();
                service = null;
            }

            inited = false;
        }

        bool BrowseComPorts()
        {
            bool didWork = false;

            if (browseComList != null)
            {
                browseComList.Clear();

                didWork = true;

                // The WMI query lists only devices with no Device Manager error. Only names
                // containing both "(COM" and "M6e" are kept as ThingMagic serial readers.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0"))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    foreach (ManagementObject queryObj in results)
                    using (queryObj)
                    {
                        if (queryObj != null && queryObj["Name"] != null && queryObj["Name"].ToString().Contains("(COM") && queryObj["Name"].ToString().Contains("M6e"))
                        {
                            DiscoveryData data = new DiscoveryData();
                            if (data != null)
                            {
                                data.Name = queryObj["Name"].ToString();
                                data.ReaderType = TagReaderType.ThingMagic;
                                data.COMPort = ExtractCOMPort(data.Name);
                                browseComList.Add(data);
                            }
                        }
                    }
                }
            }

            return didWork;
        }

        #region Browse / Resolve Delegates


        /**
         * Start browsing for the reader services
         */
        private bool Browse()
        {
            bool didWork = false;

            try
            {
                if (service != null)
                {
                    // Both service types report through the same event manager. ServiceResolved
                    // tells them apart later by the Type string.
                    browserBriraVo = service.Browse(0, 0, ReaderDiscovery.browseTypeBriraVo, null, eventManager);
                    browserThingMagic = service.Browse(0, 0, ReaderDiscovery.browseTypeThingMagic, null, eventManager);
                    didWork = true;
                }
            }
            catch
            {
                //Should ignore any exceptions
            }

            return didWork;
        }


        /// <summary>
        /// Takes the first token between the parentheses that contains "COM". For example, "X
        /// (COM4)" gives "COM4", and no match gives null.
        /// </summary>
        private string ExtractCOMPort(string extractFromStr)
        {
            char[] delim = { '(', ')' };
            string[] tokens = (extractFromStr.Split(delim));
            if (tokens != null)
            {
                foreach (var tok in tokens)
                {
                    if (tok.Contains("COM"))
                    {
                        return tok;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Bonjour host names and types can end in a dot. For example, "reader.local." becomes
        /// "reader.local". An empty string throws here.
        /// </summary>
        string CleanupForTrailingPeriod(string toCleanStr)
        {
            //check if there is a trailing '.', and remove it
            string cleanedStr;
            if (toCleanStr[toCleanStr.Length - 1] == '.')
            {
                cleanedStr = toCleanStr.Remove(toCleanStr.Length - 1);
            }
            else
            {
                cleanedStr = toCleanStr;
            }

            return cleanedStr;
        }

        /// <summary>
        /// Serial readers are copied first, then one entry is added for each Bonjour service that
        /// has resolved. Entries that are still unresolved are skipped.
        /// </summary>
        public List<DiscoveryData> GetDiscoveryData()
        {
            List<DiscoveryData> discoveryDataList;

            //To make sure we keep being able to use COM ports until Bonjour discovery starts working well
            if (browseComList != null && browseComList.Count > 0)
            {
                discoveryDataList = browseComList.ToList();
            }
            else
            {
                discoveryDataList = new List<DiscoveryData>();
            }

            //Now for the Bonjour found readers    
            if (browseList != null && discoveryDataList != null)
            {
                foreach (var data in browseList)
                {
                    if (data.Data != null)
                    {
                        DiscoveryData discoveryData = new DiscoveryData();
                        if (discoveryData != null)
                        {
                            discoveryData.Name = data.Name;
                            discoveryData.Address = CleanupForTrailingPeriod(data.Data.HostName); /// Store it first, so it is available in discoveryData.Address
                            // This is a blocking DNS lookup for each resolved service. An unknown
                            // host leaves the entry with its host name and no IP address.
                            IPHostEntry ipHost = null;
                            try
                            {
                                ipHost = System.Net.Dns.GetHostEntry(discoveryData.Address);
                            }
                            catch (System.Net.Sockets.SocketException)
                            {
                            }
                            if (ipHost != null)
                            {
                                foreach (var addr in ipHost.AddressList)
                                {
                                    if (addr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                    {
                                        discoveryData.IPAddress = addr.ToString();

                                        if (String.IsNullOrWhiteSpace(discoveryData.IPAddress))
                                        {
                                            break;
                                        }
                                        else if (String.IsNullOrWhiteSpace(discoveryData.Name))
                                        {
                                            discoveryData.Name = "Reader (at " + discoveryData.IPAddress + ")";
                                        }
                                        else
                                        {
                                            discoveryData.Name = discoveryData.Name + " (at " + discoveryData.IPAddress + ")";
                                        }


                                        break;
                                    }
                                }
                            }

                            string cleanedStr = CleanupForTrailingPeriod(data.Type);
                            if (String.Compare(cleanedStr, browseTypeBriraVo) == 0)
                            {
                                discoveryData.ReaderType = TagReaderType.BriraVo;
                            }
                            else if (String.Compare(cleanedStr, browseTypeThingMagic) == 0)
                            {
                                discoveryData.ReaderType = TagReaderType.ThingMagic;
                            }
                            else
                            {
                                discoveryData.ReaderType = TagReaderType.Unknown;
                            }

                            discoveryDataList.Add(discoveryData);
                        }
                    }
                }
            }

            return discoveryDataList;
        }


        /**
         * This delegate is executed by Bonjour when a browse service is created
         */
        public void ServiceFound(DNSSDService sref, DNSSDFlags flags, uint ifIndex, string serviceName, string regType, string domain)
        {
            // Names are matched without regard to case. A second sighting bumps the ref count,
            // and resolves again only an entry whose resolve a Stop ended before its result.
            BrowseData browser = this.browseList.FirstOrDefault((data) => String.Compare(serviceName, data.Name, true) == 0);
            if (browser == null)
            {
                BrowseData data = new BrowseData();
                data.InterfaceIndex = ifIndex;
                data.Name = serviceName;
                data.Type = regType;
                data.Domain = domain;
                data.Refs = 1; // starting ref count

                this.browseList.Add(data);

                // The resolver is stored so that ServiceResolved can find this entry by matching
                // its sender.
                data.resolver = service.Resolve(0, data.InterfaceIndex, data.Name, data.Type, data.Domain, eventManager); /// Resolve services
            }
            else
            {
                browser.Refs++; /// increment ref count

                if (browser.Data == null && browser.resolver == null)
                {
                    browser.resolver = service.Resolve(0, browser.InterfaceIndex, browser.Name, browser.Type, browser.Domain, eventManager);
                }
            }
        }

        /**
         * This delegate is executed by Bonjour when a browse service goes away
         */
        public void ServiceLost(DNSSDService sref, DNSSDFlags flags, uint ifIndex, string serviceName, string regType, string domain)
        {
            BrowseData browser = this.browseList.FirstOrDefault((data) => String.Compare(serviceName, data.Name, true) == 0);
            if (browser != null)
            {
                // When the count reaches zero, the entry and its pending resolve are dropped.
                browser.Refs--; // decrement ref count

                if (browser.Refs <= 0)
                {
                    // remove it from list if the ref count is 0
                    this.browseList.Remove(browser);

                    if (browser.resolver != null)
                    {
                        browser.resolver.Stop();
                        browser.resolver = null;
                    }
                }
            }
        }


        /**
         * This delegate is executed by Bonjour when service resolution is complete.
         * This will tell us the IP address of the reader we need
         */
        public void ServiceResolved(DNSSDService sref, DNSSDFlags flags, uint ifIndex, string fullName, string hostName, ushort port, TXTRecord txtRecord)
        {
            // Matching on the resolver reference means a callback from a resolver that was already
            // stopped or cleared is ignored.
            BrowseData browser = this.browseList.FirstOrDefault((listdata) => ((listdata.resolver != null) && (listdata.resolver == sref)));
            if (browser != null)
            {
                browser.Data = new ResolveData();
                browser.Data.InterfaceIndex = ifIndex;

                browser.Data.FullName = fullName;
                browser.Data.HostName = hostName;
                browser.Data.Port = port;
                browser.Data.TxtRecord = txtRecord;

                // The resolver is stopped after the first result, so later changes to the service
                // host are not picked up.
                if (browser.resolver != null)
                {
                    // Don't resolve anymore
                    browser.resolver.Stop();
                    browser.resolver = null;
                }

                if (DiscoveryResults != null)
                {
                    List<DiscoveryData> discovered = GetDiscoveryData();
                    DiscoveryResults(discovered);
                }

                /// If the results are not likely to come back, then consider it as completed.
                /// Guessing only for safety.
                if ((flags & DNSSDFlags.kDNSSDFlagsMoreComing) != DNSSDFlags.kDNSSDFlagsMoreComing ) 
                    {
                        this.discoveryCompleted = true;
                    }
            }
        }

        /**
         * This delegate is executed by Bonjour when a service operation fails
         */
        public void OperationFailed(DNSSDService sref, DNSSDError error)
        {

        }

        #endregion
        #endregion
    }
}
