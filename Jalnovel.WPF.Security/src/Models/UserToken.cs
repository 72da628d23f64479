using System;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Jalnovel.WPF.Security.Models
{
    /// <summary>
    /// The claims of a JSON web token that the program reads: the user's name and the token's lifetime in local time.
    /// </summary>
    public class UserToken
    {
        public UserToken(string jwt)
        {
            var payload = jwt.Split('.')[1].Replace('-', '+').Replace('_', '/');
            var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight(payload.Length + ((4 - (payload.Length % 4)) % 4), '='))));
            Name = (string)claims["name"];
            NotBefore = DateTimeOffset.FromUnixTimeSeconds((long?)claims["nbf"] ?? 0).LocalDateTime;
            Expires = DateTimeOffset.FromUnixTimeSeconds((long?)claims["exp"] ?? 0).LocalDateTime;
        }

        public string Name { get; }

        public DateTime NotBefore { get; }

        public DateTime Expires { get; }
    }
}
