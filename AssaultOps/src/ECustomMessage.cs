/*
 * Custom message code. PlayerFrozen has the value 1000.
 */
namespace TaskForce
{
    public enum ECustomMessage
    {
        PlayerFrozen = 1000
    }
}
