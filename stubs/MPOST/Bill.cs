// Plain stand-in for the MPOST SDK (MEI bill acceptor): a bill's value and country code.
namespace MPOST
{
    public class Bill
    {
        public double Value { get; set; }

        public string Country { get; set; } = string.Empty;
    }
}
