namespace Interfaces.ClientService
{
    /// <summary>
    /// Представляет абстракцию для управления сущностями 
    /// типов методов платежа и маппинга методов платежа на них
    /// </summary>
    public interface IPaymentMethodTypeManager
    {
        void RefreshMappingData();
    }   
}
