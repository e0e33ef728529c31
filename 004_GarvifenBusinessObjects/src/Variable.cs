/*
 * A named value with a VariableType, plus optional display metadata: sort order, display key, uid
 * and a flag for showing only on the full receipt. The DataContractSerializer reads and writes the
 * private fields directly, so the properties just pass through and the field names become the
 * serialized element names.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects
{
    [DataContract(Name = "Variable", Namespace = "")]
    public class Variable
    {
        /// <summary>
        /// Renaming one of these fields changes its serialized element name.
        /// </summary>
        [DataMember]
        private string name;
        [DataMember]
        private object value;
        [DataMember]
        private VariableType varType;

        /// <summary>
        /// These optional members are left out of the output while null, so payloads without them
        /// deserialize with nulls.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        private int? _sortOrder;
        [DataMember(EmitDefaultValue = false)]
        private string _keyDislayValue;
        [DataMember(EmitDefaultValue = false)]
        private int? _uid;
        [DataMember(EmitDefaultValue = false)]
        private bool? _showOnlyOnFullDetails;

        public Variable()
        {
            name = string.Empty;
            value = null;            
            varType = VariableType.Temporary;
        }

        public Variable(string name)
        {
            this.name = name;
            value = null;
            varType = VariableType.Temporary;
        }

        public Variable(string name, object value, VariableType varType)
        {
            this.name = name;
            this.value = value;
            this.varType = varType;
        }

        /// <summary>
        /// A call with exactly three arguments binds to the three-parameter constructor above,
        /// which leaves the metadata fields null, as this one would.
        /// </summary>
        public Variable(string name, object value, VariableType varType, int? sortOrder = null, string keyDislayValue = null, int? uid = null, bool? showOnlyOnFullDetails = null)
        {
            this.name = name;
            this.value = value;
            this.varType = varType;
            _sortOrder = sortOrder;
            _keyDislayValue = keyDislayValue;
            _uid = uid;
            _showOnlyOnFullDetails = showOnlyOnFullDetails;
        }

        /// <summary>
        /// Copies only the name, value and type, and sort order, display key, uid and the display
        /// flag stay null. Value refers to the same object as in the source.
        /// </summary>
        public Variable(Variable var, string name = null) : this(name ?? var.Name, var.Value, var.VarType)
        { 
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public VariableType VarType
        {
            get { return varType; }
            set { varType = value; }
        }

        public int? SortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        public string KeyDislayValue
        {
            get { return _keyDislayValue; }
            set { _keyDislayValue = value; }
        }

        public int? Uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        // true - если доп. инфо отображается только когда показывается полная квитанция платежа
        public bool? ShowOnlyOnFullDetails
        {
            get { return _showOnlyOnFullDetails; }
            set { _showOnlyOnFullDetails = value; }
        }

        /// <summary>
        /// False only when Value is null; an empty string still counts as a value.
        /// </summary>
        public bool HasValue { get { return Value != null; } }

        /// <summary>
        /// For example, name amount with value 100 and type Temporary gives "amount : 100
        /// (Temporary)".
        /// </summary>
        public override string ToString() => $"{Name} : {Value} ({VarType})";
    }
}
