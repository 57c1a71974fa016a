/*
 * Sound ids FootStep, Impact, Fall and Breathing, valued 1 to 4.
 */
namespace TaskForce
{
    public enum ESoundId
    {
        FootStep = 1,
        Impact,
        Fall,
        Breathing
    }
}
