using System.Collections.Generic;

namespace CytaVex.Print.Documents;

/// <summary>One unit chip in the sales-plan grid.</summary>
/// <param name="Name">The unit name, shown on the chip.</param>
/// <param name="Caption">The caption under the name.</param>
/// <param name="StatusKey">The status key, or empty.</param>
public sealed record PlanUnit(string Name, string Caption, string StatusKey);

/// <summary>One cell of a floor row with its units.</summary>
public sealed record PlanCell(IReadOnlyList<PlanUnit> Units);

/// <summary>One floor row with its cells.</summary>
public sealed record PlanRow(string Floor, IReadOnlyList<PlanCell> Cells);

/// <summary>One block with its counts of available, booked and sold units.</summary>
public sealed record PlanBloc(string Name, int Available, int Booked, int Sold);
