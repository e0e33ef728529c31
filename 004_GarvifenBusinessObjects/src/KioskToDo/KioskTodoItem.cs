/*
 * Data contracts for kiosk tasks: a full task item written by the data contract serializer, and a
 * short item holding only id, status, execution time and user.
 */
using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.KioskToDo
{
    /// <summary>
    /// The contract name is fixed, so renaming the class does not change the serialized element
    /// name.
    /// </summary>
    [DataContract(Name = "KioskToDoItem", Namespace = "")]
    public class KioskToDoItem
    {
        /// <summary>
        /// EmitDefaultValue false omits members at their default, such as 0, null or
        /// DateTime.MinValue; a StatusId of 0 is therefore not written and reads back as 0.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public long KioskTaskId { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int KioskId { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Message { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime DateFrom { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime DateTo { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public byte StatusId { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public decimal UserId { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime ExecutionTime { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public DateTime CreationTime { get; set; }
    }

    public class ShortKioskToDoItem
    {
        public long ToDoId { get; set; }
        public byte ToDoStatusId { get; set; }
        public DateTime ExecutionTime { get; set; }
        public decimal UserId { get; set; }
    }
}
