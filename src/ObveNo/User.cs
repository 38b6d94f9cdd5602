/*
 * Holds a user name and password and checks them against the backend with HTTP Basic
 * authentication. The call blocks the caller for up to 30 seconds and reduces every outcome to
 * true or false.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ObveNo.Properties;

namespace ObveNo
{
    /// <summary>
    /// The user's account on the backend.
    /// </summary>
    internal class User
    {
        private readonly string userName;
        private readonly string password;

        internal User(string userName, string password)
        {
            this.userName = userName;
            this.password = password;
        }

        /// <summary>
        /// Asks the backend's account check; true only when it answers 200.
        /// </summary>
        internal bool CheckCredentials()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    // Basic credentials are base64 of "name:password"; for example, "a:b" encodes
                    // to "YTpi".
                    string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", token);
                    // Running the request on a pool thread lets it complete without the caller's
                    // synchronization context while .Result blocks.
                    var response = Task.Run(() => client.GetAsync(Resources.UrlCheckCredentials)).Result;
                    // Any other status, such as 401 or 204, gives false, as do timeouts and
                    // network errors through the catch.
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception e)
            {
                AddinModule.DebugWriteLine("User.CheckCredentials - Exception:" + e.Message, true);
                return false;
            }
        }
    }
}
