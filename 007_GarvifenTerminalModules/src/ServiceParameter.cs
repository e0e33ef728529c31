using System.Collections.Generic;
using System.Data;
using Garvifen.Terminal.Modules.Helper;
using Interfaces.ClientService.Data;

namespace Garvifen.Terminal.Modules
{
    /// <summary>
    /// A page parameter of a service (SERVICE_PARAMS row). Type 3 holds a multimedia id in
    /// number_value; complex parameters hold their children in InnerParameters.
    /// </summary>
    internal class ServiceParameter : IServiceParameter
    {
        /// <summary>
        /// A parameter of this type carries a multimedia id in number_value rather than a numeric
        /// value.
        /// </summary>
        private const int ImageType = 3;

        public ServiceParameter(IDataRecord reader)
        {
            ParameterId = reader.SafeValue<int>("page_param_id");
            ParentParameterId = reader.SafeValue<int?>("parent_page_param_id");
            Type = reader.SafeValue<int>("page_param_type");
            Name = reader.SafeValue<string>("page_param_name");
            StringValue = reader.SafeValue<string>("varchar_value");
            NumberValue = reader.SafeValue<decimal?>("number_value");
        }

        public int ParameterId { get; }

        public int? ParentParameterId { get; }

        public int Type { get; }

        public string Name { get; }

        public string StringValue { get; set; }

        public decimal? NumberValue { get; }

        public bool IsImage => Type == ImageType;

        /// <summary>
        /// The decimal is truncated toward zero, so 12.7 gives 12; a null number_value gives 0. A
        /// value outside the int range throws OverflowException.
        /// </summary>
        public int ImageId => (int)NumberValue.GetValueOrDefault();

        /// <summary>
        /// Complex only once children have been added; right after construction this is always
        /// false.
        /// </summary>
        public bool IsComplex => InnerParameters.Count > 0;

        public List<IServiceParameter> InnerParameters { get; } = new List<IServiceParameter>();
    }
}
