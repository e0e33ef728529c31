namespace Garvifen.BusinessObjects.Service
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Услуги, требующие печать бланка.
    /// </summary>
    [DataContract(Name = "ServiceForTerminalPayment", Namespace = "")]
    public class ServiceForTerminalPayment : IComparable
    {
        /// <summary>
        /// Идентификатор услуги..
        /// </summary>
        [DataMember]
        private int serviceId;

        /// <summary>
        /// Название услуги.
        /// </summary>
        [DataMember]
        private string serviceName;

        /// <summary>
        /// Каталог мультимедиа.
        /// </summary>
        [DataMember]
        private string multimediaCatalog;

        /// <summary>
        /// Имя файла мультимедиа.
        /// </summary>
        [DataMember]
        private string multimediaName;

        /// <summary>
        /// Группа услуг.
        /// </summary>
        [DataMember]
        private ServicesGroup group;

        /// <summary>
        /// Финансовая система.
        /// </summary>
        [DataMember]
        private FinSystems finSystem;

        /// <summary>
        /// Адрес сервера, где хранятся прочие файлы.
        /// </summary>
        private const string ServerUrl = "http://download.terminal-media.example/images";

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
            var service = obj as ServiceForTerminalPayment;
            if (service == null)
            {
                throw new ArgumentException("Object is not a ServiceForTerminalPayment");
            }

            // Unlike Service, ordering here is by id, so it agrees with Equals and GetHashCode. A
            // null argument throws instead of sorting first.
            return this.serviceId.CompareTo(service.ServiceId);
        }

        /// <summary>
        /// Служит хэш-функцией для конкретного типа.
        /// </summary>
        /// <returns>Хэш-код для текущего объекта.</returns>
        public override int GetHashCode()
        {
            // Hash uses the same single field as Equals, so equal objects always hash alike.
            // Changing ServiceId on a stored object makes it unfindable in hashed collections.
            return this.serviceId.GetHashCode();
        }

        /// <summary>
        /// Определяет, равен ли указанный объект System.Object текущему объекту System.Object.
        /// </summary>
        /// <param name="obj">Объект, который требуется сравнить с текущим объектом.</param>
        /// <returns>Значение true если указанный объект равен текущему объекту; в противном случае — false.</returns>
        public override bool Equals(object obj)
        {
            var service = obj as ServiceForTerminalPayment;
            if (service == null)
            {
                return false;
            }

            // Only serviceId counts. Name, media, group and finance system are ignored, so two
            // records with the same id but different data are equal.
            return this.serviceId == service.serviceId;
        }

        /// <summary>
        /// Получает или задает идентификатор сервиса.
        /// </summary>
        public int ServiceId
        {
            get
            {
                return this.serviceId;
            }

            set
            {
                this.serviceId = value;
            }
        }

        /// <summary>
        /// Получает или задает название сервиса.
        /// </summary>
        public string ServiceName
        {
            get
            {
                return this.serviceName;
            }

            set
            {
                this.serviceName = value;
            }
        }

        /// <summary>
        /// Получает или задает каталог мультимедиа.
        /// </summary>
        public string MultimediaCatalog
        {
            get
            {
                return this.multimediaCatalog;
            }

            set
            {
                this.multimediaCatalog = value;
            }
        }

        /// <summary>
        /// Получает или задает имя файла.
        /// </summary>
        public string MultimediaName
        {
            get
            {
                return this.multimediaName;
            }

            set
            {
                this.multimediaName = value;
            }
        }

        /// <summary>
        /// Получает URL мультимедиа.
        /// </summary>
        public string Url
        {
            get
            {
                // The base constant has no trailing slash, so the catalog must begin with "/" to
                // form a path. Example: catalog "/svc" and name "a.png" give base + "/svc/a.png".
                // Null parts concatenate as empty strings. The base is a constant, not a data
                // member, so it is never serialized.
                return ServerUrl + this.multimediaCatalog + "/" + this.multimediaName;
            }
        }

        /// <summary>
        /// Получает или задает группу услуг.
        /// </summary>
        public ServicesGroup Group
        {
            get
            {
                return this.group;
            }

            set
            {
                this.group = value;
            }
        }

        /// <summary>
        /// Получает или задает финансовую систему.
        /// </summary>
        public FinSystems FinSystem
        {
            get
            {
                return this.finSystem;
            }

            set
            {
                this.finSystem = value;
            }
        }
    }
}
