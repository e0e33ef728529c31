namespace Garvifen.Terminal.Modules.SealedData
{
    /// <summary>
    /// Brief definition of a service or a button as read from the database, turned into a
    /// ServiceInfo by ServiceDefinitionsToServicesList.
    /// </summary>
    internal class ServiceDefinition
    {
        public int Id { get; set; }

        public bool IsActive { get; set; }

        public bool IsButton { get; set; }

        public int? ImageId { get; set; }

        public bool IsPayout { get; set; }

        public bool? IsExcludedFromCart { get; set; }
    }
}
