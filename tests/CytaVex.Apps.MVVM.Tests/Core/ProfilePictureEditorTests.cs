/*
 * Checks that ProfilePictureEditor, loading a picture by id, ends with no PictureId and IsSet
 * false in two cases: when the files service returns a null file, and when its GetFile task
 * faults. The service is a proxy whose GetFile delegate gives each answer and which throws for any
 * other member.
 */
using System.Reflection;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Files;
using File = CytaVex.Files.File;

namespace CytaVex.Apps.MVVM.Tests.Core;

/// <summary>
/// A sheet whose stored picture is gone or cannot be read shows no picture and saves none.
/// </summary>
public sealed class ProfilePictureEditorTests
{
    [Fact]
    public async Task A_missing_or_unreadable_picture_leaves_the_sheet_without_picture()
    {
        var missing = new ProfilePictureEditor(FilesReturning(_ => Task.FromResult<File>(null)));
        await missing.LoadAsync(Guid.NewGuid());

        var failing = new ProfilePictureEditor(FilesReturning(_ => Task.FromException<File>(new IOException("gone"))));
        await failing.LoadAsync(Guid.NewGuid());

        Assert.All([missing, failing], editor =>
        {
            Assert.Null(editor.PictureId);
            Assert.False(editor.IsSet);
        });
    }

    private static IFilesService FilesReturning(Func<Guid, Task<File>> getFile)
    {
        // DispatchProxy.Create returns an object that is both an IFilesService and a FilesProxy,
        // so the cast below can reach the GetFile property.
        var files = DispatchProxy.Create<IFilesService, FilesProxy>();
        ((FilesProxy)(object)files).GetFile = getFile;
        return files;
    }

    /// <summary>Answers GetFile only; the editor calls nothing else while loading.</summary>
    public class FilesProxy : DispatchProxy
    {
        public Func<Guid, Task<File>> GetFile { get; set; }

        protected override object Invoke(MethodInfo targetMethod, object[] args) =>
            targetMethod.Name == nameof(IFilesService.GetFile)
                ? GetFile((Guid)args[0])
                : throw new NotSupportedException(targetMethod.Name);
    }
}
