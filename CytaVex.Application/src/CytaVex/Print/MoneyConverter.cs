/*
 * Spells a decimal amount out in words for fr, en or ar. ConvertToText rounds the amount to two
 * decimals and splits it into integer and cents. It passes each part to ConvertNumberToText, which
 * cuts the number into three-digit groups from the low end, has ConvertChunkToText spell each
 * group, and appends the thousand, million or billion word. The French rules depend on a reference
 * comparison with the fr entry of Translations. For 1234.50 in fr the result is "mille deux cent
 * trente-quatre dinars et cinquante centimes".
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CytaVex.Formatting;

/// <summary>
/// Every language uses the same English-style word order, except that French writes its numbers as
/// French does (vingt et un, soixante-quinze, quatre-vingts, deux cents, mille, deux millions); the
/// words come from the table.
/// </summary>
public static class MoneyConverter
{
    /// <summary>
    /// Each language table must hold every key the three methods read; a missing key throws
    /// KeyNotFoundException at conversion time.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> Translations = new()
    {
        ["fr"] = new Dictionary<string, string>
        {
            ["currency"] = "dinars",
            ["cent"] = "centimes",
            ["and"] = "et",
            ["zero"] = "zéro",
            ["one"] = "un",
            ["two"] = "deux",
            ["three"] = "trois",
            ["four"] = "quatre",
            ["five"] = "cinq",
            ["six"] = "six",
            ["seven"] = "sept",
            ["eight"] = "huit",
            ["nine"] = "neuf",
            ["ten"] = "dix",
            ["eleven"] = "onze",
            ["twelve"] = "douze",
            ["thirteen"] = "treize",
            ["fourteen"] = "quatorze",
            ["fifteen"] = "quinze",
            ["sixteen"] = "seize",
            ["seventeen"] = "dix-sept",
            ["eighteen"] = "dix-huit",
            ["nineteen"] = "dix-neuf",
            ["twenty"] = "vingt",
            ["thirty"] = "trente",
            ["forty"] = "quarante",
            ["fifty"] = "cinquante",
            ["sixty"] = "soixante",
            ["seventy"] = "soixante-dix",
            ["eighty"] = "quatre-vingt",
            ["ninety"] = "quatre-vingt-dix",
            ["hundred"] = "cent",
            ["thousand"] = "mille",
            ["million"] = "million",
            ["billion"] = "milliard"
        },
        ["en"] = new Dictionary<string, string>
        {
            ["currency"] = "dollars",
            ["cent"] = "cents",
            ["and"] = "and",
            ["zero"] = "zero",
            ["one"] = "one",
            ["two"] = "two",
            ["three"] = "three",
            ["four"] = "four",
            ["five"] = "five",
            ["six"] = "six",
            ["seven"] = "seven",
            ["eight"] = "eight",
            ["nine"] = "nine",
            ["ten"] = "ten",
            ["eleven"] = "eleven",
            ["twelve"] = "twelve",
            ["thirteen"] = "thirteen",
            ["fourteen"] = "fourteen",
            ["fifteen"] = "fifteen",
            ["sixteen"] = "sixteen",
            ["seventeen"] = "seventeen",
            ["eighteen"] = "eighteen",
            ["nineteen"] = "nineteen",
            ["twenty"] = "twenty",
            ["thirty"] = "thirty",
            ["forty"] = "forty",
            ["fifty"] = "fifty",
            ["sixty"] = "sixty",
            ["seventy"] = "seventy",
            ["eighty"] = "eighty",
            ["ninety"] = "ninety",
            ["hundred"] = "hundred",
            ["thousand"] = "thousand",
            ["million"] = "million",
            ["billion"] = "billion"
        },
        ["ar"] = new Dictionary<string, string>
        {
            ["currency"] = "دينار",
            ["cent"] = "سنتيم",
            ["and"] = "و",
            ["zero"] = "صفر",
            ["one"] = "واحد",
            ["two"] = "اثنان",
            ["three"] = "ثلاثة",
            ["four"] = "أربعة",
            ["five"] = "خمسة",
            ["six"] = "ستة",
            ["seven"] = "سبعة",
            ["eight"] = "ثمانية",
            ["nine"] = "تسعة",
            ["ten"] = "عشرة",
            ["eleven"] = "أحد عشر",
            ["twelve"] = "اثنا عشر",
            ["thirteen"] = "ثلاثة عشر",
            ["fourteen"] = "أربعة عشر",
            ["fifteen"] = "خمسة عشر",
            ["sixteen"] = "ستة عشر",
            ["seventeen"] = "سبعة عشر",
            ["eighteen"] = "ثمانية عشر",
            ["nineteen"] = "تسعة عشر",
            ["twenty"] = "عشرون",
            ["thirty"] = "ثلاثون",
            ["forty"] = "أربعون",
            ["fifty"] = "خمسون",
            ["sixty"] = "ستون",
            ["seventy"] = "سبعون",
            ["eighty"] = "ثمانون",
            ["ninety"] = "تسعون",
            ["hundred"] = "مائة",
            ["thousand"] = "ألف",
            ["million"] = "مليون",
            ["billion"] = "مليار"
        }
    };

    public static string ConvertToText(decimal amount, string language = "fr")
    {
        // The lookup uses the dictionary's default ordinal comparer, so "FR" or "fr-FR" throw
        // here.
        if (!Translations.ContainsKey(language)) throw new ArgumentException("Unsupported language");

        var t = Translations[language];

        // An exact zero returns the bare zero word without the currency, unlike 0.001, which
        // rounds to "0.00" and yields "zéro dinars".
        if (amount == 0) return t["zero"];

        // The invariant culture fixes '.' as the separator whatever the thread culture, so Split
        // gives exactly two parts; 1234.5 becomes "1234.50".
        var parts = amount.ToString("F2", CultureInfo.InvariantCulture).Split('.');
        // An integer part beyond the range of long makes long.Parse throw OverflowException.
        var integerPart = long.Parse(parts[0]);
        var centsPart = int.Parse(parts[1]);

        var integerText = ConvertNumberToText(integerPart, t);
        // Cents are spelled as their own number and joined by the "and" word, e.g. 50 gives "et
        // cinquante centimes"; zero cents add nothing.
        var centsText = centsPart > 0 ? $"{t["and"]} {ConvertNumberToText(centsPart, t)} {t["cent"]}" : string.Empty;

        // Trim removes the trailing space left when the cents text is empty.
        return $"{integerText} {t["currency"]} {centsText}".Trim();
    }

    /// <summary>
    /// Called with the integer part or the cents; the four scales cover numbers below 10^12, one
    /// group per scale.
    /// </summary>
    private static string ConvertNumberToText(long number, Dictionary<string, string> translations)
    {
        if (number == 0) return translations["zero"];

        var result = string.Empty;
        // Index 0 is the units group, which takes no scale word.
        var scales = new[] { "", translations["thousand"], translations["million"], translations["billion"] };
        var scaleIndex = 0;
        // French writes "mille", not "un mille", and million and milliard take the plural.
        var french = translations == Translations["fr"];

        while (number > 0)
        {
            // Peels off the lowest three digits: 1234 gives chunk 234, leaving 1 for the thousands
            // pass.
            var chunk = number % 1000;
            number /= 1000;

            if (chunk > 0)
            {
                // Only the French single thousand is left unspelled; a single million stays "un
                // million". The flag tells the chunk speller that the group sits before the
                // thousand word.
                var chunkText = french && chunk == 1 && scaleIndex == 1 ? "" : ConvertChunkToText(chunk, translations, scaleIndex == 1);
                // For example, chunk 2 at index 2 in French gives "deux" + " million" + "s", that
                // is "deux millions"; the thousand word never takes the s.
                if (!string.IsNullOrEmpty(scales[scaleIndex])) chunkText += " " + scales[scaleIndex] + (french && chunk > 1 && scaleIndex > 1 ? "s" : "");
                // Prepended, because groups arrive from the low end; the trailing space is trimmed
                // at the end.
                result = chunkText + " " + result;
            }

            // Advances on zero groups too, so 2000000 reaches the million word after two empty
            // passes.
            scaleIndex++;
        }

        return result.Trim();
    }

    /// <summary>
    /// Spells a group of 1–999; beforeThousand is true only for the thousands group, as
    /// ConvertNumberToText passes it.
    /// </summary>
    private static string ConvertChunkToText(long chunk, Dictionary<string, string> translations, bool beforeThousand)
    {
        string[] ones =
        {
            translations["zero"], translations["one"], translations["two"], translations["three"], translations["four"],
            translations["five"], translations["six"], translations["seven"], translations["eight"], translations["nine"]
        };
        string[] tens =
        {
            translations["ten"], translations["eleven"], translations["twelve"], translations["thirteen"], translations["fourteen"],
            translations["fifteen"], translations["sixteen"], translations["seventeen"], translations["eighteen"],
            translations["nineteen"]
        };
        // Indexed by the tens digit 2–9; slots 0 and 1 stay empty because those values go through
        // ones and tens.
        string[] tensMultiples =
        {
            "", "", translations["twenty"], translations["thirty"], translations["forty"], translations["fifty"], translations["sixty"],
            translations["seventy"], translations["eighty"], translations["ninety"]
        };

        var result = string.Empty;
        // Reference comparison: true only for the very fr dictionary instance from Translations,
        // which is what ConvertToText passes down.
        var french = translations == Translations["fr"];

        // 234 gives hundreds 2 and leaves chunk 34 for the tens and units.
        var hundreds = chunk / 100;
        chunk %= 100;

        if (hundreds > 0)
        {
            // A single hundred is the bare word (100 → "hundred"), while a group of 1 before a
            // scale is still spelled out (1000 → "one thousand"; French writes "mille").
            result += hundreds == 1 ? translations["hundred"] : ones[hundreds] + " " + translations["hundred"];
            // French: "deux cents", but "deux cent un" and "deux cent mille".
            if (french && hundreds > 1 && chunk == 0 && !beforeThousand) result += "s";
            // The space is added only when tens or units follow.
            if (chunk > 0) result += " ";
        }

        if (chunk > 0)
        {
            if (chunk < 10 && chunk >= 0)
            {
                result += ones[chunk];
            }
            else if (chunk < 20 && chunk >= 10)
            {
                result += tens[chunk - 10];
            }
            else if (french)
            {
                // 70–79 and 90–99 are 60 and 80 followed by 10–19; "et" joins un/onze up to 71, a
                // hyphen joins the rest; 80 takes an s unless units or "mille" follow.
                var tensDigit = chunk / 10;
                var onesDigit = chunk % 10;
                // For 71 the base is sixty and tens[1], joined by " et ", giving "soixante et
                // onze"; 91 gives "quatre-vingt-onze", and 70 gives "soixante-dix".
                var teens = tensDigit is 7 or 9;
                result += tensMultiples[teens ? tensDigit - 1 : tensDigit];
                if (teens || onesDigit > 0) result += (onesDigit == 1 && tensDigit < 8 ? " et " : "-") + (teens ? tens[onesDigit] : ones[onesDigit]);
                else if (tensDigit == 8 && !beforeThousand) result += "s";
            }
            else
            {
                // English and Arabic join tens and units with a space and no hyphen: 34 is "thirty
                // four".
                var tensDigit = chunk / 10;
                var onesDigit = chunk % 10;

                result += tensMultiples[tensDigit];
                if (onesDigit > 0) result += " " + ones[onesDigit];
            }
        }

        return result.Trim();
    }
}
