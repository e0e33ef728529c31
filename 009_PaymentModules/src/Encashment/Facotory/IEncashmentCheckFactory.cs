using System.Collections.Specialized;

namespace PaymentModules.Encashment.Facotory
{
    /// <summary>
    /// Creates the encashment check to print from the context parameters.
    /// </summary>
    public interface IEncashmentCheckFactory
    {
        CheckToPrint Create(StringDictionary contextParams);
    }
}
