/*
 * Enumerates user types. Parent is an alias sharing MCAS's underlying value, so the two compare
 * equal.
 */
namespace Framework.WebServices.Enums
{
    public enum UserType
    {
        MIS,
        MCAS,
        VLE,
        Parent = MCAS
    }
}
