/*
 * Hands each request straight to the provider passed to the constructor, so the receipt's template
 * and fields depend only on which IEncashmentCheckProvider is injected.
 */
using System.Collections.Specialized;
using PaymentModules.Encashment.Providers;

namespace PaymentModules.Encashment.Facotory
{
    public class EncashmentCheckFactory : IEncashmentCheckFactory
    {
        private readonly IEncashmentCheckProvider _checkProvider;

        public EncashmentCheckFactory(IEncashmentCheckProvider checkProvider)
        {
            _checkProvider = checkProvider;
        }

        public CheckToPrint Create(StringDictionary contextParams)
        {
            return _checkProvider.Create(contextParams);
        }
    }
}
