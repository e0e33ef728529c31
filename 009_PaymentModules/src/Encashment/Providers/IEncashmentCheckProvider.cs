using System.Collections.Specialized;

namespace PaymentModules.Encashment.Providers
{
    /// <summary>
    /// Builds the encashment check (template and its parameters) from the context parameters
    /// (cassette_id, user_name, user_login).
    /// </summary>
    public interface IEncashmentCheckProvider
    {
        CheckToPrint Create(StringDictionary contextParams);
    }
}
