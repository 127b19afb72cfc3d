using System;
using System.Linq;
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
            ProcessSettings.Set("DNSSD_SERVICES", "Athena 1,_briravo-reader._tcp,localhost,80;Mercury 2,_llrp._tcp,localhost,5084");
            ProcessSettings.Set("WMI_PNP_ENTITIES", "ThingMagic M6e (COM4);USB Serial Port (COM3)");

            bool found;
            TagReaderManager manager = Discover(out found);

            Assert.True(found);
            Assert.Equal(3, manager.AvailableReaders());
            DiscoveryData serial = manager.readersList.Single(r => r.COMPort != null);
            Assert.Equal(("ThingMagic M6e (COM4)", "COM4", TagReaderType.ThingMagic), (serial.Name, serial.COMPort, serial.ReaderType));
            DiscoveryData athena = manager.readersList.Single(r => r.ReaderType == TagReaderType.BriraVo);
            Assert.Equal(("Athena 1 (at 127.0.0.1)", "localhost", "127.0.0.1"), (athena.Name, athena.Address, athena.IPAddress));
            DiscoveryData llrp = manager.readersList.Single(r => r.ReaderType == TagReaderType.ThingMagic && r.COMPort == null);
            Assert.Equal(("Mercury 2 (at 127.0.0.1)", "localhost", "127.0.0.1"), (llrp.Name, llrp.Address, llrp.IPAddress));
        }

        [Fact]
        public void DiscoverReaders_WithNothingAdvertised_ReturnsFalse()
        {
            bool found;
            TagReaderManager manager = Discover(out found);

            Assert.False(found);
            Assert.Empty(manager.readersList);
        }
    }
}
