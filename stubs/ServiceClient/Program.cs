// Host of the WAF service replacement: ServiceClient.exe PORT [STORE FOLDER] serves
// http://localhost:PORT/WafService/Soap until Enter is pressed.
using System;
using System.ServiceModel;
using ServiceClient.WAFService;

namespace ServiceClient
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.WriteLine("usage: ServiceClient.exe PORT [STORE FOLDER]");
                return 1;
            }
            string storeFolder = args.Length > 1 ? args[1]
                : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prilaria", "novaPDF 8");
            using (ServiceHost host = Start(new WafService(storeFolder), port))
            {
                Console.WriteLine("WAF service on " + host.BaseAddresses[0] + ", store in " + storeFolder + "; Enter stops it");
                Console.ReadLine();
            }
            return 0;
        }

        public static ServiceHost Start(WafService service, int port)
        {
            ServiceHost host = new ServiceHost(service, new Uri("http://localhost:" + port + "/WafService/Soap"));
            BasicHttpBinding binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, HostNameComparisonMode = HostNameComparisonMode.Exact };
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            host.AddServiceEndpoint(typeof(WAFServiceContract), binding, string.Empty);
            host.Open();
            return host;
        }
    }
}
