/*
 * Action name strings for disabling and enabling the keylock, nested so each reads as
 * KeylockActionIds.Disable.Action or KeylockActionIds.Enable.Action.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
    public static class KeylockActionIds
    {
        public static class Disable
        {
            public static readonly string Action = "DisableKeylockAction";
        }
        public static class Enable
        {
            public static readonly string Action = "EnableKeylockAction";
        }
    }
}
