namespace CytaVex.Hr;

public enum EmployeeContractKind
{
    Permanent = 0,
    FixedTerm = 1,
    Trial = 2,
    Fixed = FixedTerm,
}
