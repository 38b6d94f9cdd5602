using System;

namespace OutlookAddIn1
{
    /// <summary>
    /// A phishing report sent by the user, with the status the backend gave it.
    /// </summary>
    public class userReport
    {
        public string id { get; set; }
        public DateTime dateTime { get; set; }
        public DateTime? feedbackTime { get; set; }
        public string sender { get; set; }
        public string subject { get; set; }
        public string status { get; set; }
        public string statusToDisplay { get; set; }
    }
}
