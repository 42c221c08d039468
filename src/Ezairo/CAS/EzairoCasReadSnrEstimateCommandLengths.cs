namespace TorreVik.Eulear.EulearApi.Ezairo.CAS
{
    /// <summary>
    /// The SNR estimate read returns two blocks of one 18-bit field per bin, each block padded by
    /// 12 bits to 8 whole 24-bit words (10 x 18 + 12 = 192 bits), so 16 words in all.
    /// </summary>
    internal enum EzairoCasReadSnrEstimateCommandLengths
    {
        Bins = 10,
        SnrEstWordOut = 16,
    }
}
