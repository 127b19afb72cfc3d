/*
 * Checks reader discovery fed by the service and serial-device lists that discovery reads from the
 * DNSSD_SERVICES and WMI_PNP_ENTITIES environment variables. Entries in those lists are separated
 * by semicolons, and a service entry gives name, service type, host and port. Dispose clears both
 * variables after each test, so a later test starts with nothing advertised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace BriraVo.Tests
{
    [Collection(ProcessSettings.Name)]
    public class DiscoveryTests : IDisposable
    {
        public void Dispose()
        {
            ProcessSettings.Set("DNSSD_SERVICES", null);
            ProcessSettings.Set("WMI_PNP_ENTITIES", null);
        }

        private static TagReaderManager Discover(out bool found)
        {
            TagReaderManager manager = new TagReaderManager();
            Assert.True(manager.InitDiscoverReaders());
            found = manager.DiscoverReaders();
            Assert.True(manager.DeinitDiscoverReaders());
            return manager;
        }

        [Fact]
        public void DiscoverReaders_ListsNetworkAndSerialReaders()
        {
            ProcessSettings.Set("DNSSD_SERVICES", "Athena 1,_briravo-reader._tcp,localhost,80;Mercury 2,_llrp._tcp,localhost,5084;Athena 3,_briravo-reader._tcp,nosuchhost.invalid,80");
            ProcessSettings.Set("WMI_PNP_ENTITIES", "ThingMagic M6e (COM4);USB Serial Port (COM3)");

            bool found;
            TagReaderManager manager = Discover(out found);

            Assert.True(found);
            // The count is three services plus only the serial entry that names a ThingMagic
            // device; the plain USB serial port is not listed.
            Assert.Equal(4, manager.AvailableReaders());
            DiscoveryData unknownHost = manager.readersList.Single(r => r.Address == "nosuchhost.invalid");
            // A host that doesn't resolve keeps the bare service name and a null IPAddress, while
            // resolved ones get their address appended. The _llrp._tcp service type is taken as
            // ThingMagic.
            Assert.Equal(("Athena 3", null, TagReaderType.BriraVo), (unknownHost.Name, unknownHost.IPAddress, unknownHost.ReaderType));
            DiscoveryData serial = manager.readersList.Single(r => r.COMPort != null);
            Assert.Equal(("ThingMagic M6e (COM4)", "COM4", TagReaderType.ThingMagic), (serial.Name, serial.COMPort, serial.ReaderType));
            DiscoveryData athena = manager.readersList.Single(r => r.Address == "localhost" && r.ReaderType == TagReaderType.BriraVo);
            Assert.Equal(("Athena 1 (at 127.0.0.1)", "localhost", "127.0.0.1"), (athena.Name, athena.Address, athena.IPAddress));
            DiscoveryData llrp = manager.readersList.Single(r => r.ReaderType == TagReaderType.ThingMagic && r.COMPort == null);
            Assert.Equal(("Mercury 2 (at 127.0.0.1)", "localhost", "127.0.0.1"), (llrp.Name, llrp.Address, llrp.IPAddress));
        }

        [Fact]
        public void Start_Again_ResolvesAServiceWhoseResolveWasPending()
        {
            List<DiscoveryData> reported = null;
            using (ReaderDiscovery discovery = new ReaderDiscovery())
            {
                Assert.True(discovery.Start());
                // Seen while it can't be resolved yet: its resolve stays pending.
                discovery.ServiceFound(null, 0, 0, "Athena 1", "_briravo-reader._tcp.", "local.");
                ProcessSettings.Set("DNSSD_SERVICES", "Athena 1,_briravo-reader._tcp,localhost,80");

                Assert.True(discovery.Start(results => reported = results));
                // The wait's result isn't asserted: if discovery doesn't complete within five
                // seconds, reported stays null and Assert.Single fails.
                SpinWait.SpinUntil(() => discovery.IsDiscoveryCompleted, TimeSpan.FromSeconds(5));
            }

            Assert.Equal("Athena 1 (at 127.0.0.1)", Assert.Single(reported).Name);
        }

        [Fact]
        public void DiscoverReaders_WithNothingAdvertised_ReturnsFalse()
        {
            bool found;
            TagReaderManager manager = Discover(out found);

            // With both variables cleared by Dispose, nothing is found and the list stays empty.
            Assert.False(found);
            Assert.Empty(manager.readersList);
        }
    }
}
