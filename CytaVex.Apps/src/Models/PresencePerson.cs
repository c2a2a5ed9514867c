using System;
using System.Linq;

namespace CytaVex.Apps.Models;

/// <summary>
/// A person shown as present. Carries the full display name and derives
/// an <c>Initials</c> string from it.
/// </summary>
public sealed record PresencePerson(string Name)
{
    /// <summary>
    /// Uppercase initials of the person. For a name of two or more words
    /// this is the first letters of the first two words; for a one-word
    /// name it is the first letter only; for an empty string it is "".
    /// </summary>
    public string Initials
    {
        get
        {
            // Name must not be null. Only spaces separate words and extra ones are dropped, so "
            // ab   cd ef" gives "AC".
            var parts = Name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return parts.Length switch
            {
                0 => string.Empty,
                1 => parts[0][..1].ToUpperInvariant(),
                _ => $"{parts[0][..1]}{parts[1][..1]}".ToUpperInvariant()
            };
        }
    }
}
