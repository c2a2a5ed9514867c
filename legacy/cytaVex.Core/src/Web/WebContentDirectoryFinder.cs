/*
 * Finds the web project's content folder at run time, starting where the core assembly lives and
 * climbing to the solution root.
 */
using System;
using System.IO;
using System.Linq;
using Abp.Dependency;
using Abp.Reflection.Extensions;

namespace cytaVex.Web;

public static class WebContentDirectoryFinder
{
    /// <summary>
    /// Walks up from the core assembly's folder to the one holding CytaVex.sln, then prefers
    /// src/cytaVex.Web.Mvc over src/cytaVex.Web.Host.
    /// </summary>
    public static string CalculateContentRootFolder()
    {
        // GetDirectoryName returns null for a root or empty location, which is reported here
        // rather than failing later.
        var coreAssemblyDirectoryPath = Path.GetDirectoryName(typeof(cytaVexCoreModule).GetAssembly().Location);
        if (coreAssemblyDirectoryPath == null)
        {
            throw new Exception("Could not find location of cytaVex.Core assembly!");
        }

        var directoryInfo = new DirectoryInfo(coreAssemblyDirectoryPath);
        // Each folder is checked before its parent, so the nearest folder holding the solution
        // file wins; reaching the drive root without finding it throws.
        while (!DirectoryContains(directoryInfo.FullName, "CytaVex.sln"))
        {
            if (directoryInfo.Parent == null)
            {
                throw new Exception("Could not find content root folder! Last checked: " + directoryInfo.FullName);
            }

            directoryInfo = directoryInfo.Parent;
        }

        // If both web folders exist, the Mvc one is returned and the Host folder is never checked.
        var webMvcFolder = Path.Combine(directoryInfo.FullName, "src", "cytaVex.Web.Mvc");
        if (Directory.Exists(webMvcFolder))
        {
            return webMvcFolder;
        }

        var webHostFolder = Path.Combine(directoryInfo.FullName, "src", "cytaVex.Web.Host");
        if (Directory.Exists(webHostFolder))
        {
            return webHostFolder;
        }

        throw new Exception("Could not find root folder of the web project!");
    }

    /// <summary>
    /// Lists only the folder's own files, not those in subfolders.
    /// </summary>
    private static bool DirectoryContains(string directory, string fileName)
    {
        // Ordinal, case-sensitive comparison, so a file named cytaVex.sln would not match.
        return Directory.GetFiles(directory).Any(filePath => string.Equals(Path.GetFileName(filePath), fileName));
    }
}
