/*
 * Returns up to resultSize distinct random values of an enum, leaving out the given value.
 */
using System;
using System.Collections.Generic;

public class EnumUtilityExtension
{
    private static readonly Random random = new Random();

    public static T[] GetRandomArray<T>(T enumValue, int resultSize) where T : Enum
    {
        var values = new List<T>((T[])Enum.GetValues(typeof(T)));
        if (enumValue != null) values.Remove(enumValue);

        // For example, five enum values minus the excluded one leave four, so asking for six
        // returns four; each drawn value is removed, so none repeats.
        resultSize = Math.Clamp(resultSize, 0, values.Count);

        T[] result = new T[resultSize];

        for (int i = 0; i < result.Length; i++)
        {
            int rnd = random.Next(values.Count);

            result[i] = values[rnd];

            values.RemoveAt(rnd);
        }

        return result;
    }
}
