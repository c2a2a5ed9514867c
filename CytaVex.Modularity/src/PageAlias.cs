using System;

namespace CytaVex.Modularity;

/// <summary>
/// Mappt ein Portal-Child-ViewModel auf sein Page-ViewModel — für "aktuelle Seite als Kontext" (ChatPanel-Lesen)
/// und Jump-to-Page (Breadcrumb-Zurück-Navigation). Ein Child gehört genau zur Page, die es ablöst.
/// </summary>
public sealed record PageAlias(Type ChildViewModelType, Type PageViewModelType);
