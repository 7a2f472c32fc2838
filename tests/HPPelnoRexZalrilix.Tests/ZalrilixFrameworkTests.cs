/*
 * Each test gets its own ZalrilixServer on a free loopback port and a fresh ZalrilixStorage
 * singleton. It then signs in through ZalrilixFramework and checks what comes back: the stored
 * token and user id, the instant queue and its positions, removal from the queue, the detail
 * documents reached through a queue item's links, a series' episodes and the signed player page.
 * Dispose stops the server after each test. The expected names, ids and password come from the
 * data.xml that the server loads.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using IXVEVO.PelnoRex.Zalrilix;
using Xunit;
using ZalrilixService;

namespace HPPelnoRexZalrilix.Tests
{
    /// <summary>
    /// Runs ZalrilixFramework, made as MainView makes it from the default settings' consumer,
    /// against the service stand-in on a free loopback port, a new one for each test.
    /// </summary>
    public class ZalrilixFrameworkTests : IDisposable
    {
        private ZalrilixServer server;
        private string baseUrl;
        private ZalrilixFramework framework;

        public ZalrilixFrameworkTests()
        {
            // Binding port 0 lets the system pick a free port; the probe is stopped at once so
            // that the server can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            server = new ZalrilixServer(port);
            server.Start();

            // A fresh storage instance for each test, so a token from an earlier test cannot carry
            // over; Login stores the token, the token secret and the user id there.
            ZalrilixStorage.Instance = new ZalrilixStorage();
            baseUrl = "http://127.0.0.1:" + port + "/";
            // The consumer key and secret must match the consumer in the server's data.xml, or
            // every signature check fails, as the second Login in the first test shows.
            framework = new ZalrilixFramework(baseUrl, "hppelnorex-zalrilix", "hppelnorex-stand-in-secret");
        }

        public void Dispose()
        {
            server.Stop();
        }

        private XDocument SignedInQueue()
        {
            Assert.True(framework.Login("ada@example.org", "analytical"));
            return framework.GetInstantQueue();
        }

        private static string Link(XElement item, string title)
        {
            return item.Elements("link").Single(link => link.Attribute("title").Value == title).Attribute("href").Value;
        }

        [Fact]
        public void SignInKeepsTheTokenAndUserOnlyForTheRightPasswordAndConsumer()
        {
            Assert.False(framework.Login("ada@example.org", "wrong"));
            // The right password but a wrong consumer secret: the signature does not check, so
            // sign-in fails as well.
            Assert.False(new ZalrilixFramework(baseUrl, "hppelnorex-zalrilix", "not-the-secret").Login("ada@example.org", "analytical"));
            // Neither failed sign-in stored a token.
            Assert.Null(ZalrilixStorage.Instance.AccessToken);

            Assert.True(framework.Login("ada@example.org", "analytical"));
            Assert.Equal("1001", ZalrilixStorage.Instance.UserID);
            Assert.False(string.IsNullOrEmpty(ZalrilixStorage.Instance.AccessToken));
            Assert.False(string.IsNullOrEmpty(ZalrilixStorage.Instance.AccessTokenSecret));
        }

        [Fact]
        public void TheQueueListsTheUsersTitlesInOrder()
        {
            XDocument queue = SignedInQueue();

            XElement[] items = queue.Root.Elements("queue_item").ToArray();
            Assert.Equal("5", queue.Root.Element("number_of_results").Value);
            // Positions count from 1, in queue order.
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, items.Select(item => item.Element("position").Value));
            Assert.Equal("The Lighthouse Keeper", items[0].Element("title").Attribute("short").Value);
            Assert.EndsWith("/users/1001/queues/instant/available/70001", items[0].Element("id").Value);
        }

        [Fact]
        public void RemovingATitleClosesUpTheQueue()
        {
            XElement first = SignedInQueue().Root.Elements("queue_item").First();

            // The item's id, a full URL ending in the title id, is handed to RemoveQueueItem as it
            // stands.
            XDocument status = framework.RemoveQueueItem(first.Element("id").Value);
            XDocument queue = framework.GetInstantQueue();

            Assert.Equal("200", status.Root.Element("status_code").Value);
            Assert.Equal("4", queue.Root.Element("number_of_results").Value);
            Assert.DoesNotContain(queue.Root.Elements("queue_item"), item => item.Element("id").Value == first.Element("id").Value);
            // The remaining items are numbered 1 to 4 because the server numbers positions afresh
            // from the queue's order on each fetch.
            Assert.Equal(new[] { "1", "2", "3", "4" }, queue.Root.Elements("queue_item").Select(item => item.Element("position").Value));
        }

        [Fact]
        public void ATitlesDetailsComeThroughTheQueuesLinks()
        {
            XElement item = SignedInQueue().Root.Elements("queue_item").First();

            // The links are absolute URLs built on the server's base URL, so GetArbitraryUrl
            // fetches them as given.
            XDocument synopsis = framework.GetArbitraryUrl(new Uri(Link(item, "synopsis")));
            XDocument cast = framework.GetArbitraryUrl(new Uri(Link(item, "cast")));
            XDocument directors = framework.GetArbitraryUrl(new Uri(Link(item, "directors")));

            Assert.StartsWith("When the lamp of a remote lighthouse", synopsis.Root.Value);
            Assert.Equal(new[] { "Maren Holt", "Edwin Sayers", "Luca Brandt" }, cast.Descendants("person").Select(person => person.Element("name").Value));
            Assert.Equal(new[] { "Ines Calloway" }, directors.Descendants("person").Select(person => person.Element("name").Value));
        }

        [Fact]
        public void ASeriesListsItsEpisodes()
        {
            // Single: exactly one queued title has an episodes link, so exactly one is a series.
            XElement series = SignedInQueue().Root.Elements("queue_item").Single(item => item.Elements("link").Any(link => link.Attribute("title").Value == "episodes"));

            XDocument episodes = framework.GetArbitraryUrl(new Uri(Link(series, "episodes")));

            XElement[] titles = episodes.Descendants("catalog_title").ToArray();
            Assert.Equal(new[] { "The Crossing", "Low Water", "Fog Bell" }, titles.Select(title => title.Element("title").Attribute("episode_short").Value));
            // An episode's id is its catalog/titles URL; the first episode's id is 70061.
            Assert.EndsWith("/70061", titles[0].Element("id").Value);
            // Every episode falls under the tv_ratings scheme, which the server picks when a
            // rating starts with TV-.
            Assert.All(titles, title => Assert.Contains(title.Elements("category"), category => category.Attribute("scheme").Value.EndsWith("/tv_ratings")));
        }

        [Fact]
        public void ThePlayerPageIsServedOnlyToItsSignature()
        {
            SignedInQueue();
            // The returned location carries the OAuth parameters and the signature in its query,
            // so a plain WebClient can load it without signing.
            string location = framework.GetMovieLocation("70001");

            using (WebClient client = new WebClient())
            {
                Assert.Contains("zalrilix.Silverlight.MoviePlayer", client.DownloadString(location));

                // Putting an A in front of the signature changes it, so the server refuses the
                // page with 401.
                string altered = location.Replace("oauth_signature=", "oauth_signature=A");
                WebException refused = Assert.Throws<WebException>(() => client.DownloadString(altered));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
            }
        }

        [Fact]
        public void AnUnknownTokenGetsNoQueue()
        {
            SignedInQueue();
            // The server never issued this token, so it refuses the request and GetInstantQueue
            // gives null.
            ZalrilixStorage.Instance.AccessToken = "unknown";

            Assert.Null(framework.GetInstantQueue());
        }
    }
}
