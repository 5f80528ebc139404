using UnityEngine;

namespace TMPro
{
    //Sample 2 - Custom DigitValidator that accepts only numerical values.
    [System.Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
    {
        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            // The digit is appended at the end of text regardless of pos. Returning (char)0
            // rejects the key.
            if (ch >= '0' && ch <= '9')
            {
                text += ch;
                pos += 1;
                return ch;
            }

            return (char)0;
        }
    }
}
