// Stands in for the Tmds.MDns package (not served): browses mDNS services with the served
// Makaretu.Dns.Multicast package, with only the members the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Makaretu.Dns;

namespace Tmds.MDns
{
    /// <summary>A service instance found on the network.</summary>
    public class ServiceAnnouncement
    {
        public string Instance { get; internal set; }
        public string Hostname { get; internal set; }
        public ushort Port { get; internal set; }
        public IList<IPAddress> Addresses { get; internal set; }
        public IList<string> Txt { get; internal set; }
    }

    public class ServiceAnnouncementEventArgs : EventArgs
    {
        public ServiceAnnouncementEventArgs(ServiceAnnouncement announcement)
        {
            Announcement = announcement;
        }

        public ServiceAnnouncement Announcement { get; }
    }

    /// <summary>Finds the instances of a service type and follows their announcements.</summary>
    public class ServiceBrowser
    {
        private readonly Dictionary<string, ServiceAnnouncement> services = new Dictionary<string, ServiceAnnouncement>();
        private MulticastService multicast;
        private ServiceDiscovery discovery;
        private SynchronizationContext context;

        public event EventHandler<ServiceAnnouncementEventArgs> ServiceAdded;
        public event EventHandler<ServiceAnnouncementEventArgs> ServiceRemoved;

        public bool IsBrowsing => multicast != null;

        /// <param name="serviceType">Service type, e.g. "_workstation._tcp"</param>
        /// <param name="useSynchronizationContext">Raises the events on the caller's synchronization context</param>
        public void StartBrowse(string serviceType, bool useSynchronizationContext)
        {
            context = useSynchronizationContext ? SynchronizationContext.Current : null;
            multicast = new MulticastService();
            discovery = new ServiceDiscovery(multicast);
            multicast.AnswerReceived += OnAnswerReceived;
            discovery.ServiceInstanceShutdown += (sender, e) => Remove(e.ServiceInstanceName.ToString());
            multicast.Start();
            discovery.QueryServiceInstances(serviceType);
        }

        public void StopBrowse()
        {
            discovery?.Dispose();
            multicast?.Stop();
            multicast = null;
            services.Clear();
        }

        /// <summary>An instance is announced once its SRV, TXT and address records have been seen.</summary>
        private void OnAnswerReceived(object sender, MessageEventArgs e)
        {
            var records = e.Message.Answers.Concat(e.Message.AdditionalRecords).ToList();
            foreach (SRVRecord srv in records.OfType<SRVRecord>())
            {
                string instance = srv.Name.ToString();
                var txt = records.OfType<TXTRecord>().FirstOrDefault(record => record.Name == srv.Name);
                var addresses = records.OfType<AddressRecord>().Where(record => record.Name == srv.Target).Select(record => record.Address).ToList();
                // Tmds.MDns raises ServiceChanged when a known instance is announced again with
                // new records, but this stub has no such event and skips any instance it already
                // holds.
                if (txt == null || addresses.Count == 0 || services.ContainsKey(instance))
                {
                    continue;
                }
                var announcement = new ServiceAnnouncement
                {
                    Instance = instance,
                    Hostname = srv.Target.ToString(),
                    Port = srv.Port,
                    Addresses = addresses,
                    Txt = txt.Strings
                };
                services[instance] = announcement;
                Raise(ServiceAdded, announcement);
            }
        }

        private void Remove(string instance)
        {
            if (services.Remove(instance, out ServiceAnnouncement announcement))
            {
                Raise(ServiceRemoved, announcement);
            }
        }

        private void Raise(EventHandler<ServiceAnnouncementEventArgs> handler, ServiceAnnouncement announcement)
        {
            var args = new ServiceAnnouncementEventArgs(announcement);
            if (context != null)
            {
                context.Post(_ => handler?.Invoke(this, args), null);
            }
            else
            {
                handler?.Invoke(this, args);
            }
        }
    }
}
