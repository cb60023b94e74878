using System;

namespace CloudConnectorBase.Model
{
    /// <summary>
    /// The licence server's answer: a message, and on success the licence's data.
    /// </summary>
    public class LicenceResponse
    {
        public string message { get; set; }
        public LicenceData data { get; set; }
    }

    public class LicenceData
    {
        public DateTime ExpiryDate { get; set; }
    }
}
