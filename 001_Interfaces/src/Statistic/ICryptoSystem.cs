/*
 * Returns the MD5 hash of a string, as a string.
 */
namespace Interfaces.Statistic
{
    public interface ICryptoSystem
    {
        string GetMD5Hash(string str);
    }
}
