/*
 * Serial baud rates whose numbers equal the rate itself, so a cast gives bits per second directly:
 * (int)BaudRate.Boud_9600 is 9600, and the default 0 matches no member.
 */
namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// The desired baudrate
    /// </summary>
    public enum BaudRate
    {
        Boud_75 = 75,
        Boud_110 = 110,
        Boud_134 = 134,
        Boud_150 = 150,
        Boud_300 = 300,
        Boud_1200 = 1200,
        Boud_1800 = 1800,
        Boud_2400 = 2400,
        Boud_4800 = 4800,
        Boud_7200 = 7200,
        Boud_9600 = 9600,
        Boud_14400 = 14400,
        Boud_19200 = 19200,
        Boud_38400 = 38400,
        Boud_57600 = 57600,
        Boud_115200 = 115200,
        Boud_128000 = 128000
    }
}
