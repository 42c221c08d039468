/*
 * Builds the AFS module's default property group in two forms, both under the AfsModule id.
 * CreateProperties returns the enable, low and high frequency, suppression time and mode items.
 * CreateVersion2Properties adds a phase-change threshold and a detection time in FFT windows. The
 * FftBins passed to the constructor supplies the sample rate for the high-frequency default and
 * the bin count for the two added defaults.
 */
using System;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.AFS;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemFactories
{
	internal class AfsPropertyItemFactory
	{
		public AfsPropertyItemFactory(FftBins fftBins)
		{
			FftBins = fftBins;
		}
		/// <summary>
		/// Set only by the constructor. CreateProperties reads just SampleRateHz from it, while the
		/// two version 2 items also read NumberOfBins.
		/// </summary>
		private FftBins FftBins { get; set; }


		public PropertyGroup CreateProperties()
		{
			PropertyItem[] properties =   {
				                              CreateEnabledProperty(),
				                              CreateLowFrequencyProperty(),
				                              CreateHighFrequencyProperty(),
				                              CreateSuppressionTimeProperty(),
				                              CreateModeProperty()
			                              };
			return new PropertyGroup( AfsPropertyItemIds.AfsModule, properties );
		}


		public PropertyGroup CreateVersion2Properties()
		{
			// Holds the same first five items as CreateProperties, in the same order, with the two
			// bin-count-dependent items added after them.
			PropertyItem[] properties =   {
											  CreateEnabledProperty(),
											  CreateLowFrequencyProperty(),
											  CreateHighFrequencyProperty(),
											  CreateSuppressionTimeProperty(),
											  CreateModeProperty(),
											  CreatePhaseChangeThresholdProperty(),
											  CreateDetectionTimeFftWindowsProperty()
										  };
			return new PropertyGroup(AfsPropertyItemIds.AfsModule, properties );
		}

		private static PropertyItem CreateEnabledProperty()
		{
			return StandardPropertyItemFactories.CreateBooleanItem(AfsPropertyItemIds.Enabled, false);
		}

		private static NumericPropertyItem CreateLowFrequencyProperty()
		{
			return StandardPropertyItemFactories.CreateNumericItem(AfsPropertyItemIds.LowFrequencyHz, GetDefaultLowFreqHz() );
		}

		/// <summary>
		/// The low-frequency item and the high-frequency derivation both use this value, so
		/// changing it moves both defaults.
		/// </summary>
		private static decimal GetDefaultLowFreqHz()
		{
			return 2500;
		}

		private NumericPropertyItem CreateHighFrequencyProperty()
		{
			return StandardPropertyItemFactories.CreateNumericItem(AfsPropertyItemIds.HighFrequencyHz, GetDefaultHighFreqHz() );
		}

		private decimal GetDefaultHighFreqHz()
		{
			// Adds a quarter of the sample rate to the low default and rounds to 0 decimal places.
			// For example, a sample rate of 16000 Hz gives 2500 + 4000 = 6500.
			return CommonMath.StandardRound( GetDefaultLowFreqHz() + FftBins.SampleRateHz / 4m, 0 );
		}

		private static NumericPropertyItem CreateSuppressionTimeProperty()
		{
			return StandardPropertyItemFactories.CreateNumericItem(AfsPropertyItemIds.SuppressionTime_s, 12m );
		}

		private static ChoicePropertyItem CreateModeProperty()
		{
			// Offers every AfsModeChoice, cast to the base Choice type, with Two selected by
			// default.
			return new ChoicePropertyItem(AfsPropertyItemIds.Mode, AfsModeChoice.AllChoices.Cast<Choice>(), AfsModeChoice.Two );
		}

		private NumericPropertyItem CreatePhaseChangeThresholdProperty()
		{
			return new NumericPropertyItem(AfsPropertyItemIds.PhaseChangeThreshold ) { Value = GetDefaultPhaseChangeThreshold() };
		}

		private int GetDefaultPhaseChangeThreshold()
		{
			// Only bin counts of 32, 64 and 128 are supported. Any other count throws, and the
			// message names the property id and the bin count.
			switch ( FftBins.NumberOfBins )
			{
				case 64:
					return 524288;
				case 32:
					return 1048576;
				case 128:
					return 131072;
				default:
					throw new InvalidOperationException( $"No default value defined for {AfsPropertyItemIds.PhaseChangeThreshold} for {FftBins.NumberOfBins} FFT bins" );
			}
		}

		private NumericPropertyItem CreateDetectionTimeFftWindowsProperty()
		{
			return new NumericPropertyItem( AfsPropertyItemIds.DetectionTimeFftWindows ) { Value = GetDefaultDetectionTimeFftWindows() };
		}

		private int GetDefaultDetectionTimeFftWindows()
		{
			switch ( FftBins.NumberOfBins )
			{
				case 64:
					return 5;
				case 32:
					return 10;
				case 128:
					return 4;
				default:
					throw new InvalidOperationException( $"No default value defined for {AfsPropertyItemIds.DetectionTimeFftWindows} for {FftBins.NumberOfBins} FFT bins" );
			}
		}

	}
}
