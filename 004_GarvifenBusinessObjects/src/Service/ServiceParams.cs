namespace Garvifen.BusinessObjects.Service
{
    using System;
    using System.Runtime.Serialization;

    using Garvifen.BusinessObjects.Media;

    /// <summary>
    /// Параметр сервисной страницы услуги.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ServiceParams", Namespace = "")]
    public class ServiceParams
    {
        [DataMember]
        public int PageParamId { get; set; }

        /// <summary>
        /// Null means the parameter has no parent.
        /// </summary>
        [DataMember]
        public int? ParentPageParamId { get; set; }

        [DataMember]
        public string PageParamName { get; set; }

        [DataMember]
        public int PageParamType { get; set; }

        [DataMember]
        public string ParamSubitem { get; set; }

        /// <summary>
        /// VarcharValue and NumberValue are separate slots, and nothing here enforces which one is
        /// filled for a PageParamType.
        /// </summary>
        [DataMember]
        public string VarcharValue { get; set; }

        [DataMember]
        public decimal? NumberValue { get; set; }

        /// <summary>
        /// Картинка параметра.
        /// </summary>
        [DataMember]
        public Multimedia Multimedia { get; set; }
    }
}
