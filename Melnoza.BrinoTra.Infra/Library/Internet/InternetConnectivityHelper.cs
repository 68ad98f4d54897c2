/*
 * Reports a connection when any network interface is not Down, returned as an already completed
 * task.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Infra.Library.Internet
{
    public static class InternetConnectivityHelper
    {
        public static Task<bool> IsConnected()
        {
            return Task.FromResult(NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus != OperationalStatus.Down));
        }
    }
}
