/*
 * Decodes decimal character references such as "&#65;" into their characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Repositories.Language
{
	public static class StringExtension
	{
		public static string ReplaceCharacterCodeToSymbols(this string text)
		{
			var sb = new StringBuilder(text);
			// Turns "&#65;" into "A"; a non-digit first character, as in "&#x41;", fails int.Parse
			// and is left unchanged.
			var regex = new Regex("&#(.[0-9]{1,3});");

			// Distinct by matched text, because StringBuilder.Replace already replaces every
			// occurrence; a reference whose number cannot be parsed or converted is skipped.
			foreach (Match match in regex.Matches(text).OfType<Match>().Distinct(new MatchComparer()))
			{
				try
				{
					sb.Replace(match.Value, Convert.ToChar(int.Parse(match.Groups[1].Value)).ToString());
				}
				catch
				{
				}
			}

			return sb.ToString();
		}
	}

	internal class MatchComparer : IEqualityComparer<Match>
	{
		#region IEqualityComparer<Match> Members

		public bool Equals(Match a, Match b)
		{
			return a.Value == b.Value;
		}

		public int GetHashCode(Match match)
		{
			return match.Value.GetHashCode();
		}

		#endregion
	}
}
