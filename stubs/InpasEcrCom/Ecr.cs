// Plain stand-in for the InpasEcrCom COM library's Ecr object (driver of the PAX bank card terminal):
// no terminal is attached here, so no operation has left any field behind to read.
// Only the member the project calls (PosTerminal.PAX.PaxExtensions.GetValue) is present.
namespace InpasEcrCom
{
    public class Ecr
    {
        /// <summary>
        /// Reads a field of the last terminal answer; returns its length, or 0 when the field is absent.
        /// </summary>
        public int GetValue(string field, out string value)
        {
            value = null;
            return 0;
        }
    }
}
