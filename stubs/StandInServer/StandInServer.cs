// Stand-in for the Jalnovel web API and its sign-in server, which cannot be had here. It listens
// on a localhost address, reads its users, resellers, customers, operators, tools and
// manufacturers from a JSON data file, and answers:
// - sign-in: an authorize page with a plain form for a user of the data file, which redirects to
//   the client's redirect address with a code (and the state); a token endpoint for the code and
//   refresh-token grants, whose tokens carry the user's name and their not-before and expiry times;
//   a small page at the callback path (signin-callback), the redirect address that the app uses;
// - the web API under api/, only for a bearer token that it issued and that has not expired.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public class StandInServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JObject data;
        private readonly TimeSpan tokenLifetime;
        private readonly ConcurrentDictionary<string, JObject> codes = new ConcurrentDictionary<string, JObject>();
        private readonly ConcurrentDictionary<string, JObject> refreshTokens = new ConcurrentDictionary<string, JObject>();
        private readonly ConcurrentDictionary<string, Tuple<JObject, DateTime>> accessTokens = new ConcurrentDictionary<string, Tuple<JObject, DateTime>>();

        public StandInServer(string prefix, string dataFile, TimeSpan tokenLifetime)
        {
            listener.Prefixes.Add(prefix);
            data = JObject.Parse(File.ReadAllText(dataFile));
            this.tokenLifetime = tokenLifetime;
        }

        /// <summary>
        /// The app versions logged through the API.
        /// </summary>
        public List<JObject> VersionLog { get; } = new List<JObject>();

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return;
            }

            try
            {
                Handle(context.Request, context.Response);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                context.Response.StatusCode = 500;
            }

            context.Response.Close();
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            var body = new StreamReader(request.InputStream).ReadToEnd();
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);

            if (path[0] == "connect" && path.Length == 2 && path[1] == "authorize")
            {
                // The authorize page reads only redirect_uri, state and user, and accepts any
                // non-empty redirect address. Other fields such as client_id, response_type and
                // scope come back only as hidden fields and are never checked. An OAuth 2.0
                // authorization server, by contrast, checks the client and the redirect address
                // registered for it.
                Authorize(request.HttpMethod == "POST" ? Parse(body) : Parse(request.Url.Query.TrimStart('?')), request.HttpMethod == "POST", response);
                return;
            }

            if (path[0] == "connect" && path.Length == 2 && path[1] == "token" && request.HttpMethod == "POST")
            {
                Token(Parse(body), response);
                return;
            }

            if (path[0] == "signin-callback" && path.Length == 1)
            {
                Write(response, "text/html", "<html><body><p>Signed in.</p></body></html>");
                return;
            }

            if (path[0] != "api" || path.Length < 2)
            {
                response.StatusCode = 404;
                return;
            }

            var header = request.Headers["Authorization"] ?? string.Empty;
            if (!header.StartsWith("Bearer ") || !accessTokens.TryGetValue(header.Substring(7), out var token) || token.Item2 <= DateTime.UtcNow)
            {
                response.StatusCode = 401;
                return;
            }

            Api(token.Item1, request.HttpMethod, path.Skip(1).ToArray(), body, response);
        }

        private void Api(JObject user, string method, string[] route, string body, HttpListenerResponse response)
        {
            var resellerIds = user["resellerIds"].Select(r => (int)r).ToList();
            var customers = Array("customers").Where(c => resellerIds.Contains((int)c["ResellerId"])).ToList();
            var customerIds = customers.Select(c => (int)c["CustomerId"]).ToList();
            var operators = Array("operators").Where(o => customerIds.Contains((int)o["CustomerId"])).ToList();
            string resource = route[0].ToLowerInvariant();
            int.TryParse(route.Length > 1 ? route[1] : null, out int id);

            if (method == "GET" && resource == "resellers")
            {
                Json(response, Array("resellers").Where(r => resellerIds.Contains((int)r["ResellerId"])));
            }
            else if (method == "GET" && resource == "customers" && route.Length == 1)
            {
                Json(response, customers);
            }
            else if (method == "GET" && resource == "customers")
            {
                Json(response, resellerIds.Contains(id) ? customers.Where(c => (int)c["ResellerId"] == id) : null);
            }
            else if (method == "GET" && resource == "operators" && route.Length == 2 && route[1] != "postallocatecustomcard")
            {
                Json(response, customerIds.Contains(id) ? operators.Where(o => (int)o["CustomerId"] == id) : null);
            }
            else if (method == "GET" && resource == "operator")
            {
                Json(response, operators);
            }
            else if (method == "GET" && resource == "tools")
            {
                Json(response, customerIds.Contains(id) ? Array("tools").Where(t => (int)t["CustomerId"] == id) : null);
            }
            else if (method == "GET" && resource == "manufacturers")
            {
                Json(response, Array("manufacturers"));
            }
            else if (method == "POST" && resource == "operators" && route.Length == 2 && route[1] == "postallocatecustomcard")
            {
                Allocate(JObject.Parse(body), operators, response);
            }
            else if (method == "POST" && resource == "appuserversionlog" && route.Length == 2 && route[1] == "postappuserversion")
            {
                var entry = JObject.Parse(body);
                entry["user"] = user["userName"];
                lock (VersionLog)
                {
                    VersionLog.Add(entry);
                }

                Console.WriteLine("App version logged: " + entry.ToString(Formatting.None));
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        /// <summary>
        /// The operator of that customer gets the card and any other operator of that customer loses
        /// it; an operator of another customer holding the card is a conflict.
        /// </summary>
        private void Allocate(JObject request, List<JToken> visibleOperators, HttpListenerResponse response)
        {
            lock (data)
            {
                var card = (string)request["customCardId"];
                int customerId = (int)request["customerId"];
                var target = visibleOperators.FirstOrDefault(o => (int)o["CustomerId"] == customerId &&
                    string.Equals((string)o["OperatorId"], (string)request["operatorExternalId"], StringComparison.OrdinalIgnoreCase));
                if (target == null)
                {
                    response.StatusCode = 404;
                    return;
                }

                var holders = Array("operators").Where(o => string.Equals((string)o["CustomCardId"], card, StringComparison.OrdinalIgnoreCase)).ToList();
                if (holders.Any(o => (int)o["CustomerId"] != customerId))
                {
                    response.StatusCode = 409;
                    return;
                }

                holders.ForEach(o => o["CustomCardId"] = null);
                target["CustomCardId"] = card;
            }
        }

        private void Authorize(Dictionary<string, string> query, bool submitted, HttpListenerResponse response)
        {
            query.TryGetValue("redirect_uri", out var redirect);
            query.TryGetValue("state", out var state);
            query.TryGetValue("user", out var userName);
            var user = Array("users").FirstOrDefault(u => (string)u["userName"] == userName);
            if (submitted && user != null && !string.IsNullOrEmpty(redirect))
            {
                var code = Guid.NewGuid().ToString("N");
                codes[code] = new JObject { ["user"] = user, ["redirect_uri"] = redirect };
                response.Redirect(redirect + (redirect.Contains("?") ? "&" : "?") + "code=" + code +
                    (state == null ? string.Empty : "&state=" + Uri.EscapeDataString(state)));
                return;
            }

            var page = new StringBuilder("<html><body><h1>Sign in</h1><form method=\"post\" action=\"authorize\">");
            page.Append(submitted ? "<p>Unknown user.</p>" : string.Empty);
            foreach (var field in query.Where(f => f.Key != "user"))
            {
                page.AppendFormat("<input type=\"hidden\" name=\"{0}\" value=\"{1}\"/>", WebUtility.HtmlEncode(field.Key), WebUtility.HtmlEncode(field.Value));
            }

            page.Append("<label>User <select name=\"user\">");
            foreach (var known in Array("users"))
            {
                page.AppendFormat("<option value=\"{0}\">{1}</option>", WebUtility.HtmlEncode((string)known["userName"]), WebUtility.HtmlEncode((string)known["name"]));
            }

            page.Append("</select></label> <button type=\"submit\">Sign in</button></form></body></html>");
            Write(response, "text/html", page.ToString());
        }

        private void Token(Dictionary<string, string> form, HttpListenerResponse response)
        {
            form.TryGetValue("grant_type", out var grant);
            JObject grantOwner = null;
            // The code grant needs only the code and the same redirect address, and a code stays
            // valid until its one use. No client authentication is asked for, unlike an OAuth 2.0
            // token endpoint, which ties the code to the client it was issued to.
            if (grant == "authorization_code" && form.TryGetValue("code", out var code) && codes.TryRemove(code, out var issued) &&
                form.TryGetValue("redirect_uri", out var redirect) && redirect == (string)issued["redirect_uri"])
            {
                grantOwner = (JObject)issued["user"];
            }
            else if (grant == "refresh_token" && form.TryGetValue("refresh_token", out var refresh) && refreshTokens.TryRemove(refresh, out var owner))
            {
                grantOwner = owner;
            }

            if (grantOwner == null)
            {
                response.StatusCode = 400;
                Write(response, "application/json", "{\"error\":\"invalid_grant\"}");
                return;
            }

            var now = DateTime.UtcNow;
            var accessToken = Jwt(grantOwner, now);
            accessTokens[accessToken] = Tuple.Create(grantOwner, now + tokenLifetime);
            var refreshToken = Guid.NewGuid().ToString("N");
            refreshTokens[refreshToken] = grantOwner;
            Write(response, "application/json", new JObject
            {
                ["access_token"] = accessToken,
                ["id_token"] = Jwt(grantOwner, now),
                ["refresh_token"] = refreshToken,
                ["token_type"] = "Bearer",
                ["expires_in"] = (int)tokenLifetime.TotalSeconds
            }.ToString());
        }

        /// <summary>
        /// An unsigned JSON web token: the server knows its tokens by heart instead.
        /// </summary>
        private string Jwt(JObject user, DateTime now)
        {
            long notBefore = new DateTimeOffset(now).ToUnixTimeSeconds();
            var claims = new JObject
            {
                ["sub"] = user["userName"],
                ["name"] = user["name"],
                ["nbf"] = notBefore,
                ["exp"] = notBefore + (long)tokenLifetime.TotalSeconds,
                ["jti"] = Guid.NewGuid().ToString("N")
            };
            return Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(claims.ToString(Formatting.None)) + ".";
        }

        private static string Base64Url(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private IEnumerable<JToken> Array(string name) => (JArray)data[name];

        private static Dictionary<string, string> Parse(string text)
        {
            return text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .GroupBy(pair => Uri.UnescapeDataString(pair[0].Replace('+', ' ')))
                .ToDictionary(g => g.Key, g => Uri.UnescapeDataString((g.First().Length > 1 ? g.First()[1] : string.Empty).Replace('+', ' ')));
        }

        private void Json(HttpListenerResponse response, IEnumerable<JToken> items)
        {
            if (items == null)
            {
                response.StatusCode = 403;
                return;
            }

            lock (data)
            {
                Write(response, "application/json", new JArray(items.ToList()).ToString());
            }
        }

        private static void Write(HttpListenerResponse response, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
