using System.ServiceModel;

namespace Thorlabs.PMDriverSwitcher.ViewModels
{
    /// <summary>
    /// WCF contract for asking a service to disconnect a device, named by type and serial number.
    /// </summary>
    [ServiceContract]
    interface IDriverSwitcher
    {
        [OperationContract]
        void Disconnect(string dev, string serialnumber);
    }
}
