namespace Garvifen.BusinessObjects.Service
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Элемент меню услуг: услуга (Service) с ее комиссиями или кнопка (ButtonInfo).
    /// </summary>
    [Serializable]
    [DataContract(Name = "ServiceInfo", Namespace = "")]
    public class ServiceInfo
    {
        [DataMember]
        public Service Service { get; set; }

        /// <summary>
        /// The client's accounts, one per currency.
        /// </summary>
        public System.Collections.Generic.List<ClientTransactionAccount> ClientTransactionAccounts { get; set; } = new System.Collections.Generic.List<ClientTransactionAccount>();

        [DataMember]
        public ButtonInfo ButtonInfo { get; set; }

        /// <summary>
        /// Комиссии услуги, полученные с сервера.
        /// </summary>
        [DataMember]
        public List<Commission> Commissions { get; set; }

        /// <summary>
        /// Комиссии, по которым считается платеж; без них берутся Commissions.
        /// </summary>
        [DataMember]
        public List<Commission> PayCommissions { get; set; } = new List<Commission>();

        /// <summary>
        /// As under the data contract, a reply that leaves PayCommissions out leaves it null, so the
        /// save takes Commissions instead.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context) => PayCommissions = null;

        /// <summary>
        /// Комиссии, подмененные при проверке реквизитов.
        /// </summary>
        public List<Commission> CommissionsOverride { get; set; }

        /// <summary>
        /// Доступен ли элемент для выбора; пока не проверен - доступен.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        public bool IsNewService { get; set; }

        /// <summary>
        /// Услуга подставлена вместо ненайденной.
        /// </summary>
        public bool IsDefaultFallback { get; set; }

        /// <summary>
        /// Число платежей по услуге.
        /// </summary>
        public int PaymentCount { get; set; }

        /// <summary>
        /// Идентификатор кнопки для кнопки, иначе идентификатор услуги.
        /// </summary>
        public int ID => ButtonInfo != null ? ButtonInfo.ID : Service?.ServiceID ?? 0;

        /// <summary>
        /// Название кнопки для кнопки, иначе название услуги.
        /// </summary>
        public string Name => ButtonInfo != null ? ButtonInfo.Name : Service?.ServiceName;

        public override string ToString()
        {
            return Name;
        }
    }
}
