using System;
using System.ServiceModel;
using System.Threading;
using IXREVAN;
using IXREVAN.VM.HyperV;

namespace HyperVRemoteTools
{
    public static class Program
    {
        public static readonly string Address = "net.tcp://localhost:" + HyperVRemoteToolsConstants.Port + "/" + HyperVRemoteToolsConstants.EndpointName;

        public static NetTcpBinding CreateBinding()
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            return binding;
        }

        private static object Create(string clsid)
        {
            return Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(clsid)));
        }

        private static void OpenFirewall()
        {
            INetFwPolicy2 policy = (INetFwPolicy2)Create("E2B3C97F-6AE1-41AC-817A-F6F92166D7DD");
            INetFwRule rule = (INetFwRule)Create("2C5BC43E-3369-4C33-AB0C-BE9469677AF4");
            rule.put_Name(HyperVRemoteToolsConstants.DisplayName);
            rule.put_Protocol(NET_FW_IP_PROTOCOL.NET_FW_IP_PROTOCOL_TCP);
            rule.put_LocalPorts(HyperVRemoteToolsConstants.Port.ToString());
            rule.put_Direction(NET_FW_RULE_DIRECTION.NET_FW_RULE_DIR_IN);
            rule.put_Action(NET_FW_ACTION.NET_FW_ACTION_ALLOW);
            rule.put_Enabled(true);
            rule.put_Profiles(NET_FW_PROFILE_TYPE2.NET_FW_PROFILE2_ALL);

            INetFwRules rules;
            policy.get_Rules(out rules);
            rules.Remove(HyperVRemoteToolsConstants.DisplayName);
            rules.Add(rule);
        }

        public static void Main()
        {
            OpenFirewall();

            ServiceHost host = new ServiceHost(typeof(HyperVRemoteToolsService));
            host.AddServiceEndpoint(typeof(IHyperVRemoteTools), CreateBinding(), Address);
            host.Open();
            Console.WriteLine(HyperVRemoteToolsConstants.DisplayName + " " + ProductVersion.VERSION + " listening on " + Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
