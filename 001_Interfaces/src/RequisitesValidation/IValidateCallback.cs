/*
 * Receives validation progress as a status, the parameters being validated, and an optional
 * message.
 */
using Garvifen.BusinessObjects.Validation;

namespace Interfaces.RequisitesValidation
{
    public interface IValidateCallback
    {
        void ValidationChanged(ValidationStatus status, ValidationParam parameters, string message = null);
    }
}
