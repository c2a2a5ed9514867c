/*
 * Holds the fixed version string and a release date read once, on first access, from the assembly
 * file's last write time.
 */
using System;
using System.IO;
using Abp.Reflection.Extensions;

namespace cytaVex;

public class AppVersionHelper
{
    public const string Version = "8.0.0.0";

    public static DateTime ReleaseDate =>
        LazyReleaseDate.Value;

    private static readonly Lazy<DateTime> LazyReleaseDate = new(() =>
        new FileInfo(typeof(AppVersionHelper).GetAssembly().Location).LastWriteTime
    );
}
