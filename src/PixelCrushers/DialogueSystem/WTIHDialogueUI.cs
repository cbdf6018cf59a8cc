/*
 * Converts a positive integer to Roman numerals by greedy subtraction over two index-aligned
 * tables sorted by descending value.
 */
namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// The game's dialogue UI; also writes levels as Roman numerals.
    /// </summary>
    public class WTIHDialogueUI : StandardDialogueUI
    {
        private static readonly int[] romanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        private static readonly string[] romanNumerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

        public static string ToRoman(int number)
        {
            var result = new System.Text.StringBuilder();
            for (int i = 0; i < romanValues.Length; i++)
            {
                // Each value repeats while it still fits: 1994 gives M (leaving 994), CM (94), XC
                // (4), then IV, so MCMXCIV; zero or negative input appends nothing.
                while (number >= romanValues[i])
                {
                    number -= romanValues[i];
                    result.Append(romanNumerals[i]);
                }
            }
            return result.ToString();
        }
    }
}
