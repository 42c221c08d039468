/*
 * Holds DorravelManufacturerId, the single integer constant of this namespace.
 */
namespace TorreVik.Eulear.EulearApi.DORRAVEL
{
    internal static class DorravelConstants
    {
        public const int DorravelManufacturerId = 3002;
    }
}
