using Garvifen.BusinessObjects.Enums;

namespace Garvifen.BusinessObjects.GenericPageProperties.Properties
{
    /// <summary>
    /// A text field typed on the keyboard; the masks check the text as it is typed.
    /// </summary>
    public class SimpleProperty : Property
    {
        public string DisplayPattern { get; set; }
        public string CompleteMask { get; set; }
        public string ProcessMask { get; set; }
        public string FullMask { get; set; }
        public bool AutoShift { get; set; }
        public bool CapsLocked { get; set; }
        public KeyboardType KeyboardType { get; set; }
        public string PlaceHolderText { get; set; }
    }
}
