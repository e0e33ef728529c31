namespace Garvifen.BusinessObjects.Payments
{
    public static class PaymentMethodTypesIdExtensions
    {
        /// <summary>
        /// The id under which the type is stored in the database.
        /// </summary>
        public static int GetId(this PaymentMethodTypes type)
        {
            return (int)type;
        }
    }
}
