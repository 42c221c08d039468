/*
 * Flag values that can be combined: 0x1 for basic support and 0x2 for mic delay support.
 */
using System;

namespace TorreVik.Eulear.EulearApi.Ezairo.MCADM
{
    [Flags]
    internal enum MCADMSupport
    {
        BasicSupport   = 0x1,
        MicDelaySupported = 0x2
    }
}
