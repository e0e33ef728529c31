using Interfaces.PosTerminal.Enums;

namespace Interfaces.PosTerminal
{
	internal class IssuerDependentValue
	{
		public IssuerDependentValue(int uid, CardIssuer? cardIssuer = null)
		{
			Uid = uid;
			// A missing issuer is stored as CardIssuer.Other, never null.
			CardIssuer = cardIssuer ?? CardIssuer.Other;
		}

		public int Uid { get; }

		public CardIssuer CardIssuer { get; }
	}
}
