namespace RemoteController.Model
{
    /// <summary>ServiceMenuSettings as the server sends them; a null value keeps the local one.</summary>
    public class ServiceMenuConfiguration
    {
        public bool? UsePopUpForConfirmExitFromServiceMenu { get; set; }
        public bool? CardLoginDisabled { get; set; }
        public bool? CardLoginRequirePin { get; set; }
        public bool? CardLoginAllowTokens { get; set; }
    }
}
