/*
 * Builds the catalogue of printable tags for a document model by reflecting over its public
 * readable properties, plus the fixed DocumentCompany properties. Scalar properties become tags in
 * the document group, nested objects become their own groups, and collections of objects become
 * repeated groups whose tag expressions use a singular row alias. Each tag's display name comes
 * from a path-keyed dictionary, falling back to the path itself. Paths walks the model the same
 * way but returns only the path strings, and NamesByExpression inverts a built catalogue so names
 * can be looked up by expression.
 */
using System.Collections;
using System.Reflection;
using CytaVex.Enums;

namespace CytaVex.Print.Documents;

public static class DocumentTagCatalog
{
    private const string CompanyGroup = "company";
    public const string DocumentGroup = "document";

    /// <summary>
    /// Sorts properties into three lists as it walks, then emits them as scalar values first, then
    /// nested objects, then repeated collections, then company. Collections of scalars, properties
    /// whose type is neither value nor composite, and groups that end up with no tags are all
    /// dropped.
    /// </summary>
    public static IReadOnlyList<DocumentTagGroup> For(Type modelType, string documentName,
        IReadOnlyDictionary<string, string> names)
    {
        var groups = new List<DocumentTagGroup>();
        var tables = new List<DocumentTagGroup>();
        var repeated = new List<DocumentTagGroup>();
        var values = new List<DocumentTag>();
        foreach (var property in Readable(modelType))
        {
            var path = DocumentSample.SnakeCase(property.Name);
            var type = Bare(property.PropertyType);
            var item = ItemType(type);
            // For a collection at path "lines" the group carries RepeatOver "lines" and RowAlias
            // "line", and each tag keeps path "lines.x" but gets expression "line.x".
            if (item != null)
                if (IsComposite(item))
                {
                    var tags = Tags(item, path, Alias(path), names);
                    if (tags.Count > 0)
                        repeated.Add(new DocumentTagGroup(path, Name(names, path), tags, path, Alias(path)));
                }
                else
                {
                    continue;
                }
            else if (IsComposite(type))
            {
                // A nested object uses its own path as the expression prefix, so its tags read as
                // path.leaf with no alias.
                var tags = Tags(type, path, path, names);
                if (tags.Count > 0) tables.Add(new DocumentTagGroup(path, Name(names, path), tags));
            }
            else
            {
                // Passing a null prefix makes the expression equal the bare path.
                var tag = Tag(property, path, null, names);
                if (tag != null) values.Add(tag);
            }
        }

        if (values.Count > 0) groups.Add(new DocumentTagGroup(DocumentGroup, documentName, values));
        groups.AddRange(tables);
        groups.AddRange(repeated);
        var company = Tags(typeof(DocumentCompany), CompanyGroup, CompanyGroup, names);
        if (company.Count > 0) groups.Add(new DocumentTagGroup(CompanyGroup, Name(names, CompanyGroup), company));
        return groups;
    }

    /// <summary>
    /// When several tags share one expression, the name of the first one in group order wins.
    /// </summary>
    public static IReadOnlyDictionary<string, string> NamesByExpression(
        IReadOnlyList<DocumentTagGroup> groups)
    {
        return groups
            .SelectMany(group => group.Tags)
            .GroupBy(tag => tag.Expression, StringComparer.Ordinal)
            .ToDictionary(tag => tag.Key, tag => tag.First().Name, StringComparer.Ordinal);
    }

    /// <summary>
    /// Uses the same walk as For, but lists a group path followed by each of its leaf paths,
    /// skipping objects that have no value leaves. Paths carry no alias and no t[...] wrapping.
    /// </summary>
    public static IReadOnlyList<string> Paths(Type modelType)
    {
        var values = new List<string>();
        foreach (var property in Readable(modelType))
        {
            var path = DocumentSample.SnakeCase(property.Name);
            var type = Bare(property.PropertyType);
            var item = ItemType(type);
            if (item != null)
                if (IsComposite(item))
                {
                    if (Leaves(item).Count == 0) continue;
                    values.Add(path);
                    values.AddRange(Leaves(item).Select(leaf => path + "." + leaf));
                }
                else
                {
                    continue;
                }
            else if (IsComposite(type))
            {
                if (Leaves(type).Count == 0) continue;
                values.Add(path);
                values.AddRange(Leaves(type).Select(leaf => path + "." + leaf));
            }
            else if (IsValue(property))
            {
                values.Add(path);
            }
        }

        values.Add(CompanyGroup);
        values.AddRange(Leaves(typeof(DocumentCompany)).Select(leaf => CompanyGroup + "." + leaf));
        // Distinct keeps the first occurrence, so a model property that snake-cases to "company"
        // stays in model order and its company duplicates are dropped.
        return values.Distinct(StringComparer.Ordinal).ToList();
    }

    public static IReadOnlyDictionary<string, string> Names(IDocumentTemplates templates,
        Language language)
    {
        return templates.Tags(language);
    }

    private static IReadOnlyList<DocumentTag> Tags(Type type, string path, string prefix,
        IReadOnlyDictionary<string, string> names)
    {
        return Readable(type).Select(property => Tag(property,
                path + "." + DocumentSample.SnakeCase(property.Name),
                prefix + "." + DocumentSample.SnakeCase(property.Name), names))
            .OfType<DocumentTag>().ToList();
    }

    private static DocumentTag? Tag(PropertyInfo property, string path, string? prefix,
        IReadOnlyDictionary<string, string> names)
    {
        if (!IsValue(property)) return null;

        var expression = prefix ?? path;
        // A tag whose path ends in "_key" is wrapped as a lookup, so the prefixed expression
        // "line.status_key" becomes "t[line.status_key]". The check is made on the path, not on
        // the expression.
        if (path.EndsWith("_key", StringComparison.Ordinal)) expression = "t[" + expression + "]";
        return new DocumentTag(path, expression, Name(names, path));
    }

    private static string Name(IReadOnlyDictionary<string, string> names, string path)
    {
        return names.TryGetValue(path, out var name) ? name : path;
    }

    private static IReadOnlyList<string> Leaves(Type type)
    {
        return Readable(type).Where(IsValue).Select(property => DocumentSample.SnakeCase(property.Name)).ToList();
    }

    private static IEnumerable<PropertyInfo> Readable(Type type)
    {
        return
            type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(property => property.GetIndexParameters().Length == 0 && property.CanRead);
    }

    /// <summary>
    /// Only strings, decimal, double, int, long, DateTime and enums, after unwrapping Nullable,
    /// count as printable values. Bools and any property whose name ends in "DataUri" are excluded.
    /// </summary>
    private static bool IsValue(PropertyInfo property)
    {
        var type = Bare(property.PropertyType);
        if (type == typeof(bool)) return false;
        return !property.Name.EndsWith("DataUri", StringComparison.Ordinal) &&
               (type == typeof(string) || type == typeof(decimal) || type == typeof(double) ||
                type == typeof(int) || type == typeof(long) || type == typeof(DateTime) || type.IsEnum);
    }

    private static bool IsComposite(Type type)
    {
        type = Bare(type);
        return type is { IsPrimitive: false, IsEnum: false } && type != typeof(string) &&
               type != typeof(decimal) && type != typeof(DateTime) && type != typeof(Guid);
    }

    /// <summary>
    /// Strings are not treated as collections. For generic enumerables only the first generic
    /// argument is taken as the item type.
    /// </summary>
    private static Type? ItemType(Type type)
    {
        if (type == typeof(string)) return null;
        if (type.IsArray) return Bare(type.GetElementType() ?? typeof(object));
        return type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type)
            ? Bare(type.GetGenericArguments().FirstOrDefault() ?? typeof(object))
            : null;
    }

    private static Type Bare(Type type)
    {
        return Nullable.GetUnderlyingType(type) ?? type;
    }

    /// <summary>
    /// "lines" becomes "line", while "data", or "as" (too short), becomes "item".
    /// </summary>
    private static string Alias(string path)
    {
        return path.EndsWith('s') && path.Length > 2 ? path[..^1] : "item";
    }
}

public sealed record DocumentTag(string Path, string Expression, string Name);

public sealed record DocumentTagGroup(string Key, string Name, IReadOnlyList<DocumentTag> Tags,
    string? RepeatOver = null, string? RowAlias = null);
