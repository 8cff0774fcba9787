/*
 * Signs in to Twitter by PIN and posts statuses, with OAuth 1.0a (RFC 5849) HMAC-SHA1 signed
 * requests. GetOAuthToken gets a request token and gives the authorization page's URL, where the
 * user reads the PIN; GetOAuthAccessTokenWithPIN trades the request token and the PIN for the
 * access token and secret; UpdateStatusOAuth posts with them. apiUrl is the API's base URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Quatarex.Twitter
{
    public class TwitterUtils
    {
        public string apiUrl;
        /// <summary>
        /// Filled in by GetOAuthAccessTokenWithPIN; UpdateStatusOAuth refuses to post while it is
        /// null or empty. Being public, a saved pair can be put back here without signing in again.
        /// </summary>
        public string accessToken;
        public string accessTokenSecret;

        /// <summary>
        /// Set by GetOAuthToken and cleared once traded for the access token, so null means no PIN
        /// sign-in is under way.
        /// </summary>
        private string requestToken;
        private string requestTokenSecret;

        public string GetOAuthToken(string _consumerKey, string _consumerSecret)
        {
            Dictionary<string, string> _oauth = new Dictionary<string, string>();
            // "oob" asks for the PIN flow: the authorization page shows a code to the user instead
            // of redirecting to a callback.
            _oauth["oauth_callback"] = "oob";
            Dictionary<string, string> _result = PostOAuth("oauth/request_token", new Dictionary<string, string>(), _oauth, _consumerKey, _consumerSecret, null, null);
            // The indexer throws KeyNotFoundException if the answer lacks either key.
            requestToken = _result["oauth_token"];
            requestTokenSecret = _result["oauth_token_secret"];
            return apiUrl + "oauth/authorize?oauth_token=" + Uri.EscapeDataString(requestToken);
        }

        public string GetOAuthAccessTokenWithPIN(string _pin, string _consumerKey, string _consumerSecret)
        {
            // Guards against trading a PIN before GetOAuthToken has run, or a second time after a
            // successful trade.
            if(requestToken == null)
            {
                throw new MessageException("PINコードを取得していません");
            }
            Dictionary<string, string> _oauth = new Dictionary<string, string>();
            _oauth["oauth_verifier"] = _pin;
            // This request is signed with the request token secret, so it must come from the same
            // GetOAuthToken call that produced the PIN.
            Dictionary<string, string> _result = PostOAuth("oauth/access_token", new Dictionary<string, string>(), _oauth, _consumerKey, _consumerSecret, requestToken, requestTokenSecret);
            accessToken = _result["oauth_token"];
            accessTokenSecret = _result["oauth_token_secret"];
            // Clearing the request token makes the token single-use: a repeated call now throws
            // instead of sending a spent token.
            requestToken = null;
            requestTokenSecret = null;
            return accessToken;
        }

        /// <summary>
        /// Drops every token, so both the PIN flow and posting must start over.
        /// </summary>
        public void RemakeOAuth()
        {
            requestToken = null;
            requestTokenSecret = null;
            accessToken = null;
            accessTokenSecret = null;
        }

        public void UpdateStatusOAuth(string _message, string _consumerKey, string _consumerSecret)
        {
            if(string.IsNullOrEmpty(accessToken))
            {
                throw new MessageException("Twitterの認証がされていません");
            }
            Dictionary<string, string> _body = new Dictionary<string, string>();
            _body["status"] = _message;
            // The status goes in the form body, so PostOAuth folds it into the signature base
            // string alongside the oauth_ values.
            PostOAuth("1.1/statuses/update.json", _body, new Dictionary<string, string>(), _consumerKey, _consumerSecret, accessToken, accessTokenSecret);
        }

        //署名付きPOSTを送り、応答のフォーム形式の値を返す
        private Dictionary<string, string> PostOAuth(string _path, Dictionary<string, string> _body, Dictionary<string, string> _oauth,
            string _consumerKey, string _consumerSecret, string _token, string _tokenSecret)
        {
            string _url = apiUrl + _path;
            // The caller's dictionary is filled in place; the same entries feed both the signature
            // and the Authorization header.
            _oauth["oauth_consumer_key"] = _consumerKey;
            _oauth["oauth_nonce"] = Guid.NewGuid().ToString("N");
            _oauth["oauth_signature_method"] = "HMAC-SHA1";
            // Unix time in whole seconds; the cast truncates, e.g. 1.9 seconds past the epoch
            // gives "1".
            _oauth["oauth_timestamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            _oauth["oauth_version"] = "1.0";
            // Null only for the request-token step, which has no token yet.
            if(_token != null)
            {
                _oauth["oauth_token"] = _token;
            }

            //署名ベース文字列 (RFC 5849 3.4.1)
            string _params = string.Join("&", _oauth.Concat(_body)
                .Select(p => new KeyValuePair<string, string>(Uri.EscapeDataString(p.Key), Uri.EscapeDataString(p.Value)))
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value));
            string _baseString = "POST&" + Uri.EscapeDataString(_url) + "&" + Uri.EscapeDataString(_params);
            // With no token secret the key is just the encoded consumer secret followed by "&".
            string _key = Uri.EscapeDataString(_consumerSecret) + "&" + Uri.EscapeDataString(_tokenSecret ?? "");
            using(HMACSHA1 _hmac = new HMACSHA1(Encoding.ASCII.GetBytes(_key)))
            {
                // The signature is added only after hashing, so it reaches the header but not the
                // signed text.
                _oauth["oauth_signature"] = Convert.ToBase64String(_hmac.ComputeHash(Encoding.ASCII.GetBytes(_baseString)));
            }

            HttpWebRequest _request = (HttpWebRequest)WebRequest.Create(_url);
            _request.Method = "POST";
            _request.ContentType = "application/x-www-form-urlencoded";
            // Sends the body at once instead of first waiting for a "100 Continue" reply.
            _request.ServicePoint.Expect100Continue = false;
            _request.Headers[HttpRequestHeader.Authorization] = "OAuth " + string.Join(", ",
                _oauth.Select(p => Uri.EscapeDataString(p.Key) + "=\"" + Uri.EscapeDataString(p.Value) + "\""));
            // ASCII is enough here because EscapeDataString leaves only ASCII characters;
            // non-ASCII status text becomes UTF-8 %XX escapes.
            byte[] _bytes = Encoding.ASCII.GetBytes(string.Join("&",
                _body.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value))));
            using(Stream _stream = _request.GetRequestStream())
            {
                _stream.Write(_bytes, 0, _bytes.Length);
            }

            string _response;
            // A non-success HTTP status makes GetResponse throw WebException, which propagates to
            // the caller.
            using(WebResponse _webResponse = _request.GetResponse())
            using(StreamReader _reader = new StreamReader(_webResponse.GetResponseStream(), Encoding.UTF8))
            {
                _response = _reader.ReadToEnd();
            }
            Dictionary<string, string> _result = new Dictionary<string, string>();
            // Splits an answer such as "oauth_token=a&oauth_token_secret=b" into pairs. Pieces
            // without '=' are dropped, and a repeated key keeps its last value.
            foreach(string _pair in _response.Split('&'))
            {
                string[] _kv = _pair.Split(new char[] { '=' }, 2);
                if(_kv.Length == 2)
                {
                    _result[Uri.UnescapeDataString(_kv[0])] = Uri.UnescapeDataString(_kv[1]);
                }
            }
            return _result;
        }
    }
}
