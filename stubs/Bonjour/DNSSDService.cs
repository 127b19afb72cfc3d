// Stand-in for Apple's Bonjour DNS-SD COM service (DNSSDService, DNSSDEventManager, TXTRecord).
// The network's services come from the setting DNSSD_SERVICES: entries separated by ';', each
// "instance name,service type,host,port". Events are raised later, from one background thread,
// after the call that asked for them has returned.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Bonjour
{
    public delegate void _IDNSSDEvents_ServiceFoundEventHandler(DNSSDService browser, DNSSDFlags flags, uint ifIndex, string serviceName, string regtype, string domain);
    public delegate void _IDNSSDEvents_ServiceLostEventHandler(DNSSDService browser, DNSSDFlags flags, uint ifIndex, string serviceName, string regtype, string domain);
    public delegate void _IDNSSDEvents_ServiceResolvedEventHandler(DNSSDService service, DNSSDFlags flags, uint ifIndex, string fullname, string hostname, ushort port, TXTRecord record);

    public class TXTRecord
    {
    }

    public class DNSSDEventManager
    {
        public event _IDNSSDEvents_ServiceFoundEventHandler ServiceFound;
        // The setting describes a network whose services stay, so none is ever lost.
#pragma warning disable CS0067
        public event _IDNSSDEvents_ServiceLostEventHandler ServiceLost;
#pragma warning restore CS0067
        public event _IDNSSDEvents_ServiceResolvedEventHandler ServiceResolved;
        public event _IDNSSDEvents_OperationFailedEventHandler OperationFailed;

        internal void RaiseServiceFound(DNSSDService browser, DNSSDFlags flags, string name, string type, string domain)
        {
            ServiceFound?.Invoke(browser, flags, 0, name, type, domain);
        }

        internal void RaiseServiceResolved(DNSSDService service, DNSSDFlags flags, string fullName, string host, ushort port)
        {
            // The resolved event always carries an empty TXTRecord and interface index 0. Bonjour
            // instead passes the service's TXT data and the interface the service was found on.
            ServiceResolved?.Invoke(service, flags, 0, fullName, host, port, new TXTRecord());
        }

        internal void RaiseOperationFailed(DNSSDService service, DNSSDError error)
        {
            OperationFailed?.Invoke(service, error);
        }
    }

    public class DNSSDService
    {
        private const int eventDelay_ms = 20;
        private static readonly BlockingCollection<Tuple<DateTime, DNSSDService, Action<DNSSDFlags>>> pending =
            new BlockingCollection<Tuple<DateTime, DNSSDService, Action<DNSSDFlags>>>();
        private static Thread dispatcher;
        private static readonly object dispatcherLock = new object();

        private volatile bool stopped;

        private class ServiceEntry
        {
            public string Name;
            public string Type;
            public string Host;
            public ushort Port;
        }

        public DNSSDService Browse(DNSSDFlags flags, uint ifIndex, string regtype, string domain, DNSSDEventManager eventManager)
        {
            DNSSDService browser = new DNSSDService();
            foreach (ServiceEntry entry in ReadServices())
            {
                if (SameType(entry.Type, regtype))
                {
                    // Each matching entry is reported once, from the setting as read at this call,
                    // and always in domain local. A Bonjour browse instead searches the domain it
                    // is given and keeps reporting services that appear later.
                    Post(browser, moreComing => eventManager.RaiseServiceFound(browser, moreComing, entry.Name, entry.Type.TrimEnd('.') + ".", "local."));
                }
            }
            return browser;
        }

        public DNSSDService Resolve(DNSSDFlags flags, uint ifIndex, string serviceName, string regtype, string domain, DNSSDEventManager eventManager)
        {
            DNSSDService resolver = new DNSSDService();
            ServiceEntry found = null;
            foreach (ServiceEntry entry in ReadServices())
            {
                if (found == null && String.Compare(entry.Name, serviceName, true) == 0 && SameType(entry.Type, regtype))
                {
                    found = entry;
                }
            }

            if (found != null)
            {
                string fullName = found.Name + "." + found.Type.TrimEnd('.') + "." + (domain ?? "local.");
                Post(resolver, moreComing => eventManager.RaiseServiceResolved(resolver, moreComing, fullName, found.Host.TrimEnd('.') + ".", found.Port));
            }
            else
            {
                // An unknown name raises OperationFailed with NoSuchName, whereas Bonjour keeps
                // waiting for an answer until the resolve is stopped.
                Post(resolver, moreComing => eventManager.RaiseOperationFailed(resolver, DNSSDError.kDNSSDError_NoSuchName));
            }
            return resolver;
        }

        public void Stop()
        {
            stopped = true;
        }

        private static bool SameType(string a, string b)
        {
            return String.Compare((a ?? "").TrimEnd('.'), (b ?? "").TrimEnd('.'), true) == 0;
        }

        private static List<ServiceEntry> ReadServices()
        {
            List<ServiceEntry> services = new List<ServiceEntry>();
            string setting = Environment.GetEnvironmentVariable("DNSSD_SERVICES");
            if (String.IsNullOrWhiteSpace(setting))
            {
                return services;
            }

            foreach (string item in setting.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = item.Split(',');
                ushort port;
                if (fields.Length == 4 && UInt16.TryParse(fields[3].Trim(), out port))
                {
                    services.Add(new ServiceEntry() { Name = fields[0].Trim(), Type = fields[1].Trim(), Host = fields[2].Trim(), Port = port });
                }
            }
            return services;
        }

        private static void Post(DNSSDService source, Action<DNSSDFlags> raise)
        {
            lock (dispatcherLock)
            {
                if (dispatcher == null)
                {
                    dispatcher = new Thread(Dispatch) { IsBackground = true, Name = "DNS-SD events" };
                    dispatcher.Start();
                }
            }
            pending.Add(Tuple.Create(DateTime.UtcNow.AddMilliseconds(eventDelay_ms), source, raise));
        }

        // Raises the queued events in order; MoreComing is set while other events are waiting.
        private static void Dispatch()
        {
            foreach (var item in pending.GetConsumingEnumerable())
            {
                TimeSpan wait = item.Item1 - DateTime.UtcNow;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }

                if (item.Item2.stopped)
                {
                    continue;
                }

                DNSSDFlags flags = pending.Count > 0 ? DNSSDFlags.kDNSSDFlagsMoreComing : 0;
                try
                {
                    item.Item3(flags);
                }
                catch
                {
                    // A failing handler must not end event delivery for the others.
                }
            }
        }
    }
}
