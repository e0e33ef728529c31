namespace Interfaces.ClientService
{
    public interface INCPContext
    {
        /// <summary>
        /// Код записи в таблице НЦП, только при условии подключения к Цикламену
        /// </summary>
        int? NCPId { get; set; }
        /// <summary>
        /// Held apart from IClientServiceContext.PayMethod; nothing in either interface keeps the
        /// two equal.
        /// </summary>
        int PayMethod { get; set; }
        string ClientMessage { get; set; }
        string DataResult { get; set; }
        object NcpContextData { get; set; }
        bool IsContextActive { get; }
    }
}
