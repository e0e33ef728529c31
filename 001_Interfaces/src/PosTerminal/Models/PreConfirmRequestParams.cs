/*
 * Declares no members, so instances carry no data.
 */
namespace Interfaces.PosTerminal.Models
{
    public class PreConfirmRequestParams
    {
        
    }
}
