/*
 * Accepts only digits and builds a phone-number layout as they are typed, adding "(", ") ", a
 * space and "-" at fixed lengths. Validate runs a pass for every length up to the current one, but
 * only the pass that equals the current length changes the text. Every pass sets pos, so pos ends
 * with the value from the last case reached.
 */
using UnityEngine;

namespace TMPro
{
    //Sample 3 - Custom PhoneNumberInputValidator that formats numerical input as a phone number.
// This input field won't accept alphabet input.
[System.Serializable]
public class TMP_PhoneNumberValidator : TMP_InputValidator
{

    public override char Validate(ref string text, ref int pos, char ch)
    {

        Debug.Log("Trying to validate...");

        // A non-digit returns (char)0 and leaves text and pos unchanged.
        if (ch < '0' || ch > '9')
            return (char)0;

        int length = text.Length;
        // Example: text "(12" has length 3, so the pass with i = 3 appends the digit and ") ",
        // giving "(123) " with pos 6.
        for (int i = 0; i < length + 1; i++)
        {
            switch (i)
            {
                // Cases 4, 5 and 9 handle text that stops just before a separator and add the
                // missing separator ahead of the digit; for example "(123" plus 4 becomes "(123)
                // 4".
                case 0:
                    // "(123"
                    if (i == length) { text = "(" + ch; }
                    pos = 2;
                    break;
                case 1:
                    // "(12"
                    if (i == length) { text = text + ch; }
                    pos = 2;
                    break;
                case 2:
                    // "(123"
                    if (i == length) { text = text + ch; }
                    pos = 3;
                    break;
                case 3:
                    // "(1234) "
                    if (i == length) { text = text + ch + ") "; }
                    pos = 6;
                    break;
                case 4:
                    // "(123) 4"
                    if (i == length) { text = text + ") " + ch; }
                    pos = 7;
                    break;
                case 5:
                    // "(123) 4" + ch
                    if (i == length) { text = text + " " + ch; }
                    pos = 7;
                    break;
                case 6:
                    // "(123) 45..."
                    if (i == length) { text = text + ch; }
                    pos = 7;
                    break;
                case 7:
                    // "(123) 456 ..."
                    if (i == length) { text = text + ch; }
                    pos = 8;
                    break;
                case 8:
                    // "(123) 456 7890"
                    if (i == length) { text = text + ch + "-"; }
                    pos = 10;
                    break;
                case 9:
                    // "(123) 456 7890" + ch
                    if (i == length) { text = text + "-" + ch; }
                    pos = 11;
                    break;
                case 10:
                    // "(123) 456 7890-6"
                    if (i == length) { text = text + ch; }
                    pos = 11;
                    break;
                case 11:
                    // "(123) 456 7890-63..."
                    if (i == length) { text = text + ch; }
                    pos = 12;
                    break;
                case 12:
                    // "(123) 456 7890-631 ..."
                    if (i == length) { text = text + ch; }
                    pos = 13;
                    break;
                // No case matches beyond 13, so at a length of 14 or more the digit is still
                // returned but the text is left unchanged and pos ends at 14.
                case 13:
                    // "(123) 456 7890-6310ext.1234"
                    if (i == length) { text = text + ch; }
					pos = 14;
					break;
            }
        }

        return ch;
    }
}
}
