using System.Collections;
using System.Text;

namespace Utilities.GenCode128
{
    public class Code128Content
    {
        int[] mCodeList;

        public Code128Content(string AsciiData)
        {
            mCodeList = StringToCode128(AsciiData);
        }
        public int[] Codes
        {
            get { return mCodeList; }
        }

        private int[] StringToCode128(string AsciiData)
        {
            // Characters outside ASCII become '?' here.
            byte[] ByteString = Encoding.ASCII.GetBytes(AsciiData);

            // get the allowed code sets for the first two characters
            Code128Code.CodeSetAllowed csaChar1 =
                ByteString.Length > 0 ? Code128Code.CodesetAllowedForChar(ByteString[0]) : Code128Code.CodeSetAllowed.CodeBorC;
            Code128Code.CodeSetAllowed csaChar2 =
                ByteString.Length > 1 ? Code128Code.CodesetAllowedForChar(ByteString[1]) : Code128Code.CodeSetAllowed.CodeBorC;

            // Only the first two characters decide the start set.
            CodeSet StartSet = GetBestStartSet(csaChar1, csaChar2);

            // create an arraylist with capacity for all chars + control chars
            // this allows us to change the values if needed (for the checksum)
            ArrayList Codes = new ArrayList(ByteString.Length + 3);

            // put in the starting code
            Codes.Add((int)Code128Code.StartCodeForCodeSet(StartSet));

            // add the codes for the data characters
            for (int index = 0; index < ByteString.Length; index++)
            {
                int thisChar = ByteString[index];
                // -1 marks that there is no following character.
                int nextChar = (ByteString.Length > index + 1) ? ByteString[index + 1] : -1;
                // get the codes for this char, given the next char to try to optimize the
                // number of shifts and codeset switches
                Codes.AddRange(Code128Code.CodesForChar(thisChar, nextChar, ref StartSet));
            }

            // CHECKSUM
            // first value is value of start code
            int intCheckSum = (int)Codes[0];
            // each value is multiplied by its position and added to the checksum
            for (int index = 1; index < Codes.Count; index++)
            {
                // Start value plus each symbol value times its position. For example, start 104
                // followed by 33 and 34 gives 104 + 1×33 + 2×34 = 205, and 205 % 103 = 102.
                intCheckSum += index * (int)Codes[index];
            }
            // add the checksum value (modulo 103)
            Codes.Add(intCheckSum % 103);

            // add the STOP character
            Codes.Add(Code128Code.StopCode());

            // The ArrayList holds boxed ints; ToArray(typeof(int)) copies them into an int[].
            return Codes.ToArray(typeof(int)) as int[];
        }

        private CodeSet GetBestStartSet(Code128Code.CodeSetAllowed csa1, Code128Code.CodeSetAllowed csa2)
        {
            // this is pretty trivial for now, but what the heck

            int iSet = 0;
            // Each of the two characters votes +1 if it allows only A and -1 if only B; others do
            // not vote. A wins only with a positive total, so ties and empty input start in B.
            iSet += (csa1 == Code128Code.CodeSetAllowed.CodeA) ? 1 : 0;
            iSet += (csa1 == Code128Code.CodeSetAllowed.CodeB) ? -1 : 0;
            iSet += (csa2 == Code128Code.CodeSetAllowed.CodeA) ? 1 : 0;
            iSet += (csa2 == Code128Code.CodeSetAllowed.CodeB) ? -1 : 0;

            if (iSet > 0)
            {
                return CodeSet.CodeA;
            }
            else
            {
                return CodeSet.CodeB;
            }
        }
    }
}
