/*
 * Drives TwitterUtils through the PIN-based OAuth sign-in and a status post against
 * TwitterStubServer on loopback. The stub's statuses list records what was posted. The call order
 * is GetOAuthToken for the authorization URL, then GetOAuthAccessTokenWithPIN with the PIN read
 * from that page, then UpdateStatusOAuth. RemakeOAuth drops the sign-in.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Quatarex.Twitter;
using TwitterStub;
using Xunit;

namespace Quatarex.Tests
{
    public class TwitterUtilsTests : IDisposable
    {
        private const string ConsumerKey = "test-consumer-key";
        private const string ConsumerSecret = "test-consumer-secret";
        private readonly TwitterStubServer server;
        private readonly TwitterUtils twitterUtils = new TwitterUtils();

        public TwitterUtilsTests()
        {
            // Binding port 0 lets the OS choose a free port. The probe is stopped so the stub can
            // bind the same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new TwitterStubServer(port, ConsumerKey, ConsumerSecret);
            server.Start();
            // Points every request of this TwitterUtils at the stub instead of the real service.
            twitterUtils.apiUrl = "http://127.0.0.1:" + port + "/";
        }

        public void Dispose()
        {
            server.Stop();
        }

        // The user opens the authorization page and reads the PIN there.
        private static string ReadPin(string url)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // Takes the first digits inside a code element. If the page has none, an empty
                // string comes back.
                return Regex.Match(client.DownloadString(url), "<code>(\\d+)</code>").Groups[1].Value;
            }
        }

        [Fact]
        public void SignInByPinThenPostReachesTwitter()
        {
            string url = twitterUtils.GetOAuthToken(ConsumerKey, ConsumerSecret);
            string accessToken = twitterUtils.GetOAuthAccessTokenWithPIN(ReadPin(url), ConsumerKey, ConsumerSecret);
            // The returned token is also kept on the instance, together with a non-empty secret.
            Assert.Equal(twitterUtils.accessToken, accessToken);
            Assert.False(string.IsNullOrEmpty(twitterUtils.accessTokenSecret));

            twitterUtils.UpdateStatusOAuth("募集中です！ 火山 (3/4) #Quatarex", ConsumerKey, ConsumerSecret);

            Assert.Equal(new[] { "募集中です！ 火山 (3/4) #Quatarex" }, server.statuses);
        }

        [Fact]
        public void WrongPinWrongSecretAndSignedOutPostsAreRefused()
        {
            string url = twitterUtils.GetOAuthToken(ConsumerKey, ConsumerSecret);
            string pin = ReadPin(url);
            // Chooses a seven-digit PIN that always differs from the real one.
            string wrongPin = pin == "0000000" ? "1111111" : "0000000";
            Assert.ThrowsAny<Exception>(() => twitterUtils.GetOAuthAccessTokenWithPIN(wrongPin, ConsumerKey, ConsumerSecret));

            // A fresh instance with a wrong consumer secret is refused at the request-token step.
            Assert.ThrowsAny<Exception>(() => new TwitterUtils { apiUrl = twitterUtils.apiUrl }.GetOAuthToken(ConsumerKey, "wrong-secret"));

            twitterUtils.GetOAuthAccessTokenWithPIN(pin, ConsumerKey, ConsumerSecret);
            // After a valid sign-in, RemakeOAuth must leave the instance unable to post. The empty
            // statuses list shows that no post in this test got through.
            twitterUtils.RemakeOAuth();
            Assert.ThrowsAny<Exception>(() => twitterUtils.UpdateStatusOAuth("posted after sign-out", ConsumerKey, ConsumerSecret));
            Assert.Empty(server.statuses);
        }
    }
}
