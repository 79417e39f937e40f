/*
 * String helpers: joining with ", " separators, and NFC normalization that, when normalization
 * throws, strips unpaired surrogates and retries, returning the stripped but unnormalized text if
 * the retry also fails.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BelbeVo.Extensions;

public static class StringExtensions
{
    public static string AsCommaSeparatedString(this IEnumerable<string> source)
    {
        return string.Join(", ", source);
    }

    public static string SafeNormalize(this string text)
    {
        // Null and empty input come back unchanged, so callers may pass null.
        if (string.IsNullOrEmpty(text))
            return text;

        try
        {
            return text.Normalize(NormalizationForm.FormC);
        }
        catch (ArgumentException)
        {
            // Invalid surrogate character sequence
            var sb = new StringBuilder(text.Length);

            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];

                if (char.IsSurrogate(c))
                {
                    if (i + 1 >= text.Length || !char.IsSurrogatePair(c, text[i + 1]))
                        continue;

                    sb.Append(c);
                    sb.Append(text[i + 1]);
                    i++; // Skip over pair
                }
                else
                {
                    sb.Append(c);
                }
            }

            try
            {
                return sb.ToString().Normalize(NormalizationForm.FormC);
            }
            catch
            {
                // If normalization still fails, return the cleaned but unnormalized string
                return sb.ToString();
            }
        }
    }
}
