/*
 * Three action kinds; Default is 0, so a new field holds it.
 */
namespace Interfaces.VelroTia.Enums
{
    public enum BnkContextActionType
    {
        Default,
        SaveTemplates,
        SendCheckToEmail
    }
}
