// Stand-in for the Zalrilix service: an HTTP server on 127.0.0.1 that signs users in with OAuth
// 1.0 tokens and serves their instant queues, title details, episodes, box art, a sign-up form
// and a stand-in of the script player's page, all built from the invented data in data.xml.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace ZalrilixService
{
    public class ZalrilixServer
    {
        #region private members
        private const string CategoriesScheme = "http://api.zalrilix.com/categories/";

        private HttpListener listener = new HttpListener();
        private string folder;
        private XElement data;

        /// <summary>
        /// The signed-in users by access token; kept in memory only.
        /// </summary>
        private Dictionary<string, Session> sessions = new Dictionary<string, Session>();

        private class Session
        {
            public string Secret;
            public XElement User;
        }
        #endregion

        /// <summary>
        /// Reads data.xml, player.html and blank.png from the program's folder.
        /// </summary>
        public ZalrilixServer(int port)
        {
            folder = AppDomain.CurrentDomain.BaseDirectory;
            data = XElement.Load(Path.Combine(folder, "data.xml"));
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        #region public methods
        /// <summary>
        /// Listens, and answers one request after the other on a background thread.
        /// </summary>
        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }
        #endregion

        #region requests
        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    return;
                }

                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    // A client that hung up cannot be answered; the next request still is.
                    try
                    {
                        Answer(context, 500, Status(500, e.Message));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string method = request.HttpMethod;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            string baseUrl = request.Url.GetLeftPart(UriPartial.Authority) + "/";
            NameValueCollection form = ReadForm(request);

            if (method == "POST" && Matches(path, "oauth", "access_token"))
            {
                SignIn(context, form);
                return;
            }
            if (Matches(path, "signup"))
            {
                SignUp(context, form);
                return;
            }
            if (method == "GET" && path.Length == 3 && path[0] == "boxart" && (path[1] == "large" || path[1] == "ghd")
                && FindTitle(Path.GetFileNameWithoutExtension(path[2])) != null && path[2].EndsWith(".png"))
            {
                Answer(context, 200, "image/png", File.ReadAllBytes(Path.Combine(folder, "blank.png")));
                return;
            }

            // Everything else is signed with the user's token.
            Session session;
            string token = SignedParameters(request, form)["oauth_token"];
            if (token == null || !sessions.TryGetValue(token, out session) || !SignatureChecks(request, form, session.Secret))
            {
                Answer(context, 401, Status(401, "The token is unknown or the signature does not check."));
                return;
            }

            string userId = (string)session.User.Attribute("id");
            if (path.Length >= 4 && Matches(path.Take(4).ToArray(), "users", userId, "queues", "instant"))
            {
                if (method == "GET" && path.Length == 4)
                {
                    Answer(context, 200, Queue(session.User, baseUrl));
                    return;
                }
                if (method == "DELETE" && path.Length == 6 && path[4] == "available")
                {
                    RemoveFromQueue(context, session.User, path[5]);
                    return;
                }
            }

            XElement title = (path.Length > 1) ? FindTitle(path[path.Length - 2]) : null;
            if (method == "GET" && title != null && path.Length == 4 && path[0] == "catalog" && path[1] == "titles")
            {
                XElement document = TitleDocument(title, path[3], baseUrl);
                if (document != null)
                {
                    Answer(context, 200, document);
                    return;
                }
            }
            if (method == "GET" && title != null && path.Length == 3 && path[0] == "movies" && path[2] == "play" && title.Attribute("runtime") != null)
            {
                string page = File.ReadAllText(Path.Combine(folder, "player.html"))
                    .Replace("{{title}}", HttpUtility.HtmlEncode((string)title.Attribute("name")))
                    .Replace("{{duration}}", (int.Parse((string)title.Attribute("runtime")) * 1000).ToString());
                Answer(context, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(page));
                return;
            }

            Answer(context, 404, Status(404, "Nothing is here."));
        }

        /// <summary>
        /// Exchanges a listed user's name and password for a token, in a request signed with the
        /// consumer secret alone.
        /// </summary>
        private void SignIn(HttpListenerContext context, NameValueCollection form)
        {
            XElement user = data.Element("users").Elements("user")
                .FirstOrDefault(u => (string)u.Attribute("name") == form["x_auth_username"] && (string)u.Attribute("password") == form["x_auth_password"]);

            if (user == null || form["x_auth_mode"] != "client_auth" || !SignatureChecks(context.Request, form, string.Empty))
            {
                Answer(context, 401, Status(401, "The user name or password is wrong, or the request is not signed."));
                return;
            }

            string token = NewKey();
            Session session = new Session { Secret = NewKey(), User = user };
            sessions[token] = session;
            Answer(context, 200, "application/x-www-form-urlencoded",
                Encoding.UTF8.GetBytes("oauth_token=" + token + "&oauth_token_secret=" + session.Secret + "&user_id=" + user.Attribute("id").Value));
        }

        /// <summary>
        /// The sign-up form; posting it adds a user with an empty queue.
        /// </summary>
        private void SignUp(HttpListenerContext context, NameValueCollection form)
        {
            string message = "Make an account to sign in with.";
            int statusCode = 200;
            if (context.Request.HttpMethod == "POST")
            {
                string email = (form["email"] ?? string.Empty).Trim();
                string password = form["password"] ?? string.Empty;
                XElement users = data.Element("users");

                if (email.Length == 0 || password.Length == 0)
                {
                    message = "Enter an e-mail and a password.";
                    statusCode = 400;
                }
                else if (users.Elements("user").Any(u => (string)u.Attribute("name") == email))
                {
                    message = "That e-mail already has an account.";
                    statusCode = 409;
                }
                else
                {
                    int id = users.Elements("user").Max(u => (int)u.Attribute("id")) + 1;
                    users.Add(new XElement("user", new XAttribute("id", id), new XAttribute("name", email), new XAttribute("password", password)));
                    Answer(context, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(
                        "<html><body><h1>Welcome</h1><p>The account " + HttpUtility.HtmlEncode(email) + " is ready: sign in with it in the program.</p></body></html>"));
                    return;
                }
            }

            Answer(context, statusCode, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(
                "<html><body><h1>Start your free trial</h1><p>" + HttpUtility.HtmlEncode(message) + "</p>" +
                "<form method=\"post\" action=\"/signup\"><p>E-mail <input name=\"email\" /></p>" +
                "<p>Password <input name=\"password\" type=\"password\" /></p><p><input type=\"submit\" value=\"Sign up\" /></p></form></body></html>"));
        }

        private void RemoveFromQueue(HttpListenerContext context, XElement user, string titleId)
        {
            XElement queued = user.Elements("queued").FirstOrDefault(q => (string)q.Attribute("title") == titleId);
            if (queued == null)
            {
                Answer(context, 404, Status(404, "The title is not in the queue."));
                return;
            }

            queued.Remove();
            Answer(context, 200, Status(200, "The title was removed from the queue."));
        }
        #endregion

        #region documents
        /// <summary>
        /// The user's instant queue in queue order, positions 1 to N.
        /// </summary>
        private XElement Queue(XElement user, string baseUrl)
        {
            XElement[] titles = user.Elements("queued").Select(q => FindTitle((string)q.Attribute("title"))).ToArray();
            XElement queue = new XElement("queue",
                new XElement("number_of_results", titles.Length),
                new XElement("start_index", 0));

            for (int i = 0; i < titles.Length; i++)
            {
                queue.Add(new XElement("queue_item",
                    new XElement("id", baseUrl + "users/" + user.Attribute("id").Value + "/queues/instant/available/" + titles[i].Attribute("id").Value),
                    new XElement("position", i + 1),
                    TitleContent(titles[i], baseUrl)));
            }
            return queue;
        }

        /// <summary>
        /// A title's synopsis, cast, directors or, for a series, episodes; null for anything else.
        /// </summary>
        private XElement TitleDocument(XElement title, string part, string baseUrl)
        {
            switch (part)
            {
                case "synopsis":
                    return new XElement("synopsis", title.Element("synopsis").Value);
                case "cast":
                case "directors":
                    XElement people = Inherited(title, part);
                    return (people == null) ? null : new XElement("people",
                        people.Elements("person").Select(person => new XElement("person", new XElement("name", person.Value))));
                case "episodes":
                    XElement[] episodes = title.Elements("episode").ToArray();
                    return (episodes.Length == 0) ? null : new XElement("catalog_titles",
                        new XElement("number_of_results", episodes.Length),
                        episodes.Select(episode => new XElement("catalog_title",
                            new XElement("id", baseUrl + "catalog/titles/" + episode.Attribute("id").Value),
                            TitleContent(episode, baseUrl))));
            }
            return null;
        }

        /// <summary>
        /// What a queue item and a catalog title share: title, box art, year, runtime, ratings,
        /// categories and the links to the title's other documents.
        /// </summary>
        private IEnumerable<XElement> TitleContent(XElement title, string baseUrl)
        {
            string id = (string)title.Attribute("id");
            string link = baseUrl + "catalog/titles/" + id + "/";
            string rating = (string)title.Attribute("rating");

            if (title.Name == "episode")
            {
                yield return new XElement("title", new XAttribute("short", title.Parent.Attribute("name").Value), new XAttribute("episode_short", title.Attribute("name").Value));
            }
            else
            {
                yield return new XElement("title", new XAttribute("short", title.Attribute("name").Value));
            }
            yield return new XElement("box_art", new XAttribute("large", baseUrl + "boxart/large/" + id + ".png"));
            yield return new XElement("release_year", title.Attribute("year").Value);
            if (title.Attribute("runtime") != null)
            {
                yield return new XElement("runtime", title.Attribute("runtime").Value);
            }
            if (title.Attribute("average_rating") != null)
            {
                yield return new XElement("average_rating", title.Attribute("average_rating").Value);
            }
            yield return Category(rating.StartsWith("TV-") ? "tv_ratings" : "mpaa_ratings", rating);
            foreach (XElement genre in title.AncestorsAndSelf().First(t => t.Elements("genre").Any()).Elements("genre"))
            {
                yield return Category("genres", genre.Value);
            }

            yield return Link(link + "synopsis", "synopsis");
            if (Inherited(title, "cast") != null)
            {
                yield return Link(link + "cast", "cast");
            }
            if (Inherited(title, "directors") != null)
            {
                yield return Link(link + "directors", "directors");
            }
            if (title.Elements("episode").Any())
            {
                yield return Link(link + "episodes", "episodes");
            }
        }

        private static XElement Category(string scheme, string label)
        {
            return new XElement("category", new XAttribute("scheme", CategoriesScheme + scheme), new XAttribute("label", label));
        }

        private static XElement Link(string href, string title)
        {
            return new XElement("link", new XAttribute("href", href), new XAttribute("title", title));
        }

        private static XElement Status(int statusCode, string message)
        {
            return new XElement("status", new XElement("status_code", statusCode), new XElement("message", message));
        }

        /// <summary>
        /// A title or an episode by id; null when there is none.
        /// </summary>
        private XElement FindTitle(string id)
        {
            return data.Element("titles").Descendants()
                .FirstOrDefault(t => (t.Name == "title" || t.Name == "episode") && (string)t.Attribute("id") == id);
        }

        /// <summary>
        /// The title's own element of that name, or its series' when it has none.
        /// </summary>
        private static XElement Inherited(XElement title, string name)
        {
            return title.AncestorsAndSelf().Select(t => t.Element(name)).FirstOrDefault(e => e != null);
        }
        #endregion

        #region signing
        /// <summary>
        /// Checks the request's OAuth 1.0 HMAC-SHA1 signature (RFC 5849) over its query, its form
        /// fields and its OAuth parameters, keyed with the consumer secret and the token secret.
        /// </summary>
        private bool SignatureChecks(HttpListenerRequest request, NameValueCollection form, string tokenSecret)
        {
            XElement consumer = data.Element("consumer");
            NameValueCollection parameters = SignedParameters(request, form);
            string signature = parameters["oauth_signature"];
            if (signature == null || parameters["oauth_consumer_key"] != (string)consumer.Attribute("key"))
            {
                return false;
            }
            parameters.Remove("oauth_signature");

            string baseString = request.HttpMethod + "&" + Encode(request.Url.Scheme + "://" + request.Url.Authority + request.Url.AbsolutePath)
                + "&" + Encode(string.Join("&", parameters.AllKeys
                    .SelectMany(name => parameters.GetValues(name).Select(value => new { Name = Encode(name), Value = Encode(value) }))
                    .OrderBy(pair => pair.Name, StringComparer.Ordinal)
                    .ThenBy(pair => pair.Value, StringComparer.Ordinal)
                    .Select(pair => pair.Name + "=" + pair.Value)
                    .ToArray()));

            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode((string)consumer.Attribute("secret")) + "&" + Encode(tokenSecret))))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))) == signature;
            }
        }

        private static NameValueCollection SignedParameters(HttpListenerRequest request, NameValueCollection form)
        {
            NameValueCollection parameters = HttpUtility.ParseQueryString(request.Url.Query);
            parameters.Add(form);
            return parameters;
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

        private static string NewKey()
        {
            return Guid.NewGuid().ToString("N");
        }
        #endregion

        #region answers
        private static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            if (!request.HasEntityBody || request.ContentType == null || !request.ContentType.StartsWith("application/x-www-form-urlencoded"))
            {
                return new NameValueCollection();
            }
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return HttpUtility.ParseQueryString(reader.ReadToEnd());
            }
        }

        private static bool Matches(string[] path, params string[] expected)
        {
            return path.SequenceEqual(expected);
        }

        private static void Answer(HttpListenerContext context, int statusCode, XElement document)
        {
            Answer(context, statusCode, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(new XDocument(document).ToString()));
        }

        private static void Answer(HttpListenerContext context, int statusCode, string contentType, byte[] body)
        {
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
        #endregion
    }
}
