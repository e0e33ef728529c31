/*
 * PrintCheck takes local printers, print data and a StringDictionary of parameters;
 * useSecondPrinter and isEncashment default to false, and checkPrinterState to true.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Interfaces.Printers
{
    public interface ICheckPrint
    {
        string DigitalSignature { get; }
        void PrintCheck(List<IPrinter> localPrinters, string printData, StringDictionary parameters, bool fullCutt, bool useSecondPrinter = false, bool checkPrinterState = true, bool isEncashment = false);
    }
}
