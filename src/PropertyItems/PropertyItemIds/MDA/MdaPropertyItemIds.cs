/*
 * Holds the string keys for the MDA module and its MdaData item.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA
{
    public static class MdaPropertyItemIds
    {
        public static readonly string MdaModule = @"MdaModule";
        public static readonly string MdaData = @"MdaData";
    }
}
