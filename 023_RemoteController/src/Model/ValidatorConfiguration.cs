namespace RemoteController.Model
{
    /// <summary>ValidatorSettings as the server sends them; a null value keeps the local one.</summary>
    public class ValidatorConfiguration
    {
        public string SelectedValidator { get; set; }
        public int? CasetteCapacity { get; set; }
        public bool? AllowWorkWithOutValidator { get; set; }
        public bool? SecureMode { get; set; }
        public int? JammDelay { get; set; }
        public bool? BlockValidatorOnError { get; set; }
    }
}
