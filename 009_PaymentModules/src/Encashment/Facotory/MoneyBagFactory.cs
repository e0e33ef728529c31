using System;
using Interfaces;

namespace PaymentModules.Encashment.Facotory
{
    /// <summary>
    /// A new money bag for each encashment, numbered by the time it was made.
    /// </summary>
    public class MoneyBagFactory : IFactory<MoneyBag>
    {
        public MoneyBag Create()
        {
            var now = DateTime.Now;
            return new MoneyBag { Number = now.ToString("yyyyMMddHHmmss"), CreatedAt = now };
        }
    }
}
