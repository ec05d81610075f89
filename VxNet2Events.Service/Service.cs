using System;
using System.ServiceModel;
using System.ServiceProcess;
using VxNet2Events.Common;

namespace VxNet2Events.Service
{
    /// <summary>
    /// Runs the event handler, and hosts it over WCF so that the config app can make it reload
    /// the config.
    /// </summary>
    public class Service : ServiceBase
    {
        private EventHandler _handler;
        private ServiceHost _host;

        public Service()
        {
            ServiceName = Common.Properties.Resources.VxNet2EventServiceName;
        }

        public static void Main()
        {
            Run(new Service());
        }

        protected override void OnStart(string[] args)
        {
            // The address and binding that the config app's UpdateServiceConfig calls.
            _host = new ServiceHost(typeof(EventHandler), new Uri("http://localhost/Service"));
            _host.AddServiceEndpoint(typeof(IServiceMessenger), new BasicHttpBinding(), string.Empty);
            _host.Open();

            _handler = new EventHandler();
            _handler.Start();
        }

        protected override void OnStop()
        {
            _handler?.Stop();
            _host?.Close();
        }
    }
}
