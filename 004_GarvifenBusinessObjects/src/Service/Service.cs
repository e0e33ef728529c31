namespace Garvifen.BusinessObjects.Service
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    using Garvifen.BusinessObjects.Media;

    /// <summary>
    /// Объект, содержащий информацию об услуге.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Service", Namespace= "")]
    public class Service : IComparable
    {
         /// <summary>
        /// Идентификатор услуги.
        /// </summary>
        [DataMember] 
        private int serviceId;

        /// <summary>
        /// Идентификатор родительской кнопки услуги.       
        /// </summary>
        [DataMember] 
        private int? parentButtonId;

        /// <summary>
        /// Название услуги.
        /// </summary>
        [DataMember] 
        private string serviceName;

        /// <summary>
        /// Описание услуги.
        /// </summary>
        [DataMember] 
        private string serviceDescr;

        /// <summary>
        /// Валюта.
        /// </summary>
        [DataMember] 
        private Currency currency;

        /// <summary>
        /// Минимальная сумма платежа.
        /// </summary>
        [DataMember]
        private decimal? payMin;

        /// <summary>
        /// Максимальная сумма платежа.
        /// </summary>
        [DataMember]
        private decimal? payMax;

        /// <summary>
        /// Максимальная сумма платежа, который можно провести, не идентифицируя клиента.
        /// </summary>
        [DataMember]
        private decimal? _maxNonIdentifiedSum = null;

        /// <summary>
        /// Шаблон бумажного чека.      
        /// </summary>
        [DataMember]
        private string checkTepmlate;

        /// <summary>
        /// Онлайн валидация.
        /// </summary>
        [DataMember]
        private bool onlineValidation;

        /// <summary>
        /// Возможность проведения первого платежа по лицевому счету за месяц.
        /// </summary>
        [DataMember]
        private int? firstBill;

        /// <summary>
        /// Активность.
        /// </summary>
        [DataMember]
        private bool activated;

        /// <summary>
        /// Не использовать
        /// </summary>
        [DataMember]
        private bool? notUse;

        /// <summary>
        /// Порядок сортировки
        /// </summary>
        [DataMember]
        private int? groupPriority;


        /// <summary>
        /// Порядок сортировки
        /// </summary>
        [DataMember]
        private int? mainPriority;

         /// <summary>
        /// Порядок сортировки
        /// </summary>
        [DataMember]
        private int? newPriority;

        /// <summary>
        /// Позиция на кнопке
        /// </summary>
        [DataMember]
        private Position? position;

        /// <summary>
        /// Группа услуг.
        /// </summary>
        [DataMember] 
        private ServicesGroup group;

        /// <summary>
        /// Группы услуг в которых участвует данная услуга
        /// </summary>
        [DataMember]
        private List<ServicesGroup> groups;

        /// <summary>
        /// Поставщик услуг.
        /// </summary>
        [DataMember] 
        private Provider provider;

        /// <summary>
        /// Сервисная страница.
        /// </summary>
        [DataMember] 
        private ServicePage servicePage;

        /// <summary>
        /// Идентификатор сервисной страницы.
        /// </summary>
        [DataMember] 
        private int? servicePageId;

        /// <summary>
        /// Список языков
        /// </summary>
        [DataMember() ] private List<ServicePageLangParam> language; 

        /// <summary>
        /// Специфика услуги
        /// </summary>
        [DataMember] 
        private List<ServiceParams> servParams; 

       /// <summary>
        /// Словарь значений ключевых слов для поиска
        /// </summary>
        [DataMember] 
        private string searchKeys;

        /// <summary>
        /// Шаблон бумажного чека на проблему      
        /// </summary>
        [DataMember]
        private string problemCheckTepmlate;

        /// <summary>
        /// Необходимо ли контролировать целостность данных услуги.
        /// </summary>
        [DataMember]
        private bool? integrityData;

        /// <summary>
        /// Важность услуги.
        /// </summary>
        [DataMember]
        private int? importance;

        /// <summary>
        /// Минимальная версия клиентского ПО, поддерживаемая услугой
        /// </summary>
        [DataMember]
        private string minDispVersion;

        /// <summary>
        /// Максимальная версия клиентского ПО, поддерживаемая услугой
        /// </summary>
        [DataMember] 
        public string MaxDispVersion { get; set; }

        /// <summary>
        /// Официальное название предприятия с лицензией
        /// </summary>
        [DataMember] 
        private string officialName;

        /// <summary>
        /// Необходимо ли использовать ограничение суммы для неидентифицированного клиента.
        /// </summary>
        private bool _useMaxNonIdentifiedSum = true;

        /// <summary>
        /// Разрешены ли частичные платежи за услуги.
        /// </summary>
        [DataMember] 
        public bool AllowPartialPay { get; set; }

        /// <summary>
        /// Максимальная сумма оплаты для верифицированных услуг.
        /// </summary>
        [DataMember] 
        public decimal? PayMaxVerified { get; set; }

        /// <summary>
        /// Разрешен ли делать верификацию услуги.
        /// </summary>
        [DataMember] 
        public bool VerificationAllowed { get; set; }

        /// <summary>
        /// Необходимо ли подтверждение по звонку.
        /// </summary>
        [DataMember] 
        public bool NeedPhoneConfirmation { get; set; }

        /// <summary>
        /// Таймаут, продолжительность в секундах, выделяемое на верификацию услуги.
        /// </summary>
        [DataMember] 
        public int? ValidationTimeout { get; set; }

        /// <summary>
        /// Set for services whose value is calculated by the computer (the transaction turnover
        /// is then kept with each stacked bill).
        /// </summary>
        public int? ComputerValueCalculationType { get; set; }

        public ZoneInfo ZoneInfo { get; set; }

        public PaymentVersion? NCPVersion { get; set; }

        /// <summary>
        /// Верификация проведена верно.
        /// </summary>
        public bool VerificationPassed { get; set; }

        /// <summary>
        /// Подтвержден ли клиент для снятия ограничений.
        /// </summary>
        public bool IsClientConfirmed { get; set; }

        /// <summary>
        /// Верифицирован ли способ платежа.
        /// </summary>
        public bool IsPaymentMethodVerified { get; set; }

        /// <summary>
        /// Является ли услуга с фиксированной суммой (нижняя и верхняя границы равны)
        /// </summary>
        private bool IsFixedPrice
        {
            get
            {
                // This compares the raw fields, not the PayMax property, so the verified limit and
                // the unidentified-client cap never feed back into this check. A null payMin means
                // the price is not fixed. payMin 500 with payMax null is also not fixed, because
                // lifted equality against null is false.
                return this.payMin.HasValue && this.payMin == this.payMax;
            }
        }

        /// <summary>
        /// Необходимо ли использовать ограничение.
        /// </summary>
        public bool UseMaxNonIdentifiedSum
        {
            get
            {
                // All three conditions must hold: the flag is on, the client is not confirmed, and
                // a limit is present. Because of the last check, callers can read
                // MaxNonIdentifiedSum.Value whenever this returns true.
                return this._useMaxNonIdentifiedSum && !this.IsClientConfirmed && this.MaxNonIdentifiedSum.HasValue;
            }
            set
            {
                // The setter stores only the flag, so the getter can still return false. The field
                // is not a data member, and its true initializer runs through a constructor.
                // DataContractSerializer creates instances without running initializers, so
                // SetDefaultsOnDeserializing sets the flag to true for deserialized objects.
                this._useMaxNonIdentifiedSum = value;
            }
        }

        /// <summary>
        /// Задает значения по умолчанию для полей, не входящих в контракт данных, при десериализации.
        /// </summary>
        /// <param name="context">Контекст сериализации.</param>
        [OnDeserializing]
        private void SetDefaultsOnDeserializing(StreamingContext context)
        {
            this._useMaxNonIdentifiedSum = true;
        }

        /// <summary>
        /// Разрешить дубликаты платежей.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool? AllowDuplicatesPayments { get; set; }

        /// <summary>
        /// Получает или задает категорию услуги.
        /// </summary>
        public ServiceCategory ServiceCategory
        {
            get
            {
                return this.serviceCategory;
            }

            set
            {
                this.serviceCategory = value;
            }
        }

        /// <summary>
        /// Получает или задает категорию услуги.
        /// </summary>
        [DataMember]
        private ServiceCategory serviceCategory;

        /// <summary>
        /// With EmitDefaultValue = false, this element is left out of the serialized output when
        /// the value is null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? NfcPriority { get; set; }
        
        /// <summary>
        /// Является ли услуга выплатой
        /// </summary> 
        [DataMember]
        public bool IsPayoutService { get; set; }
        
        /// <summary>
        /// Блокировка услуги.
        /// </summary> 
        [DataMember]
        private bool? isChewed;

        /// <summary>
        /// Блокировка услуги
        /// </summary> 
        public bool? IsChewed
        {
            get
            {
                return this.isChewed;
            }

            set
            {
                this.isChewed = value;
            }
        }

        /// <summary>
        /// Запрет добавления услуги в корзину.
        /// </summary> 
        [DataMember]
        private bool? isExcludedFromCart;

        /// <summary>
        /// Запрет добавления услуги в корзину
        /// </summary> 
        public bool? IsExcludedFromCart
        {
            get
            {
                return this.isExcludedFromCart;
            }

            set
            {
                this.isExcludedFromCart = value;
            }
        }

        /// <summary>
        /// Доступность услуги.
        /// </summary> 
        [DataMember(EmitDefaultValue = false)]
        private bool? inTechnicalBrake;
        
        /// <summary>
        /// Доступность услуги: true - сервис в техническом перерыве, false - доступен 
        /// </summary>         
        public bool? InTechnicalBrake
        {
            get
            {
                return this.inTechnicalBrake;
            }

            set
            {
                this.inTechnicalBrake = value;
            }
        }

        /// <summary>
        /// Параметры сервиса для настройки мультиязычности приложения
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ServiceLanguageDictionaryParam ServiceLanguage { get; set; }

        /// <summary>
        /// Создает экземпляр класса Service.
        /// </summary>
        public Service()
        {            
        }

        /// <summary>
        /// Создает экземпляр класса Service.
        /// </summary>
        /// <param name="serviceId">Иденификатор услуги.</param>
        /// <param name="isbutton">Кнопка.</param>
        /// <param name="parentButtonId">Идентификатор родительской кнопки.</param>
        /// <param name="serviceName">Название услуги.</param>
        /// <param name="serviceDescr">Описание услуги.</param>
        /// <param name="payMin">Минимальная сумма платежа.</param>
        /// <param name="payMax">Максимальная сумма платежа.</param>
        /// <param name="checkTepmlate">Шаблон бумажного чека.</param>
        /// <param name="onlineValidation">Онлайн валидация.</param>
        /// <param name="firstBill">Возможность проведения первого платежа по лицевлму счету за месяц.</param> 
        /// <param name="activated">Активность.</param>
        /// <param name="notUse">НЕ использовать услугу.</param>
        /// <param name="servicePage">Сервисная страница.</param>
        /// <param name="problemCheckTepmlate">Шаблон бумажного чека на проблему.</param>
        public Service(int serviceId, bool isbutton, int? parentButtonId, string serviceName, string serviceDescr, decimal? payMin, decimal? payMax, string checkTepmlate, bool onlineValidation, int? firstBill, bool activated, bool? notUse, ServicePage servicePage, string problemCheckTepmlate)
        {
            // Members not taken here keep their defaults. Currency, groups, provider, priorities
            // and the verification limits stay null or false. The unidentified-client flag keeps
            // its true initializer, because a constructor runs on this path.
            this.serviceId = serviceId;
            this.parentButtonId = parentButtonId;
            this.serviceName = serviceName;
            this.serviceDescr = serviceDescr;
            this.payMin = payMin;
            this.payMax = payMax;
            this.checkTepmlate = checkTepmlate;
            this.onlineValidation = onlineValidation;
            this.firstBill = firstBill;
            this.activated = activated;
            this.servicePage = servicePage;
            this.notUse = notUse;
            this.problemCheckTepmlate = problemCheckTepmlate;
        }

        /// <summary>
        /// Приведение обекта к строке.
        /// </summary>
        /// <returns>Возвращает название услуги.</returns>
        public override string ToString()
        {
            // Returns null when no name is set.
            return this.ServiceName;
        }

        /// <summary>
        /// Сравнение текущего экземпляра с другим объектом того же типа.
        /// </summary>
        /// <param name="obj">Объект, который требуется сравнить с текущим объектом.</param>
        /// <returns>Значение, которое показывает, находится ли этот экземпляр перед, после или в той же позиции в порядке сортировки, что и объект obj.</returns>
        public int CompareTo(object obj)
        {
            Service service = obj as Service;
            if (service != null)
            {
                // Ordering is by name, using ordinal and case-sensitive comparison, while Equals
                // and GetHashCode use serviceId. Two different services with the same name
                // therefore compare as 0 without being equal. A null name sorts before any
                // non-null name.
                return string.Compare(this.serviceName, service.ServiceName, StringComparison.Ordinal);
            }
            else
            {
                // A null argument also ends up here, because null as Service is null.
                throw new ArgumentException("Object is not a Service");
            }
        }

        /// <summary>
        /// Служит хэш-функцией для конкретного типа.
        /// </summary>
        /// <returns>Хэш-код для текущего объекта.</returns>
        public override int GetHashCode()
        {
            // Hash and equality use only serviceId, so two instances of the same service collapse
            // into one entry in sets and dictionary keys. Changing ServiceID on an object already
            // stored in such a collection makes it unfindable.
            return this.serviceId.GetHashCode();
        }

        /// <summary>
        /// Определяет, равен ли указанный объект System.Object текущему объекту System.Object.
        /// </summary>
        /// <param name="obj">Объект, который требуется сравнить с текущим объектом.</param>
        /// <returns>Значение true если указанный объект равен текущему объекту; в противном случае — false.</returns>
        public override bool Equals(object obj)
        {
            Service service = obj as Service;
            if (service == null)
            {  
                return false;
            }

            // Derived types pass the as-cast, so a subclass instance with the same id is equal to
            // this one.
            return this.serviceId == service.serviceId; 
        }

        /// <summary>
        /// Словарь значений ключевых слов для поиска.
        /// </summary>
        public string SearchKeys
        {
            get { return this.searchKeys; }
            set { this.searchKeys = value; }
        }

        /// <summary>
        /// Идентификатор услуги.
        /// </summary>
        public int ServiceID
        {
            // Serialized names come from the private fields marked DataMember, such as serviceId,
            // not from these wrapper properties. Renaming a field changes the wire name.
            // MaxDispVersion and the other auto-properties serialize under their own names.
            get { return this.serviceId; }
            set { this.serviceId = value; }
        }

        /// <summary>
        /// Идентификатор родительской кнопки услуги.
        /// </summary>
        public int? ParentButtonId
        {
            get { return this.parentButtonId; }
            set { this.parentButtonId = value; }
        }    

        /// <summary>
        /// Название услуги.
        /// </summary>
        public string ServiceName
        {
            get { return this.serviceName; }
            set { this.serviceName = value; }
        }

        /// <summary>
        /// Описание услуги.
        /// </summary>
        public string ServiceDescription
        {
            get { return this.serviceDescr; }
            set { this.serviceDescr = value; }
        }      

        /// <summary>
        /// Валюта.
        /// </summary>
        public Currency Currency
        {
            get { return this.currency; }
            set { this.currency = value; }
        }

        /// <summary>
        /// Минимальная сумма платежа.
        /// </summary>
        public decimal? PayMin
        {
            get { return this.payMin; }
            set { this.payMin = value; }
        }

        /// <summary>
        /// Максимальная сумма платежа.
        /// </summary>
        public decimal? PayMax
        {
            get 
            {
                // если проверка верификации прошла успешно или верифицирован способ платежа, сумма не фиксирована и задано ненулевое значение PayMaxVerified, то используем его
                decimal? result = (this.VerificationPassed || this.IsPaymentMethodVerified) && this.PayMaxVerified != null && this.PayMaxVerified != 0 && !this.IsFixedPrice ? this.PayMaxVerified : this.payMax;

                // Example: payMax 15000, PayMaxVerified 60000, verification passed,
                // MaxNonIdentifiedSum 15000. An unconfirmed client gets min(15000, 60000) = 15000.
                // Once IsClientConfirmed is true, the cap drops out and the limit becomes 60000.
                if (!this.UseMaxNonIdentifiedSum)
                {
                    return result;
                }

                // With no base limit, the unidentified-client cap alone becomes the limit. Value
                // is read only when UseMaxNonIdentifiedSum is true, and that guarantees
                // MaxNonIdentifiedSum has a value.
                return result == null ? this.MaxNonIdentifiedSum : Math.Min(this.MaxNonIdentifiedSum.Value, result.Value);
            }

            set 
            {
                // Which field receives the value depends only on the two verification flags, not
                // on fixed price or a zero PayMaxVerified. The cap is not stored either, so a read
                // after a write can differ from the written value. While either flag is set,
                // payMax itself is left unchanged.
                if (this.VerificationPassed || IsPaymentMethodVerified)
                {
                    this.PayMaxVerified = value;
                }
                else
                {
                    this.payMax = value;
                }
            }
        }

        /// <summary>
        /// Максимальная сумма платежа, который можно провести, не идентифицируя клиента.
        /// </summary>
        public decimal? MaxNonIdentifiedSum
        {
            // Null means there is no unidentified-client cap. UseMaxNonIdentifiedSum is then false
            // and PayMax is returned uncapped.
            get { return this._maxNonIdentifiedSum; }
            set { this._maxNonIdentifiedSum = value; }
        }

        /// <summary>
        /// Шаблон бумажного чека.      
        /// </summary>
        public string CheckTemplate
        {
            get { return this.checkTepmlate; }
            set { this.checkTepmlate = value; }
        }

        /// <summary>
        /// Онлайн валидация.
        /// </summary>
        public bool OnlineValidation
        {
            get { return this.onlineValidation; }
            set { this.onlineValidation = value; }
        }

        /// <summary>
        /// Возможность проведения первого платежа по лицевому счету за месяц.
        /// </summary>
        public int? FirstBill
        {    
            get { return this.firstBill; } 
            set { this.firstBill = value; } 
        }

        /// <summary>
        /// Активность.
        /// </summary>
        public bool Activated
        {
            get { return this.activated; }
            set { this.activated = value; }
        }

        /// <summary>
        /// Не использовать
        /// </summary>
        public bool? NotUse
        {
            get { return this.notUse; }
            set { this.notUse = value; }
        } 

        /// <summary>
        /// Порядок сортировки
        /// </summary>
        public int? GroupPriority
        {
            get { return this.groupPriority; }
            set { this.groupPriority = value; }
        }    

        /// <summary>
        /// Порядок сортировки
        /// </summary>
        public int? MainPriority
        {
            get { return this.mainPriority; }
            set { this.mainPriority = value; }
        }     

        /// <summary>
        /// Порядок сортировки для КО
        /// </summary>
        public int? NewPriority
        {
            get { return this.newPriority; }
            set { this.newPriority = value; }
        } 

        /// <summary>
        /// Позиция на кнопке
        /// </summary>
        public Position? Position
        {
            get { return this.position; }
            set { this.position = value; }
        } 

        /// <summary>
        /// Получает или задает группу услуг.
        /// </summary>
        [XmlElement("MainServicesGroups")]
        public ServicesGroup ServicesGroup
        {
            // The Xml attributes affect only XmlSerializer, which works on public properties. The
            // data contract still writes this value under the field name group.
            get { return this.group; }
            set { this.group = value; }
        }

        /// <summary>
        /// Получает или задает группу услуг.
        /// </summary>
        [XmlArray("ServicesGroups")]
        [XmlArrayItem("ServicesGroup")]
        public List<ServicesGroup> ServiceGroups
        {
            // Under XmlSerializer this list is written as a ServicesGroups element with
            // ServicesGroup items, separate from the single MainServicesGroups element.
            get { return this.groups; }
            set { this.groups = value; }
        }

        /// <summary>
        /// Получает или задает поставщика.
        /// </summary>
        public Provider Provider
        {
            get { return this.provider; }
            set { this.provider = value; }
        }

        /// <summary>
        /// Идентификатор сервисной страницы.
        /// </summary>
        public int? ServicePageId
        {
            get { return this.servicePageId; }
            set { this.servicePageId = value; }
        }
        
        /// <summary>
        /// Сервисная страница.
        /// </summary>
        public ServicePage ServicePage
        {
            get { return this.servicePage; }
            set { this.servicePage = value; }
        }

        /// <summary>
        /// Список языков
        /// </summary>
        public List<ServicePageLangParam> Language
        {
            get { return this.language; }
            set { this.language = value; }
        }

        /// <summary>
        /// Специфика услуги
        /// </summary>
        [XmlArray("ServiceParams")]
        [XmlArrayItem("ServiceParam")]
        public List<ServiceParams> ServiceParams
        {
            // Under XmlSerializer this list is written as a ServiceParams element with
            // ServiceParam items. The data contract uses the field name servParams.
            get { return this.servParams; }
            set { this.servParams = value; }
        }

        /// <summary>
        /// Шаблон бумажного чека на проблему.      
        /// </summary>
        public string ProblemCheckTepmlate
        {
            get { return this.problemCheckTepmlate; }
            set { this.problemCheckTepmlate = value; }
        }

        /// <summary>
        /// Необходимо ли контролировать целостность данных услуги.
        /// </summary>
        public bool? IntegrityData
        {
            get { return this.integrityData; }
            set { this.integrityData = value; }
        }

        /// <summary>
        /// Важность услуги.
        /// </summary>
        public int? Importance
        {
            get { return this.importance; }
            set { this.importance = value; }
        }

        /// <summary>
        /// Минимальная версия клиентского ПО, поддерживаемая услугой
        /// </summary>
        public string MinDispVersion
        {
            get { return this.minDispVersion; }
            set { this.minDispVersion = value; }
        }

        /// <summary>
        /// Официальное название предприятия с лицензией
        /// </summary>
        public string OfficialName
        { 
            get { return this.officialName; }
            set { this.officialName = value; }
        }
    }
}
