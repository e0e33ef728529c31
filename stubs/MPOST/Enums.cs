// Plain stand-in for the MPOST SDK (MEI bill acceptor): the states, power-up modes and BNF statuses the validator reads.
namespace MPOST
{
    public enum State
    {
        Disconnected,
        Connecting,
        PupEscrow,
        Idling,
        Accepting,
        Escrow,
        Stacking,
        Stacked,
        Returning,
        Returned,
        Rejected,
        Stalled,
        Failed
    }

    public enum PowerUp
    {
        A,
        B,
        C
    }

    public enum BNFStatus
    {
        Unknown,
        OK,
        NotAttached,
        Error
    }
}
