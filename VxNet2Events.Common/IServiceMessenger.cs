using System.ServiceModel;

namespace VxNet2Events.Common
{
    /// <summary>
    /// What the config app asks of the running service over WCF.
    /// </summary>
    [ServiceContract]
    public interface IServiceMessenger
    {
        /// <summary>
        /// Makes the service read the config again and restart its handler.
        /// </summary>
        [OperationContract]
        void UpdateConfig();
    }
}
