using System.ServiceModel;

namespace CloudConnectorBase.Abstract
{
    /// <summary>
    /// The WCF contract through which the cloud sends its JSON requests to a connector.
    /// </summary>
    [ServiceContract]
    public interface IApiMessageService
    {
        [OperationContract]
        string Send(string mesg);
    }
}
