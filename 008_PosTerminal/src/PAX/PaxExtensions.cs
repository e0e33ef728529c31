/*
 * Reads an Ecr field as trimmed text, giving null when Ecr.GetValue returns zero or less.
 */
using System;
using InpasEcrCom;
namespace PosTerminal.PAX
{
	internal static class PaxExtensions
	{
		public static string GetValue(this Ecr ecr, string field)
		{
			string s;
			if (ecr.GetValue(field, out s) <= 0)
				return null;

			return s.Trim();
		}

	}
}
