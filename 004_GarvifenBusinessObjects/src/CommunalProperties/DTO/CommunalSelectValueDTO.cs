namespace Garvifen.BusinessObjects.CommunalProperties.DTO
{
    /// <summary>
    /// The value the client picked, as it is sent for validation ("communal_selected_value_data").
    /// </summary>
    public class CommunalSelectValueDTO
    {
        public string SelectValueKey { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
