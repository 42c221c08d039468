/*
 * Maps each noise generator filter response choice to a fixed set of five decimal coefficients:
 * B0, B1, B2, A1 and A2. The nested FilterTaps class holds one set, and the static dictionary
 * holds one preset for each mapped choice. GetFilterTapsForChoice is the only way to reach the
 * presets: it looks the choice up and either returns that preset or throws. The table is built
 * once, when the static class is first used, and nothing in the class replaces its entries
 * afterwards.
 */
using System;
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

namespace TorreVik.Eulear.EulearApi.Ezairo.NoiseGenerator
{
    /// <summary>
    /// Static with no instance state, so every caller in the assembly shares the same presets; the
    /// dictionary is private and is read only through GetFilterTapsForChoice.
    /// </summary>
    internal static class EzairoNoiseGeneratorFilterTapsPresets
    {
        /// <summary>
        /// Returns the stored FilterTaps instance itself, so two calls with the same choice get the
        /// same object; callers cannot alter it because its properties can only be set in the
        /// constructor. For example, Flat yields B0 = 1.0000 and 0.0000 for the other four values.
        /// </summary>
        public static FilterTaps GetFilterTapsForChoice(NoiseGeneratorFilterResponseChoice filterResponseChoice)
        {
            // Membership is checked first so that a choice with no preset surfaces as an
            // InvalidOperationException naming the choice, rather than the dictionary's own
            // KeyNotFoundException; on success the key is therefore looked up twice.
            if (!FilterResponseToFilterTapsMap.ContainsKey(filterResponseChoice))
            {
                throw new InvalidOperationException("No FilterTaps defined for " + filterResponseChoice);
            }
            return FilterResponseToFilterTapsMap[filterResponseChoice];
        }

        /// <summary>
        /// One coefficient set that cannot change after construction: the constructor copies its
        /// five arguments into the properties in the same order, and the private setters stop
        /// callers from changing a shared preset after lookup.
        /// </summary>
        public class FilterTaps
        {
            public FilterTaps(decimal b0, decimal b1, decimal b2, decimal a1, decimal a2)
            {
                B0 = b0;
                B1 = b1;
                B2 = b2;
                A1 = a1;
                A2 = a2;
            }

            public decimal B0 { get; private set; }
            public decimal B1 { get; private set; }
            public decimal B2 { get; private set; }
            public decimal A1 { get; private set; }
            public decimal A2 { get; private set; }
        }

        /// <summary>
        /// The collection initializer calls Add for each pair, so a repeated choice would throw
        /// while the static type initializes and make every lookup fail. In the rows as written,
        /// LowCutoff entries have B2 equal to B0 and B1 close to -2 × B0 (0.9726, -1.9452, 0.9726).
        /// HighCutoff entries have B1 close to +2 × B0. Band entries have B1 of 0 and B2 of -B0,
        /// and rows of the same width share B0 and A2. HighCutoff2000Hz and HighCutoff3000Hz reuse
        /// the A1 and A2 of LowCutoff2000Hz and LowCutoff3000Hz.
        /// </summary>
        private static readonly Dictionary<NoiseGeneratorFilterResponseChoice, FilterTaps>
            FilterResponseToFilterTapsMap =
                new Dictionary<NoiseGeneratorFilterResponseChoice, FilterTaps>{
                    {
                       NoiseGeneratorFilterResponseChoice.Flat, new FilterTaps(1.0000M, 0.0000M, 0.0000M, 0.0000M, 0.0000M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.LowCutoff100Hz, new FilterTaps(0.9726M, -1.9452M, 0.9726M, -1.9445M, 0.9460M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.LowCutoff125Hz, new FilterTaps(0.9659M, -1.9318M, 0.9659M, -1.9306M, 0.9329M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.LowCutoff250Hz, new FilterTaps(0.9329M, -1.8659M, 0.9329M, -1.8614M, 0.8704M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.LowCutoff500Hz, new FilterTaps(0.8703M, -1.7407M, 0.8703M, -1.7238M, 0.7575M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.LowCutoff750Hz, new FilterTaps(0.8118M, -1.6237M, 0.8118M, -1.5879M, 0.6594M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.LowCutoff1000Hz, new FilterTaps(0.7571M, -1.5142M, 0.7571M, -1.4542M, 0.5741M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.LowCutoff1500Hz, new FilterTaps(0.6575M, -1.3149M, 0.6575M, -1.1939M, 0.4359M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.LowCutoff2000Hz, new FilterTaps(0.5690M, -1.1381M, 0.5690M, -0.9428M, 0.3333M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.LowCutoff3000Hz, new FilterTaps(0.4182M, -0.8363M, 0.4182M, -0.4629M, 0.2097M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.HighCutoff2000Hz, new FilterTaps(0.0976M, 0.1953M, 0.0976M, -0.9428M, 0.3333M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.HighCutoff3000Hz, new FilterTaps(0.1867M, 0.3734M, 0.1867M, -0.4629M, 0.2097M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.HighCutoff4000Hz, new FilterTaps(0.2929M, 0.5858M, 0.2929M, 0.0000M, 0.1716M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.HighCutoff5000Hz, new FilterTaps(0.4182M, 0.8363M, 0.4182M, 0.4629M, 0.2097M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.HighCutoff6000Hz, new FilterTaps(0.5690M, 1.1381M, 0.5690M, 0.9428M, 0.3333M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.HighCutoff7000Hz, new FilterTaps(0.7571M, 1.5142M, 0.7571M, 1.4542M, 0.5741M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.Band1000HzWideCentre2000Hz, new FilterTaps(0.1659M, 0.0000M, -0.1659M, -1.2027M, 0.6682M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.Band1000HzWideCentre3000Hz, new FilterTaps(0.1659M, 0.0000M, -0.1659M, -0.6509M, 0.6682M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.Band1000HzWideCentre4000Hz, new FilterTaps(0.1659M, 0.0000M, -0.1659M, 0.0000M, 0.6682M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.Band1000HzWideCentre5000Hz, new FilterTaps(0.1659M, 0.0000M, -0.1659M, 0.6509M, 0.6682M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.Band2000HzWideCentre2000Hz, new FilterTaps(0.2929M, 0.0000M, -0.2929M, -1.0824M, 0.4142M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.Band2000HzWideCentre3000Hz, new FilterTaps(0.2929M, 0.0000M, -0.2929M, -0.5858M, 0.4142M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.Band2000HzWideCentre4000Hz, new FilterTaps(0.2929M, 0.0000M, -0.2929M, 0.0000M, 0.4142M)
                    },
                    {
                       NoiseGeneratorFilterResponseChoice.Band2000HzWideCentre5000Hz, new FilterTaps(0.2929M, 0.0000M, -0.2929M, 0.5858M, 0.4142M)
                    }
                };
    }
}
