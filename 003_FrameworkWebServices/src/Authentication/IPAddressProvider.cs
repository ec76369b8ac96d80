using Framework.WebServices.Contracts.Authentication;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Framework.WebServices.Authentication
{
	public class IPAddressProvider : IIPAddressProvider
	{
		public string GetIPAddress()
		{
			try
			{
				IPAddress ipAddress;
				string hostName = Dns.GetHostName();
				IPHostEntry iph = Dns.GetHostEntry(hostName);
				// IPv6 entries are skipped, and the order of AddressList decides which IPv4
				// address wins.
				ipAddress = iph.AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
				if (ipAddress != null)
				{
					return ipAddress.ToString();
				}
				else
				{
					return "127.0.0.1";
				}
			}
			catch
			{
				return "127.0.0.1";
			}
		}
	}
}
