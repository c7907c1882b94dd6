 
/*
 * Action kinds with explicit, non-consecutive numbers; not a flags enum, so values don't combine.
 */
namespace NOMBA.DataModel
{
    public enum ActionType
    {
        None = 0,
        Added = 1,
        Removed = 2,
        Modified = 3,
        Read = 7,
        Moved = 10,
        Copied=20,        
        Sent=21,
        Accessed=666
    }
}
