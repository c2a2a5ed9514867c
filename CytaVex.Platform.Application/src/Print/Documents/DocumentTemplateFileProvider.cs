/*
 * Serves template text from an in-memory dictionary through the IFileProvider interface, keyed by
 * template name. Lookups strip leading slashes and an optional ".liquid" suffix before matching.
 * Directory listing and change watching are not supported and return empty results.
 */
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Primitives;

namespace CytaVex.Print.Documents;

internal sealed class DocumentTemplateFileProvider : IFileProvider
{
    private readonly IReadOnlyDictionary<string, string> _templates;

    public DocumentTemplateFileProvider(IReadOnlyDictionary<string, string> templates)
    {
        _templates = templates;
    }

    public IFileInfo GetFileInfo(string subpath)
    {
        // "/invoice.liquid" and "invoice" both resolve to the key "invoice". The suffix match
        // ignores case, but the dictionary lookup uses its own comparer.
        var path = (subpath ?? string.Empty).TrimStart('/', '\\');
        if (path.EndsWith(".liquid", StringComparison.OrdinalIgnoreCase))
            path = path[..^".liquid".Length];
        return _templates.TryGetValue(path, out var template)
            ? new TemplateFile(path, template)
            : new NotFoundFileInfo(path);
    }

    public IDirectoryContents GetDirectoryContents(string subpath)
    {
        return NotFoundDirectoryContents.Singleton;
    }

    public IChangeToken Watch(string filter)
    {
        return NullChangeToken.Singleton;
    }

    private sealed class TemplateFile : IFileInfo
    {
        private readonly byte[] _content;

        public TemplateFile(string name, string content)
        {
            Name = name;
            // The text is encoded once as UTF-8, so Length reports bytes, not characters.
            _content = System.Text.Encoding.UTF8.GetBytes(content);
        }

        public bool Exists => true;
        public bool IsDirectory => false;
        public DateTimeOffset LastModified => DateTimeOffset.MinValue;
        public long Length => _content.Length;
        public string Name { get; }
        public string? PhysicalPath => null;

        public Stream CreateReadStream()
        {
            // The stream is read-only and over the shared buffer.
            return new MemoryStream(_content, false);
        }
    }
}
