namespace Garvifen.BusinessObjects.Service
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Реквизит услуги, отображаемый после оплаты.
    /// </summary>
    [DataContract(Name = "ServiceDisplayRequisite", Namespace = "")]
    public class ServiceDisplayRequisite : IEquatable<ServiceDisplayRequisite>
    {
        /// <summary>
        /// Получает или задает наименование реквизита.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }

        /// <summary>
        /// Получает или задает значение реквизита.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Value { get; set; }

        /// <summary>
        /// Флаг, когда необходимо показать реквизит как лицевой счет (нужно по требованию указать).
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IsUid { get; set; }

        /// <summary>
        /// Получает или задает приоритет.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? Priority { get; set; }

        /// <summary>
        /// Указывает, равен ли текущий объект другому объекту того же типа.
        /// </summary>
        /// <returns>
        /// true, если этот объект равен параметру <paramref name="other"/>; в противном случае — false.
        /// </returns>
        /// <param name="other">Объект, который требуется сравнить с данным объектом.</param>
        public bool Equals(ServiceDisplayRequisite other)
        {
            // The casts to object prevent the overloaded == operator from being called here; that
            // operator goes through Equals and would recurse.
            if ((object)other == null)
            {
                return false;
            }

            if ((object)this == other)
            {
                return true;
            }

            // Priority takes no part in equality, so requisites that differ only in priority are
            // equal. Names and values compare ordinally, and two nulls count as equal.
            return string.Equals(this.Name, other.Name) && string.Equals(this.Value, other.Value)
                    && this.IsUid.Equals(other.IsUid);
        }

        /// <summary>
        /// Определяет, равен ли указанный объект System.Object текущему объекту System.Object.
        /// </summary>
        /// <returns>
        /// Значение true если указанный объект равен текущему объекту; в противном случае — false.
        /// </returns>
        /// <param name="obj">Объект, который требуется сравнить с текущим объектом.</param>
        /// <filterpriority>2</filterpriority>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if ((object)this == obj)
            {
                return true;
            }

            // The object overload requires the exact runtime type. The typed overload above does
            // not check the type, so it also accepts derived instances.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((ServiceDisplayRequisite)obj);
        }

        /// <summary>
        /// Служит хэш-функцией для конкретного типа.
        /// </summary>
        /// <returns>
        /// Хэш-код для текущего объекта System.Object.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            unchecked
            {
                // The hash combines the same three fields that Equals compares, which keeps equal
                // objects on equal hashes. Priority must stay out of both. Unchecked lets the
                // multiplication by 397 wrap on overflow instead of throwing in a checked build.
                return ((((this.Name != null ? this.Name.GetHashCode() : 0) * 397)
                         ^ (this.Value != null ? this.Value.GetHashCode() : 0)) * 397)
                         ^ this.IsUid.GetHashCode();
            }
        }

        /// <summary>
        /// Реализует оператор равенства.
        /// </summary>
        /// <returns>
        /// true, если <paramref name="left"/> и <paramref name="right"/> равны; в противном случае — false.
        /// </returns>
        /// <param name="left">Первый объект {T}, который требуется сравнить.</param>
        /// <param name="right">Второй объект {T}, который требуется сравнить.</param>
        public static bool operator ==(ServiceDisplayRequisite left, ServiceDisplayRequisite right)
        {
            // object.Equals treats two nulls as equal and a single null as unequal, and only then
            // calls the virtual Equals, so neither side may be null-dereferenced.
            return object.Equals(left, right);
        }

        /// <summary>
        /// Реализует оператор неравенства.
        /// </summary>
        /// <returns>
        /// true, если <paramref name="left"/> и <paramref name="right"/> не равны; в противном случае — false.
        /// </returns>
        /// <param name="left">Первый объект, который надо сравнить.</param><param name="right">Второй объект, который надо сравнить.</param>
        public static bool operator !=(ServiceDisplayRequisite left, ServiceDisplayRequisite right)
        {
            return !object.Equals(left, right);
        }

        /// <summary>
        /// Возвращает объект String, который представляет текущий объект Object.
        /// </summary>
        /// <returns>
        /// Объект String, представляющий текущий объект Object.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            // Example: name "Account", value "123", IsUid true gives "Account-123 (uid=True)".
            return string.Format("{0}-{1} (uid={2})", this.Name, this.Value, this.IsUid);
        }
    }
}
