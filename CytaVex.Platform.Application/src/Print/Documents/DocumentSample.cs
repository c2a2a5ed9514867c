/*
 * Builds a preview model by reflection. Scalars get fixed values and strings get a snake-case
 * marker of their member name. Lists and arrays get Rows items, and nested objects are built
 * recursively. Tokens lists the snake-case names of the top-level properties.
 */
using System.Collections;
using System.Reflection;
using System.Text;

namespace CytaVex.Print.Documents;

/// <summary>
/// One instance of a document model with a visible marker in every textual field.
/// </summary>
public static class DocumentSample {
    private const int Rows = 2;

    public static object? Of(Type type) => Build(type, 0);

    private static object? Build(Type type, int depth) {
        // The depth cap stops self-referencing types, so members nested past level four stay null.
        if (depth > 4) return null;
        // A string reached without a member name stays null. Markers come only through Value,
        // which knows the name.
        if (type == typeof(string)) return null;
        if (type == typeof(bool)) return true;
        if (type == typeof(int)) return 1;
        if (type == typeof(decimal)) return 1m;
        if (type == typeof(double)) return 1d;
        if (type == typeof(DateTime)) return DateTime.Today;
        // Takes the first value that Enum.GetValues returns.
        if (type.IsEnum) return Enum.GetValues(type).GetValue(0);
        // Each collection a list or an array fits gets Rows items. String items read "« élément »".
        // Other collections, such as sets and dictionaries, stay empty.
        if (Collection(type) is { } item_type) {
            var items = List(item_type, "élément", depth);
            // A List<T> satisfies list-typed and interface-typed members such as IReadOnlyList<T>
            // or IEnumerable<T>.
            if (type.IsInstanceOfType(items)) return items;
            if (type.IsArray) { var array = Array.CreateInstance(item_type, Rows); ((IList)items).CopyTo(array, 0); return array; }
            return type.IsAbstract || type.GetConstructor(Type.EmptyTypes) is null ? null : Activator.CreateInstance(type);
        }

        // The public constructor with the most parameters is chosen, so records are filled through
        // their primary constructor.
        var constructor = type.GetConstructors()
            .OrderByDescending(candidate => candidate.GetParameters().Length)
            .FirstOrDefault();
        if (constructor is null) return null;
        var instance = constructor.GetParameters().Length == 0
            ? constructor.Invoke([])
            : constructor.Invoke(constructor.GetParameters()
                .Select(parameter => Value(parameter.ParameterType, parameter.Name, depth))
                .ToArray());
        // Writable properties, including init-only ones, are assigned again after construction
        // with freshly built values.
        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
            if (!property.CanWrite || property.GetIndexParameters().Length > 0) continue;
            property.SetValue(instance, Value(property.PropertyType, property.Name, depth));
        }
        return instance;
    }

    private static object? Value(Type type, string? name, int depth) {
        // For example, the property ClientName gets "« client_name »".
        if (type == typeof(string)) return $"« {SnakeCase(name ?? "valeur")} »";
        return Build(type, depth + 1);
    }

    private static object List(Type item_type, string? name, int depth) {
        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item_type))!;
        for (var index = 0; index < Rows; index++) list.Add(Value(item_type, name, depth));
        return list;
    }

    private static Type? Collection(Type type) {
        if (type.IsArray) return type.GetElementType();
        if (type == typeof(string) || !type.IsGenericType) return null;
        // Any generic enumerable reports its first generic argument, so a Dictionary<K,V> gives K.
        return typeof(IEnumerable).IsAssignableFrom(type) ? type.GetGenericArguments().FirstOrDefault() : null;
    }

    /// <summary>
    /// Each uppercase letter after the first gets an underscore, so "TotalHT" becomes "total_h_t".
    /// </summary>
    public static string SnakeCase(string name) {
        var builder = new StringBuilder(name.Length + 4);
        for (var index = 0; index < name.Length; index++) {
            if (char.IsUpper(name[index]) && index > 0) builder.Append('_');
            builder.Append(char.ToLowerInvariant(name[index]));
        }
        return builder.ToString();
    }

    /// <summary>
    /// The placeholders a template is written against, as the renderer will expect them.
    /// </summary>
    public static IReadOnlyList<string> Tokens(Type type) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(property => property.GetIndexParameters().Length == 0)
            .Select(property => SnakeCase(property.Name))
            .Order()
            .ToList();
}
