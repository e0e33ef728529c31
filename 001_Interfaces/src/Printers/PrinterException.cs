using System;

using Interfaces.Printers.Enum;

namespace Interfaces.Printers
{
	public class PrinterException : Exception
	{
		/// <summary>
		/// The base constructor gets no message or inner exception; the cause lives in StatusCode
		/// and Exception.
		/// </summary>
		public PrinterException(StatusCode code)
		{
			statusCode = code;
		}

		public PrinterException(StatusCode code, Exception exception) : this(code)
		{
			Exception = exception;
		}

		public Exception Exception { get; set; }

		private readonly StatusCode statusCode;

		public StatusCode StatusCode => statusCode;
	}
}
