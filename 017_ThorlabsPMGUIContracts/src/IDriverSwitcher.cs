/*
 * WCF service contract with one operation, Disconnect, which takes a device string and a serial
 * number.
 */
using System.ServiceModel;

namespace Thorlabs.PMGUI.Contracts
{
    [ServiceContract]
    public interface IDriverSwitcher
    {
        [OperationContract]
        void Disconnect(string dev, string serialnumber);
    }
}
