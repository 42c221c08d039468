/*
 * Internal key for the telecoil AGC submit action, usable only within this assembly.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TelecoilAGC
{
    internal static class TelecoilAgcSubmitActionIds
    {
        internal static readonly string Action = @"TelecoilAgcSubmitAction";
    }
}
