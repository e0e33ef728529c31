namespace Interfaces
{
    /// <summary>
    /// Player of the advertisement play list.
    /// </summary>
    public interface IAdvertisementPlayer
    {
    }
}
