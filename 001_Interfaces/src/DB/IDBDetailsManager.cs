namespace Interfaces.DB
{
    /// <summary>
    /// Payment details dictionary, looked up by key, and the blacklist of detail keys.
    /// </summary>
    public interface IDBDetailsManager
    {
        System.Collections.Generic.IEnumerable<string> GetBlacklistDetailsKeys();
        Garvifen.BusinessObjects.PaymentDetailsDictionaryInfo GetUidForDetailsKey(string key);
        System.Collections.Generic.List<string> BlackListOfPaymentDetailsDefault { get; }

        void UpadateDetailsDictionary(System.Collections.Generic.IEnumerable<Garvifen.BusinessObjects.PaymentDetailsDictionaryInfo> displayDetails);

        void UpdateBlacklistDetailsKeys(System.Collections.Generic.IEnumerable<string> keys);
    }
}
