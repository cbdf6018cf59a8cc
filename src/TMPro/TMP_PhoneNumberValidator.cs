/*
 * Limits a TextMeshPro input field to digits and builds the "(NNN) NNN-NNNN" pattern as they are
 * typed. Each accepted digit is appended at the end of the text, chosen by the current text
 * length, together with any parenthesis, space or dash that belongs at that spot, and the caret
 * position is moved past it.
 */
using UnityEngine;

namespace TMPro
{
    [System.Serializable]
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {
        // Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            Debug.Log("Trying to validate...");

            if (ch < '0' || ch > '9')
                return (char)0; // Char not valid so don't add it.

            int length = text.Length;

            // Only the pass where i equals the current length appends anything; earlier passes
            // just overwrite pos, so the final pos comes from the case for that length. At length
            // 14 or more no case matches the last pass, so the text is unchanged and pos stays 14.
            for (int i = 0; i < length + 1; i++)
            {
                switch (i)
                {
                    case 0: // (NNN) NNN-NNNN 
                        if (i == length)
                            text += "(" + ch;

                        pos = 2;
                        break;
                    case 1:
                        if (i == length)
                            text += ch;

                        pos = 2;
                        break;
                    case 2:
                        if (i == length)
                            text += ch;

                        pos = 3;
                        break;
                    case 3:
                        // The third digit closes the area code: "(12" plus '3' becomes "(123) "
                        // with the caret at 6.
                        if (i == length)
                            text += ch + ") ";

                        pos = 6;
                        break;
                    case 4:
                        // Cases 4, 5 and 9 add a missing separator before the digit, e.g. "(123"
                        // plus '4' becomes "(123) 4".
                        if (i == length)
                            text += ") " + ch;

                        pos = 7;
                        break;
                    case 5:
                        if (i == length)
                            text += " " + ch;

                        pos = 7;
                        break;
                    case 6:
                        if (i == length)
                            text += ch;

                        pos = 7;
                        break;
                    case 7:
                        if (i == length)
                            text += ch;

                        pos = 8;
                        break;
                    case 8:
                        // The dash is added right after the sixth digit: "(123) 45" plus '6' gives
                        // "(123) 456-".
                        if (i == length)
                            text += ch + "-";

                        pos = 10;
                        break;
                    case 9:
                        if (i == length)
                            text += "-" + ch;

                        pos = 11;
                        break;
                    case 10:
                        
                        if (i == length)
                            text += ch;

                        pos = 11;
                        break;
                    case 11:

                        if (i == length)
                            text += ch;

                        pos = 12;
                        break;
                    case 12:

                        if (i == length)
                            text += ch;

                        pos = 13;
                        break;
                    case 13:

                        if (i == length)
                            text += ch;

                        pos = 14;
                        break;
                }
            }

            return ch;
        }
    }
}
