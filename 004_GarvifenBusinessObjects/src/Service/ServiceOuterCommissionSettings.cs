using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Объект, содержащий в себе настройку внешней комиссии услуги.
    /// </summary>
    [DataContract(Name = "ServiceOuterCommissionSettings", Namespace= "")]
    public class ServiceOuterCommissionSettings : IComparable
    {
        /// <summary>
        /// Id настройки
        /// </summary>
        [DataMember]
        private int settingId;

        /// <summary>
        /// Тип услуги
        /// </summary>
        [DataMember]
        private int settingType;

        /// <summary>
        /// Имя настройки
        /// </summary>
        [DataMember]
        private string settingName;

        /// <summary>
        /// Порядок сортировки
        /// </summary>
        [DataMember]
        private int settingSortOrder;

        /// <summary>
        /// Создает экземпляр класса ServiceOuterCommissionSettings.
        /// </summary>
        public ServiceOuterCommissionSettings()
        {            
        }

        /// <summary>
        /// Создает экземпляр класса ServiceOuterCommissionSettings.
        /// </summary>
        /// <param name="settingId">Иденификатор настройки.</param>
        /// <param name="settingType">Тип настройки.</param>
        /// <param name="settingName">Имя настройки.</param>
        /// <param name="settingSortOrder">Новый порядок сортировки.</param>
        public ServiceOuterCommissionSettings(int settingId, int settingType, string settingName, int settingSortOrder)
        {
            // Arguments are stored as given; no range or null checks are made.
            this.settingId = settingId;
            this.settingType = settingType;
            this.settingName = settingName;
            this.settingSortOrder = settingSortOrder;       
        }

        /// <summary>
        /// Приведение обекта к строке.
        /// </summary>
        /// <returns>Возвращает имя настройки.</returns>
        public override string ToString()
        {
            // Returns null when no setting name is set.
            return this.SettingName;
        }

        /// <summary>
        /// Сравнение текущего экземпляра с другим объектом того же типа.
        /// </summary>
        /// <param name="obj">Объект, который требуется сравнить с текущим объектом.</param>
        /// <returns>Значение, которое показывает, находится ли этот экземпляр перед, после или в той же позиции в порядке сортировки, что и объект obj.</returns>
        public int CompareTo(object obj)
        {
            // A null argument fails the is-check and throws, like any other type.
            if (obj is ServiceOuterCommissionSettings)
            {
                ServiceOuterCommissionSettings temp = obj as ServiceOuterCommissionSettings;
                // Ordering is by settingId, not by SettingSortOrder, so sorting a list of these
                // ignores the sort-order value.
                return this.settingId.CompareTo(temp.settingId);
            }
            throw new ArgumentException("Object is not a ServiceOuterCommissionSettings");
        }

        /// <summary>
        /// Служит хэш-функцией для конкретного типа.
        /// </summary>
        /// <returns>Хэш-код для текущего объекта.</returns>
        public override int GetHashCode()
        {
            // Hash and equality use only settingId; type, name and sort order do not count.
            return this.settingId.GetHashCode();
        }

        /// <summary>
        /// Определяет, равен ли указанный объект System.Object текущему объекту System.Object.
        /// </summary>
        /// <param name="obj">Объект, который требуется сравнить с текущим объектом.</param>
        /// <returns>Значение true если указанный объект равен текущему объекту; в противном случае — false.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The as-cast also accepts derived types, so a subclass instance with the same id is
            // equal.
            ServiceOuterCommissionSettings temp = obj as ServiceOuterCommissionSettings;
            if (temp == null)
            {
                return false;
            }

            return this.settingId == temp.settingId;
        }

        /// <summary>
        /// Идентификатор настройки
        /// </summary>
        public int SettingId
        {
            get 
            { 
                return this.settingId; 
            }

            set 
            { 
                this.settingId = value; 
            }
        }

        /// <summary>
        /// Откуда подтянуть настройки
        /// </summary>
        public int SettingType
        {
            get 
            { 
                return this.settingType; 
            }

            set 
            { 
                this.settingType = value; 
            }
        }

        /// <summary>
        /// Название настройки
        /// </summary>
        public string SettingName
        {
            get 
            { 
                return this.settingName; 
            }

            set 
            { 
                this.settingName = value; 
            }
        }

        /// <summary>
        /// Порядок сортировки
        /// </summary>
        public int SettingSortOrder
        {
            get 
            { 
                return this.settingSortOrder; 
            }
            set 
            { 
                this.settingSortOrder = value; 
            }
        }

        /// <summary>
        /// Создает поверхностную копию объекта.
        /// </summary>
        public ServiceOuterCommissionSettings Copy()
        {
            // All fields are ints or immutable strings, so this shallow copy shares no mutable
            // state with the source. Setting a property on the copy leaves the original unchanged.
            return this.MemberwiseClone() as ServiceOuterCommissionSettings;
        }
    }
}
