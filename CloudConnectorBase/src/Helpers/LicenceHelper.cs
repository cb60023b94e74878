using System.Configuration;
using CloudConnectorBase.Model;
using RestSharp;

namespace CloudConnectorBase.Helpers
{
    /// <summary>
    /// Activates or releases a licence key at the licence server named by the application's
    /// setting "LicenceServerUrl".
    /// </summary>
    public static class LicenceHelper
    {
        public enum ActionType
        {
            Update,
            Release
        }

        public static IRestResponse<LicenceResponse> Update(string email, string key, ActionType action)
        {
            var client = new RestClient(ConfigurationManager.AppSettings["LicenceServerUrl"]);
            var request = new RestRequest("licence", Method.POST);
            request.AddJsonBody(new { email, key, action = action.ToString() });
            return client.Execute<LicenceResponse>(request);
        }
    }
}
