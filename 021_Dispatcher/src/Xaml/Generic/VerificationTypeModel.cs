using Dispatcher.Controls;

namespace Dispatcher.Xaml.Generic
{
    /// <summary>
    /// Parameter of the generic page in verification mode: the verification method (type) whose
    /// fields the client fills in.
    /// </summary>
    public class VerificationTypeModel : IPageParameter
    {
        public int SelectedVerificationType { get; set; }
    }
}
