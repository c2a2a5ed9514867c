namespace CytaVex.Lists;

/// <summary>
/// A list's chosen sort: the column key and its direction.
/// </summary>
public sealed record ListSort(string Key, bool IsDescending);
