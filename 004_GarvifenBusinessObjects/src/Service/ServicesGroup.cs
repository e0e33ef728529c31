using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Группа услуг.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ServicesGroup", Namespace = "")]
    public class ServicesGroup
    {
        /// <summary>
        /// Идентификатор верхнего уровня меню (группа всех услуг).
        /// </summary>
        public const int TopGroupId = -1;

        /// <summary>
        /// Верхний уровень меню услуг.
        /// </summary>
        public static ServicesGroup TopGroup => new ServicesGroup { GroupID = TopGroupId };

        public ServicesGroup()
        {
        }

        public ServicesGroup(int groupId, string groupName, string groupDescription)
        {
            GroupID = groupId;
            GroupName = groupName;
            GroupDescription = groupDescription;
        }

        [DataMember]
        public int GroupID { get; set; }

        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public string GroupDescription { get; set; }

        /// <summary>
        /// Реквизиты, по которым ищутся повторные платежи услуг группы.
        /// </summary>
        [DataMember]
        public string DetailsForCheckingDuplicates { get; set; }

        public override string ToString()
        {
            return GroupName;
        }
    }
}
