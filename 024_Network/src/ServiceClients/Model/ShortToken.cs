using System;

namespace Network.ServiceClients.Model
{
    /// <summary>
    /// Short-lived access token of the kiosk, sent in the auth header of every Kiosk.Api request.
    /// </summary>
    public class ShortToken : IEquatable<ShortToken>
    {
        public Guid AccessToken { get; set; }

        public bool Equals(ShortToken other)
        {
            return other != null && AccessToken == other.AccessToken;
        }

        public override bool Equals(object obj) => Equals(obj as ShortToken);

        public override int GetHashCode() => AccessToken.GetHashCode();
    }
}
