/*
 * Declares the scenario enumeration, which has a single member, StudentLife.
 */
namespace Assets.Resources.Scripts.Sources
{
    public enum EScenario
    {
        StudentLife,
    }
}
