namespace TorreVik.Eulear.EulearApi.Ezairo.WNR
{
    /// <summary>
    /// Input mode ids reported by the framework's GetInputModeIdAction; the dual-mic module
    /// registers id 4.
    /// </summary>
    internal enum FrameworkInputMode
    {
        DUAL_MIC = 4,
    }
}
