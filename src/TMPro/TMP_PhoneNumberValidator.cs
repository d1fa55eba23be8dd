/*
 * Formats typed digits into the pattern "(123) 456-7890". It rebuilds the text from its current
 * length, not from the caret position: each accepted digit is appended together with any bracket,
 * space or hyphen due at that length, and the caret is moved to just past the new characters.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TMPro
{
    [Serializable]
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {

        // Custom text input validation function for phone numbers
        public override char Validate(ref string text, ref int pos, char ch)
        {
        Debug.Log("Trying to validate...");
        // Any character outside 0–9 is rejected by returning the null character, and text and pos
        // are left unchanged.
        if(ch < '0' || ch > '9') return (char)0;
            // i runs up to n inclusive, so only the case equal to the current length appends; the
            // earlier cases just overwrite pos, leaving it at the value of the last case reached.
            // From length 14 on, no case matches n, so text is unchanged and pos stays 14.
            for (int i = 0, n = text.Length; i < n + 1; i++)
            {
                switch(i) {
                    case 0:
                    if(i == n) text = "(" + ch;
                    pos = 2;
                    break;
                    case 1:
                    if(i == n) text = text + ch;
                    pos = 2;
                    break;
                    case 2:
                    if(i == n) text = text + ch;
                    pos = 3;
                    break;
                    case 3:
                    // Example: "(12" plus "3" becomes "(123) ", so the next digit lands at length
                    // 6.
                    if(i == n) text = text + ch + ") ";
                    pos = 6;
                    break;
                    case 4:
                    // At length 4 or 5 the separator is incomplete, so the missing part goes in
                    // before the digit; for example, "(123" plus "4" becomes "(123) 4".
                    if(i == n) text = text + ") " + ch;
                    pos = 7;
                    break;
                    case 5:
                    if(i == n) text = text + " " + ch;
                    pos = 7;
                    break;
                    case 6:
                    if(i == n) text = text + ch;
                    pos = 7;
                    break;
                    case 7:
                    if(i == n) text = text + ch;
                    pos = 8;
                    break;
                    case 8:
                    if(i == n) text = text + ch + '-';
                    pos = 10;
                    break;
                    case 9:
                    if(i == n) text = text + '-' + ch;
                    pos = 11;
                    break;
                    case 10:
                    if(i == n) text = text + ch;
                    pos = 11;
                    break;
                    case 11:
                    if(i == n) text = text + ch;
                    pos = 12;
                    break;
                    case 12:
                    if(i == n) text = text + ch;
                    pos = 13;
                    break;
                    case 13:
                    if(i == n) text = text + ch;
                    pos = 14;
                    break;
                }
            }
            // An accepted digit is returned as typed; the formatting has already been written into
            // text.
            return ch;
        }
    }
}
