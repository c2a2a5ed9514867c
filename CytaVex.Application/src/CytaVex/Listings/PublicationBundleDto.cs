using System;
using System.Collections.Generic;
using System.Linq;
using CytaVex;
namespace CytaVex.Listings
{
    /// <summary>Dossier de publication : nom du dossier, texte et fichiers ; les photos sont les
    /// fichiers autres que .txt.</summary>
    public sealed class PublicationBundleDto
    {
        public string FolderName { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public List<PublicationFile> Files { get; set; } = new();
        /// <summary>
        /// Anything whose name does not end in .txt, in any letter case, counts as a photo,
        /// including files with no extension.
        /// </summary>
        public int PhotoCount => Files.Count(file => !file.Name.EndsWith(".txt", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>One file of a publication folder: its name and bytes.</summary>
    public sealed record PublicationFile(string Name, byte[] Content);
}
