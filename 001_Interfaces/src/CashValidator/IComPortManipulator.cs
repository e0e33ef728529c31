/*
 * Byte-level serial port reads and writes over a buffer slice given by offset and count.
 */
using System;

namespace Interfaces.CashValidator
{
    public interface IComPortManipulator : IDisposable
    {
        int ReadFromSerialPort(ref Byte[] buffer, int offset, int count);

        void WriteToSerialPort(Byte[] buffer, int offset, int count);
    }
}
