/*
 * State of a framework contract; Open shares Active's value 0, and Closed is 1.
 */
namespace CytaVex.Purchases;

public enum FrameworkContractStatus
{
    Active = 0,
    Closed = 1,
    Open = Active,
}
