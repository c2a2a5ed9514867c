namespace CytaVex.Chantier;

/// <summary>A choice of the task list's status filter; a null value means every status.</summary>
public sealed record ConstructionTaskStatusOption(ConstructionTaskStatus? Value, string Label)
{
    public override string ToString() => Label;
}

/// <summary>A choice of the task list's assignee filter; a null value means every assignee.</summary>
public sealed record ConstructionAssigneeOption(long? Value, string Label)
{
    public override string ToString() => Label;
}
