/*
 * Internal key for the telecoil AGC record-data action, usable only within this assembly.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TelecoilAGC
{
    internal static class TelecoilAgcRecordDataActionIds
    {
        internal static readonly string Action = @"TelecoilAgcRecordDataAction";
    }
}
