using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace IXVEVO.PelnoRex.Zalrilix
{
    /// <summary>
    /// Talks to the Zalrilix service: signs the user in, then reads and changes their queue with
    /// requests signed per OAuth 1.0 (HMAC-SHA1). Tokens and the user id live in
    /// ZalrilixStorage.Instance.
    /// </summary>
    public class ZalrilixFramework
    {
        #region private members
        private string apiBaseUrl;
        private string consumerKey;
        private string consumerSecret;
        #endregion

        public ZalrilixFramework(string apiBaseUrl, string consumerKey, string consumerSecret)
        {
            this.apiBaseUrl = apiBaseUrl;
            this.consumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
        }

        #region public methods
        /// <summary>
        /// Exchanges the user's name and password for an access token, signed with the consumer
        /// secret alone. False when the service refuses them or does not answer.
        /// </summary>
        public bool Login(string userName, string password)
        {
            string url = apiBaseUrl + "oauth/access_token";
            NameValueCollection form = new NameValueCollection();
            form.Add("x_auth_username", userName);
            form.Add("x_auth_password", password);
            form.Add("x_auth_mode", "client_auth");

            try
            {
                HttpWebRequest request = CreateRequest("POST", Sign("POST", url, form, null, string.Empty));
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] body = Encoding.UTF8.GetBytes(JoinParameters(form));
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }

                string answer;
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    answer = reader.ReadToEnd();
                }

                NameValueCollection values = HttpUtility.ParseQueryString(answer);
                ZalrilixStorage.Instance.AccessToken = values["oauth_token"];
                ZalrilixStorage.Instance.AccessTokenSecret = values["oauth_token_secret"];
                ZalrilixStorage.Instance.UserID = values["user_id"];
                ZalrilixStorage.Instance.LastTokenValidation = DateTime.Now;
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        public XDocument GetInstantQueue()
        {
            return GetDocument("GET", apiBaseUrl + "users/" + ZalrilixStorage.Instance.UserID + "/queues/instant");
        }

        /// <summary>
        /// Follows a link that an earlier document gave.
        /// </summary>
        public XDocument GetArbitraryUrl(Uri url)
        {
            return GetDocument("GET", url.AbsoluteUri);
        }

        /// <summary>
        /// Deletes the queue item whose id, a URL, is given.
        /// </summary>
        public XDocument RemoveQueueItem(string id)
        {
            return GetDocument("DELETE", id);
        }

        /// <summary>
        /// The signed URL of the title's player page.
        /// </summary>
        public string GetMovieLocation(string id)
        {
            return Sign("GET", apiBaseUrl + "movies/" + id + "/play", null, ZalrilixStorage.Instance.AccessToken, ZalrilixStorage.Instance.AccessTokenSecret);
        }
        #endregion

        #region private methods
        /// <summary>
        /// A signed request with the user's token; null when it fails.
        /// </summary>
        private XDocument GetDocument(string method, string url)
        {
            try
            {
                HttpWebRequest request = CreateRequest(method, Sign(method, url, null, ZalrilixStorage.Instance.AccessToken, ZalrilixStorage.Instance.AccessTokenSecret));
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    return XDocument.Load(stream);
                }
            }
            catch (WebException)
            {
                return null;
            }
        }

        private HttpWebRequest CreateRequest(string method, string url)
        {
            if (ZalrilixStorage.Instance.Cookies == null)
            {
                ZalrilixStorage.Instance.Cookies = new CookieContainer();
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.CookieContainer = ZalrilixStorage.Instance.Cookies;
            return request;
        }

        /// <summary>
        /// Returns the URL with the OAuth parameters and signature in its query string (RFC 5849).
        /// The signature covers the URL's own query, the form fields and the OAuth parameters;
        /// its key is the consumer secret and the token secret. A null token signs without one.
        /// </summary>
        private string Sign(string method, string url, NameValueCollection form, string token, string tokenSecret)
        {
            Uri uri = new Uri(url);
            string baseUrl = uri.Scheme + "://" + uri.Authority + uri.AbsolutePath;

            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
            query.Add("oauth_consumer_key", consumerKey);
            if (token != null)
            {
                query.Add("oauth_token", token);
            }
            query.Add("oauth_nonce", Guid.NewGuid().ToString("N"));
            query.Add("oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString());
            query.Add("oauth_signature_method", "HMAC-SHA1");
            query.Add("oauth_version", "1.0");

            NameValueCollection signed = new NameValueCollection(query);
            if (form != null)
            {
                signed.Add(form);
            }

            string baseString = method.ToUpperInvariant() + "&" + Encode(baseUrl) + "&" + Encode(JoinParameters(signed));
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(consumerSecret) + "&" + Encode(tokenSecret ?? string.Empty))))
            {
                query.Add("oauth_signature", Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))));
            }

            return baseUrl + "?" + JoinParameters(query);
        }

        /// <summary>
        /// Encodes each name and value and joins them sorted, as the signature's base string wants.
        /// </summary>
        private static string JoinParameters(NameValueCollection parameters)
        {
            var pairs = (from name in parameters.AllKeys
                         from value in parameters.GetValues(name)
                         select new { Name = Encode(name), Value = Encode(value) })
                        .OrderBy(pair => pair.Name, StringComparer.Ordinal)
                        .ThenBy(pair => pair.Value, StringComparer.Ordinal);
            return string.Join("&", pairs.Select(pair => pair.Name + "=" + pair.Value).ToArray());
        }

        /// <summary>
        /// Percent-encodes every UTF-8 byte but the unreserved characters (RFC 3986).
        /// </summary>
        private static string Encode(string value)
        {
            StringBuilder result = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
                {
                    result.Append(c);
                }
                else
                {
                    result.Append('%').Append(b.ToString("X2"));
                }
            }
            return result.ToString();
        }
        #endregion
    }
}
