/*
 * Stand-in for the Twitter API (Twitter can't be reached here): a small HTTP server on 127.0.0.1
 * serving the OAuth 1.0a PIN sign-in and status posting that Quatarex.Twitter.TwitterUtils uses.
 *   POST oauth/request_token      (oauth_callback=oob) gives a fresh request token and secret
 *   GET  oauth/authorize          shows a fresh PIN for that request token
 *   POST oauth/access_token       trades the request token and the PIN (oauth_verifier) for a
 *                                 fresh access token and secret
 *   POST 1.1/statuses/update.json records and prints the status, signed with an access token
 * Every POST must carry an HMAC-SHA1 signature made with the consumer secret it was started with
 * and the token secret it issued; otherwise it answers 401.
 * Start: mono TwitterStub.exe PORT CONSUMER_KEY CONSUMER_SECRET
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace TwitterStub
{
    public class TwitterStubServer
    {
        public List<string> statuses = new List<string>();

        private string consumerKey;
        private string consumerSecret;
        private HttpListener listener = new HttpListener();
        private Dictionary<string, string> requestTokens = new Dictionary<string, string>();
        private Dictionary<string, string> pins = new Dictionary<string, string>();
        private Dictionary<string, string> accessTokens = new Dictionary<string, string>();
        private RandomNumberGenerator random = RandomNumberGenerator.Create();

        public TwitterStubServer(int _port, string _consumerKey, string _consumerSecret)
        {
            consumerKey = _consumerKey;
            consumerSecret = _consumerSecret;
            listener.Prefixes.Add("http://127.0.0.1:" + _port + "/");
        }

        public static void Main(string[] args)
        {
            TwitterStubServer _server = new TwitterStubServer(int.Parse(args[0]), args[1], args[2]);
            _server.Start();
            Console.WriteLine("Twitter stand-in on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            Thread _thread = new Thread(() =>
            {
                while(listener.IsListening)
                {
                    HttpListenerContext _context;
                    try
                    {
                        _context = listener.GetContext();
                    }
                    catch(Exception)
                    {
                        break;
                    }
                    try
                    {
                        Handle(_context);
                    }
                    catch(Exception _exception)
                    {
                        //応答済み・切断済みの要求は捨てて次を待つ
                        Console.WriteLine("request failed: " + _exception.Message);
                    }
                }
            });
            _thread.IsBackground = true;
            _thread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Handle(HttpListenerContext _context)
        {
            HttpListenerRequest _request = _context.Request;
            string _path = _request.Url.AbsolutePath;
            Dictionary<string, string> _query = ParseForm(_request.Url.Query.TrimStart('?'));

            if(_request.HttpMethod == "GET" && _path == "/oauth/authorize")
            {
                string _token;
                if(!_query.TryGetValue("oauth_token", out _token) || !requestTokens.ContainsKey(_token))
                {
                    Respond(_context, 404, "text/plain", "unknown request token");
                    return;
                }
                // Twitter's authorize page makes the user sign in and approve the application
                // before it shows a PIN; here any GET with a known request token gets a PIN at
                // once, and each GET replaces the previous one.
                string _pin = (BitConverter.ToUInt32(RandomBytes(4), 0) % 10000000).ToString("D7");
                pins[_token] = _pin;
                Respond(_context, 200, "text/html; charset=utf-8", "<html><body><p>PIN: <code>" + _pin + "</code></p></body></html>");
                return;
            }

            string _body;
            using(StreamReader _reader = new StreamReader(_request.InputStream, Encoding.UTF8))
            {
                _body = _reader.ReadToEnd();
            }
            Dictionary<string, string> _form = ParseForm(_body);
            Dictionary<string, string> _oauth = new Dictionary<string, string>();
            foreach(Match _match in Regex.Matches(_request.Headers["Authorization"] ?? "", "(\\w+)=\"([^\"]*)\""))
            {
                _oauth[Uri.UnescapeDataString(_match.Groups[1].Value)] = Uri.UnescapeDataString(_match.Groups[2].Value);
            }

            string _token2;
            _oauth.TryGetValue("oauth_token", out _token2);
            string _tokenSecret = "";
            if(_request.HttpMethod != "POST" || !new[] { "/oauth/request_token", "/oauth/access_token", "/1.1/statuses/update.json" }.Contains(_path))
            {
                Respond(_context, 404, "text/plain", "not found");
                return;
            }
            if(_path != "/oauth/request_token"
                && (_token2 == null || !(_path == "/oauth/access_token" ? requestTokens : accessTokens).TryGetValue(_token2, out _tokenSecret)))
            {
                Respond(_context, 401, "text/plain", "unknown token");
                return;
            }
            if(!CheckSignature(_request, _oauth, _query, _form, _tokenSecret))
            {
                Respond(_context, 401, "text/plain", "invalid signature");
                return;
            }

            if(_path == "/oauth/request_token")
            {
                string _callback;
                // Twitter also accepts a callback URL here; the stub refuses anything other than
                // oob.
                if(!_oauth.TryGetValue("oauth_callback", out _callback) || _callback != "oob")
                {
                    Respond(_context, 401, "text/plain", "oauth_callback=oob is required");
                    return;
                }
                string _newToken = NewToken();
                requestTokens[_newToken] = NewToken();
                Respond(_context, 200, "text/plain", "oauth_token=" + _newToken + "&oauth_token_secret=" + requestTokens[_newToken] + "&oauth_callback_confirmed=true");
            }
            else if(_path == "/oauth/access_token")
            {
                string _pin, _verifier;
                if(!pins.TryGetValue(_token2, out _pin) || !_oauth.TryGetValue("oauth_verifier", out _verifier) || _verifier != _pin)
                {
                    Respond(_context, 401, "text/plain", "wrong PIN");
                    return;
                }
                requestTokens.Remove(_token2);
                pins.Remove(_token2);
                string _newToken = NewToken();
                accessTokens[_newToken] = NewToken();
                // Always answers user_id 1 and screen_name stub, where Twitter returns the
                // signed-in account's id and name.
                Respond(_context, 200, "text/plain", "oauth_token=" + _newToken + "&oauth_token_secret=" + accessTokens[_newToken] + "&user_id=1&screen_name=stub");
            }
            else
            {
                string _status;
                if(!_form.TryGetValue("status", out _status))
                {
                    Respond(_context, 400, "text/plain", "status is required");
                    return;
                }
                // Stores any status text, with none of Twitter's length or duplicate checks.
                lock(statuses)
                {
                    statuses.Add(_status);
                }
                Console.WriteLine("status: " + _status);
                // Answers only an id equal to the number of stored statuses, where Twitter returns
                // the full tweet object.
                Respond(_context, 200, "application/json; charset=utf-8", "{\"id\":" + statuses.Count + "}");
            }
        }

        //RFC 5849 3.4: 署名ベース文字列を作り、HMAC-SHA1で照合する
        private bool CheckSignature(HttpListenerRequest _request, Dictionary<string, string> _oauth,
            Dictionary<string, string> _query, Dictionary<string, string> _form, string _tokenSecret)
        {
            // Checks only the consumer key and the signature; unlike Twitter, it never rejects a
            // request whose oauth_timestamp is far from the server clock.
            string _signature, _key;
            if(!_oauth.TryGetValue("oauth_signature", out _signature) || !_oauth.TryGetValue("oauth_consumer_key", out _key)
                || _key != consumerKey)
            {
                return false;
            }
            IEnumerable<KeyValuePair<string, string>> _all = _oauth.Where(p => p.Key != "oauth_signature").Concat(_query).Concat(_form);
            string _params = string.Join("&", _all
                .Select(p => new KeyValuePair<string, string>(Uri.EscapeDataString(p.Key), Uri.EscapeDataString(p.Value)))
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value));
            string _baseString = _request.HttpMethod + "&" + Uri.EscapeDataString(_request.Url.GetLeftPart(UriPartial.Path)) + "&" + Uri.EscapeDataString(_params);
            using(HMACSHA1 _hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Uri.EscapeDataString(consumerSecret) + "&" + Uri.EscapeDataString(_tokenSecret))))
            {
                return Convert.ToBase64String(_hmac.ComputeHash(Encoding.ASCII.GetBytes(_baseString))) == _signature;
            }
        }

        private static Dictionary<string, string> ParseForm(string _text)
        {
            Dictionary<string, string> _result = new Dictionary<string, string>();
            foreach(string _pair in _text.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] _kv = _pair.Split(new char[] { '=' }, 2);
                _result[Uri.UnescapeDataString(_kv[0].Replace('+', ' '))] = _kv.Length == 2 ? Uri.UnescapeDataString(_kv[1].Replace('+', ' ')) : "";
            }
            return _result;
        }

        private byte[] RandomBytes(int _count)
        {
            byte[] _bytes = new byte[_count];
            random.GetBytes(_bytes);
            return _bytes;
        }

        private string NewToken()
        {
            return BitConverter.ToString(RandomBytes(20)).Replace("-", "").ToLowerInvariant();
        }

        private static void Respond(HttpListenerContext _context, int _status, string _contentType, string _text)
        {
            byte[] _bytes = Encoding.UTF8.GetBytes(_text);
            _context.Response.StatusCode = _status;
            _context.Response.ContentType = _contentType;
            _context.Response.ContentLength64 = _bytes.Length;
            _context.Response.OutputStream.Write(_bytes, 0, _bytes.Length);
            _context.Response.Close();
        }
    }
}
