/*
 * Holds the string key for the comms unlock action, with the separate UnlockKey key beside it.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
    public static class CommsUnlockActionIds
    {
        public static readonly string Action = @"CommsUnlockAction";

        public static readonly string UnlockKey = @"UnlockKey";
    }
}
