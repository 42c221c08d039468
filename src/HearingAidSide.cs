/*
 * Names the side a hearing aid is for: left or right.
 */
namespace TorreVik.Eulear.EulearApi
{
    public enum HearingAidSide
    {
        Left, Right
    }
}
