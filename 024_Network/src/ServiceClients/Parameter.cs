using RestSharp;

namespace Network.ServiceClients
{
    /// <summary>
    /// A query-string parameter of a Kiosk.Api request, built with an object initializer
    /// (new Parameter { Name = ..., Value = ... }), which RestSharp's own Parameter no longer
    /// allows. Inside this namespace the name Parameter means this class.
    /// </summary>
    public class Parameter : RestSharp.Parameter
    {
        // RestSharp refuses an empty name; every caller sets Name in its initializer.
        public Parameter() : base(nameof(Parameter), null, ParameterType.QueryString, true)
        {
        }
    }
}
