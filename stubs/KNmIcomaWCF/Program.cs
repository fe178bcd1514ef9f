// Stand-in for the application server: hosts KNmIcomaService on net.tcp until Enter is pressed.
using System;
using System.ServiceModel;
using KNmIcomaBD.ServiceReference;

namespace KNmIcomaWCF
{
    public static class Program
    {
        public static ServiceHost Start(int port)
        {
            var host = new ServiceHost(typeof(KNmIcomaService));
            host.AddServiceEndpoint(typeof(IKNmIcomaWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmIcomaWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            ServiceHost host = Start(port);
            Console.WriteLine("Listening on net.tcp://localhost:" + port + "/KNmIcomaWCF; Enter stops.");
            Console.ReadLine();
            host.Close();
        }
    }
}
