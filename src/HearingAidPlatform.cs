/*
 * Lists the three hearing aid platforms this API names: Ezairo, Wolverine and Voyageur.
 */
namespace TorreVik.Eulear.EulearApi
{
    public enum HearingAidPlatform
    {
        Ezairo, Wolverine, Voyageur
    }
}
