/*
 * Converts a CAS property module to a packed record-data stream and back. GetRecordData gathers
 * the module's values into a byte list section by section, then packs each byte as an 8-bit value
 * into items of NumberOfBitsInRecordDataItem bits; SetFromRecordData unpacks the same stream and
 * writes the values back into the module. Writer and reader walk the sections in the same order
 * and skip optional sections by checks on the module, so byte positions line up only when both
 * sides agree on which sections are present. Signed or fractional values are stored as single
 * bytes through fixed offsets or scale factors, and 16-bit frequencies as low byte then high byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.PropertyItems.RecordDataFormatters
{
	internal class CasRecordDataV2Formatter : CasRecordDataFormatter
	{
		/// <summary>
		/// Written as the third header byte; the reader throws when that byte differs.
		/// </summary>
		private const int TableId = 1;
		private readonly VariableBitValuePackerFactory bitPackerFactory;

		/// <summary>
		/// The cast of casModule to PropertyGroup throws InvalidCastException for any other
		/// PropertyItem type, so only a group can be passed.
		/// </summary>
		public CasRecordDataV2Formatter(PropertyItem casModule, FftBins fftBins, int numberOfBitsInRecordDataItem, VariableBitValuePackerFactory bitPackerFactory) : base(casModule)
		{
			FftBins = fftBins;
			NumberOfBitsInRecordDataItem = numberOfBitsInRecordDataItem;
			CasPropertiesInterpreter = new CasPropertiesInterpreter((PropertyGroup) casModule);
			this.bitPackerFactory = bitPackerFactory;
		}

		private FftBins FftBins { get; set; }
		private int NumberOfBitsInRecordDataItem { get; set; }
		private CasPropertiesInterpreter CasPropertiesInterpreter { get; set; }

		/// <summary>
		/// The packer regroups the 8-bit values into items of NumberOfBitsInRecordDataItem bits, so
		/// an item need not hold exactly one byte.
		/// </summary>
		public override IEnumerable<int> GetRecordData()
		{
			var packer = bitPackerFactory.GetPacker(true);

			foreach (byte value in CreateGetRecordDataBytes())
				packer.AddValue(value, 8);

			return packer.GetPackedData(NumberOfBitsInRecordDataItem);
		}

		/// <summary>
		/// The section order here is the stream layout and must match the order in
		/// SetFromRecordData; moving one call shifts every later byte.
		/// </summary>
		private IEnumerable<byte> CreateGetRecordDataBytes()
		{
			var bytes = new List<byte>();

			AddCommonPropertiesTo(bytes);
			AddMinGainPropertiesTo(bytes);
			AddAdaptivePropertiesTo(bytes);
			AddChannelPropertiesTo(bytes);
			AddLoudnessPropertiesTo(bytes);
			AddWapNoiseThresholdsTo(bytes);

			return bytes;
		}

		/// <summary>
		/// The header is the target-frequency count, the version byte and TableId, followed by each
		/// frequency as two bytes, low byte first: 1500 Hz becomes 0xDC then 0x05. The count is
		/// cast to byte, so more than 255 frequencies would wrap, and the reader builds its
		/// frequency list from these bytes.
		/// </summary>
		private void AddCommonPropertiesTo(ICollection<byte> bytes)
		{
			var maximumGainsFrequencies = CasPropertiesInterpreter.GetMaxGainPoints_dB()
				.Select(p => (int) p.X)
				.ToList();
			bytes.Add((byte) maximumGainsFrequencies.Count);
			bytes.Add(GetRecordDataVersion());
			bytes.Add(TableId);
			foreach (var frequency in maximumGainsFrequencies)
			{
				bytes.Add((byte)(frequency & 0xFF));
				bytes.Add((byte)((frequency & 0xFF00) >> 8));
			}

			// Each point list adds one byte per point, in the order SetCommonPropertiesFrom reads
			// them; gains go through the same byte cast, so a gain of -6 lands as 250 and is
			// recovered by the reader's signed path.
			AddYValuesAsBytesTo(bytes, CasPropertyItemIds.MaximumOutputLimits_dBSPL);
			AddYValuesAsBytesTo(bytes, CasPropertyItemIds.ComfortTargets_dBSPL);
			AddYValuesAsBytesTo(bytes, CasPropertyItemIds.AudibilityTargets_dBSPL);
			AddYValuesAsBytesTo(bytes, CasPropertyItemIds.MaximumGains_dB);
			var flatMolEnabled = CasModule[CasPropertyItemIds.FlatMolEnabled].AsBoolOrFalseIfNull();
			var flatGainEnabled = CasModule[CasPropertyItemIds.FlatGainEnabled].AsBoolOrFalseIfNull();
			var molsEnabled = CasModule[CasPropertyItemIds.MolsEnabled].AsBoolOrTrueIfNull();
			var fixedGainEnabled = CasModule[CasPropertyItemIds.FixedGainEnabled].AsBoolOrFalseIfNull();
			// Bit 3 is flat MOL, bit 2 flat gain, bit 1 is set when MOLs are disabled (inverted,
			// so a missing MolsEnabled counts as enabled and leaves the bit clear), and bit 0 is
			// fixed gain. Example: only fixed gain on gives 0b0001 = 1.
			int enabledByte = (flatMolEnabled ? 1 : 0) << 3 |
			                  (flatGainEnabled ? 1 : 0) << 2 |
			                  (molsEnabled ? 0 : 1) << 1 |
			                  (fixedGainEnabled ? 1 : 0);
			bytes.Add((byte)enabledByte);
			AddNumericAsByteTo(bytes, CasPropertyItemIds.ComfortPercentile);
			AddNumericAsByteTo(bytes, CasPropertyItemIds.ComfortSlewRate_dB_per_s);
			AddNumericAsByteTo(bytes, CasPropertyItemIds.AudibilityPercentile);
			AddNumericAsByteTo(bytes, CasPropertyItemIds.AudibilitySlewRate_dB_per_s);
			AddNumericAsByteTo(bytes, CasPropertyItemIds.GainSlewUp_dB_per_s);
			AddNumericAsByteTo(bytes, CasPropertyItemIds.GainSlewDown_dB_per_s);
			// A null reference frequency is written as 1000 Hz, that is 0xE8 then 0x03.
			int flatGainReferenceFrequency = (int)(CasModule[CasPropertyItemIds.FlatGainReferenceFrequency_Hz].GetOptionalDecimal() ?? 1000);
			bytes.Add((byte)(flatGainReferenceFrequency & 0xFF));
			bytes.Add((byte)((flatGainReferenceFrequency & 0xFF00) >> 8));
			int flatMolReferenceFrequency = (int)(CasModule[CasPropertyItemIds.FlatMolReferenceFrequency_Hz].GetOptionalDecimal() ?? 1000);
			bytes.Add((byte)(flatMolReferenceFrequency & 0xFF));
			bytes.Add((byte)((flatMolReferenceFrequency & 0xFF00) >> 8));
		}

		/// <summary>
		/// The version is 1 when the WAP noise threshold item has a value, else 0; the reader skips
		/// this byte and decides on the WAP section by itself.
		/// </summary>
		private byte GetRecordDataVersion()
		{
			return CasModule[CasPropertyItemIds.WapNoiseLevelThresholdsByChannelEndFrequencyHz_dBSPL].IsNull() ? (byte) 0 : (byte) 1;
		}

		private void AddYValuesAsBytesTo(ICollection<byte> bytes, string pointsPropertyItemId, decimal delta = 0)
		{
			AddYValuesAsBytesTo(bytes, CasModule[pointsPropertyItemId].AsPoints().Value, delta);
		}

		private static void AddYValuesAsBytesTo(ICollection<byte> bytes, IEnumerable<Point2D> points, decimal delta = 0)
		{
			bytes.AddRange(YValuesAsBytes(points, delta));
		}

		private static IEnumerable<byte> YValuesAsBytes(IEnumerable<Point2D> points, decimal delta)
		{
			// Y plus delta is truncated toward zero and then only its low 8 bits are kept, so 12.9
			// becomes 12 and -1 becomes 255.
			return points.Select(p => (byte) (int) (p.Y + delta));
		}

		private void AddNumericAsByteTo(ICollection<byte> bytes, string propertyItemId, decimal delta = 0, decimal multiplier = 1)
		{
			bytes.Add(GetByteForNumeric(propertyItemId, delta, multiplier));
		}

		/// <summary>
		/// The value is multiplied, offset, truncated and cut to 8 bits; loudness slews use
		/// multiplier 10, so 2.5 dB/s is written as 25 and read back as 25 / 10 = 2.5.
		/// </summary>
		private byte GetByteForNumeric(string propertyItemId, decimal delta, decimal multiplier)
		{
			return (byte)(int)(CasModule[propertyItemId].GetDecimal() * multiplier + delta);
		}

		/// <summary>
		/// Present only when the module has a MinGainEnabled child; SetMinGainPropertiesFrom uses
		/// the same test, which keeps both sides aligned.
		/// </summary>
		private void AddMinGainPropertiesTo(ICollection<byte> bytes)
		{
			if (!HasMinGainProperties())
				return;

			AddYValuesAsBytesTo(bytes, CasPropertyItemIds.MinGains_dB);
			AddBoolAsByteTo(bytes, CasPropertyItemIds.MinGainEnabled);
		}

		private bool HasMinGainProperties()
		{
			return CasModule.HasChildPropertyItem(CasPropertyItemIds.MinGainEnabled);
		}

		private void AddBoolAsByteTo(ICollection<byte> bytes, string propertyItemId)
		{
			bytes.Add(CasModule[propertyItemId].AsBool() ? (byte)1 : (byte)0);
		}

		private void AddAdaptivePropertiesTo(ICollection<byte> bytes)
		{
			if (!HasAdaptiveProperties())
				return;

			// Deltas are shifted by +20 so values from -20 upward fit an unsigned byte; -3 dB is
			// written as 17 and the reader subtracts 20 again.
			AddYValuesAsBytesTo(bytes, CasPropertyItemIds.AudibilityTargetDeltas_dB, 20);
			AddYValuesAsBytesTo(bytes, CasPropertyItemIds.ComfortTargetDeltas_dB, 20);
			AddYValuesAsBytesTo(bytes, CasPropertyItemIds.MaximumOutputLimitDeltas_dB, 20);
			AddYValuesAsBytesTo(bytes, CasPropertyItemIds.MaximumGainDeltas_dB, 20);
			// The SNR threshold is offset by 15: -5 dB is stored as 10 and read back as 10 - 15 =
			// -5.
			AddNumericAsByteTo(bytes, CasPropertyItemIds.SnrThreshold_dB, 15);
			AddNumericAsByteTo(bytes, CasPropertyItemIds.AdaptionTime_s);
			AddBoolAsByteTo(bytes, CasPropertyItemIds.AdaptiveEnabled);
		}

		private bool HasAdaptiveProperties()
		{
			return CasModule.HasChildPropertyItem(CasPropertyItemIds.AdaptiveEnabled);
		}

		private void AddChannelPropertiesTo(ICollection<byte> bytes)
		{
			if (!HasChannelProperties())
				return;

			// One count byte, then one start-bin byte per active channel as returned by the
			// interpreter.
			AddNumericAsByteTo(bytes, CasPropertyItemIds.NumberOfActiveChannels);
			var startBins = CasPropertiesInterpreter.GetActiveChannelStartBins()
				.Select(startBin => (byte) startBin);
			bytes.AddRange(startBins);
		}

		private bool HasChannelProperties()
		{
			return CasPropertiesInterpreter.HasChannels;
		}

		/// <summary>
		/// The threshold is derived by the interpreter from the FFT bin count; a null result leaves
		/// the whole section, both slew rates included, out of the stream.
		/// </summary>
		private void AddLoudnessPropertiesTo(ICollection<byte> bytes)
		{
			int? threshold = CasPropertiesInterpreter.GetLoudDetectThresholdNumberOfChannels(FftBins.NumberOfBins);
			if (threshold == null)
				return;

			bytes.Add((byte) threshold.Value);
			AddNumericAsByteTo(bytes, CasPropertyItemIds.LoudDetectSlewUp_dB_per_s, 0, 10);
			AddNumericAsByteTo(bytes, CasPropertyItemIds.LoudDetectSlewDown_dB_per_s, 0, 10);
		}

		/// <summary>
		/// Writes the bin count, then the thresholds remapped onto the bin end frequencies and
		/// rounded with StandardRound to one byte each, giving one threshold per FFT bin.
		/// </summary>
		private void AddWapNoiseThresholdsTo(ICollection<byte> bytes)
		{
			var thresholds = CasPropertiesInterpreter.GetWapNoiseThresholdsByChannelEndFrequencyHzOrNull_dBSPL();
			if (thresholds == null)
				return;

			bytes.Add((byte)FftBins.NumberOfBins);
			var byteThresholds = ChannelRemapper.RemapDecibelPowersForEndFrequencies(thresholds, FftBins.GetBinEndFrequenciesHz())
				.Select(t => (byte) CommonMath.StandardRound((double) t));
			bytes.AddRange(byteThresholds);
		}

		/// <summary>
		/// Every Set*From call consumes bytes from this one unpacker, so their order must stay in
		/// step with the writer.
		/// </summary>
		public override void SetFromRecordData(IEnumerable<int> recordData)
		{
			var unpacker = bitPackerFactory.GetUnpacker(recordData, NumberOfBitsInRecordDataItem, true);
			// GetTargetFrequenciesFrom is a lazy iterator; ToList forces the header and frequency
			// bytes to be read now, before any later section takes bytes from the same unpacker,
			// and raises any TableId exception here.
			List<int> frequencies = GetTargetFrequenciesFrom(unpacker).ToList();

			SetCommonPropertiesFrom(unpacker, frequencies);
			SetMinGainPropertiesFrom(unpacker, frequencies);
			SetAdaptivePropertiesFrom(unpacker, frequencies);
			SetChannelPropertiesFrom(unpacker);
			SetLoudnessPropertiesFrom(unpacker);
			SetWapNoiseThresholdsFrom(unpacker);
		}

		private static IEnumerable<int> GetTargetFrequenciesFrom(IVariableBitValuesUnpacker unpacker)
		{
			byte targetFrequencyCount = GetNextByte(unpacker);

			// The version byte is read only to step past it.
			GetNextByte(unpacker); // recordDataVersion
			if (GetNextByte(unpacker) != TableId)
				throw new ArgumentException("Invalid CAS RecordData when setting from FittingTable. Value of TableId not as expected");

			for (int i = 0; i < targetFrequencyCount; i++)
			{
				// C# evaluates the left call first, so the first byte read is the low byte,
				// matching the writer.
				yield return GetNextByte(unpacker) | (GetNextByte(unpacker) << 8);
			}
		}

		private static byte GetNextByte(IVariableBitValuesUnpacker unpacker)
		{
			return (byte)unpacker.RetrieveBitsAsValue(8);
		}

		/// <summary>
		/// Used for lists written from possibly negative values (maximum and minimum gains), so a
		/// stored byte such as 250 can come back as a negative number.
		/// </summary>
		private static sbyte GetNextSignedByte(IVariableBitValuesUnpacker unpacker)
		{
			return (sbyte)unpacker.RetrieveBitsAsSignedValue(8);
		}

		private void SetCommonPropertiesFrom(IVariableBitValuesUnpacker unpacker, IList<int> targetFrequencies)
		{
			SetUnsignedPointsFrom(unpacker, CasPropertyItemIds.MaximumOutputLimits_dBSPL, targetFrequencies);
			SetUnsignedPointsFrom(unpacker, CasPropertyItemIds.ComfortTargets_dBSPL, targetFrequencies);
			SetUnsignedPointsFrom(unpacker, CasPropertyItemIds.AudibilityTargets_dBSPL, targetFrequencies);
			SetSignedPointsFrom(unpacker, CasPropertyItemIds.MaximumGains_dB, targetFrequencies);
			// Bits are decoded as the writer set them; MolsEnabled is true when bit 1 is clear.
			long enabledByte = GetNextByte(unpacker);

			SetBool(CasPropertyItemIds.FlatMolEnabled, enabledByte.BitsAreSet(0b1000));
			SetBool(CasPropertyItemIds.FlatGainEnabled, enabledByte.BitsAreSet(0b0100));
			SetBool(CasPropertyItemIds.MolsEnabled, !enabledByte.BitsAreSet(0b0010));
			SetBool(CasPropertyItemIds.FixedGainEnabled, enabledByte.BitsAreSet(0b0001));
			SetDecimal(CasPropertyItemIds.ComfortPercentile, GetNextByte(unpacker));
			SetDecimal(CasPropertyItemIds.ComfortSlewRate_dB_per_s, GetNextByte(unpacker));
			SetDecimal(CasPropertyItemIds.AudibilityPercentile, GetNextByte(unpacker));
			SetDecimal(CasPropertyItemIds.AudibilitySlewRate_dB_per_s, GetNextByte(unpacker));
			SetDecimal(CasPropertyItemIds.GainSlewUp_dB_per_s, GetNextByte(unpacker));
			SetDecimal(CasPropertyItemIds.GainSlewDown_dB_per_s, GetNextByte(unpacker));
			SetDecimal(CasPropertyItemIds.FlatGainReferenceFrequency_Hz, GetReferenceFrequencyFrom(unpacker));
			SetDecimal(CasPropertyItemIds.FlatMolReferenceFrequency_Hz, GetReferenceFrequencyFrom(unpacker));
		}

		private void SetDecimal(string propertyItemId, decimal value)
		{
			CasModule[propertyItemId].SafeSetDecimal(value);
		}

		private void SetBool(string propertyItemId, bool value)
		{
			CasModule[propertyItemId].SafeSetBool(value);
		}

		private void SetUnsignedPointsFrom(IVariableBitValuesUnpacker unpacker, string propertyItemId, IList<int> frequencies, decimal delta = 0)
		{
			SetPointsFrom(() => GetNextByte(unpacker), propertyItemId, frequencies, delta);
		}

		private void SetSignedPointsFrom(IVariableBitValuesUnpacker unpacker, string propertyItemId, IList<int> frequencies, decimal delta = 0)
		{
			SetPointsFrom(() => GetNextSignedByte(unpacker), propertyItemId, frequencies, delta);
		}

		/// <summary>
		/// Points are overwritten in place by index, X from the header frequencies and Y from the
		/// next byte plus delta; the collection is not resized here, so it has to already hold at
		/// least frequencies.Count points.
		/// </summary>
		private void SetPointsFrom(Func<int> getNextValue, string propertyItemId, IList<int> frequencies, decimal delta)
		{
			PointCollection points = CasModule[propertyItemId].AsPoints().Value;

			for (int i = 0; i < frequencies.Count; i++)
			{
				points[i].X = (decimal) frequencies[i];
				points[i].Y = getNextValue() + delta;
			}
		}

		private static int GetReferenceFrequencyFrom(IVariableBitValuesUnpacker unpacker)
		{
			return GetNextByte(unpacker) | (GetNextByte(unpacker) << 8);
		}

		private void SetMinGainPropertiesFrom(IVariableBitValuesUnpacker unpacker, IList<int> targetFrequencies)
		{
			if (!HasMinGainProperties())
				return;

			SetSignedPointsFrom(unpacker, CasPropertyItemIds.MinGains_dB, targetFrequencies);
			CasModule[CasPropertyItemIds.MinGainEnabled].SafeSetBool(GetNextByte(unpacker) != 0);
		}

		private void SetAdaptivePropertiesFrom(IVariableBitValuesUnpacker unpacker, IList<int> targetFrequencies)
		{
			if (!HasAdaptiveProperties())
				return;

			SetUnsignedPointsFrom(unpacker, CasPropertyItemIds.AudibilityTargetDeltas_dB, targetFrequencies, -20);
			SetUnsignedPointsFrom(unpacker, CasPropertyItemIds.ComfortTargetDeltas_dB, targetFrequencies, -20);
			SetUnsignedPointsFrom(unpacker, CasPropertyItemIds.MaximumOutputLimitDeltas_dB, targetFrequencies, -20);
			SetUnsignedPointsFrom(unpacker, CasPropertyItemIds.MaximumGainDeltas_dB, targetFrequencies, -20);
			CasModule[CasPropertyItemIds.SnrThreshold_dB].SafeSetDecimal(GetNextByte(unpacker) - 15);
			CasModule[CasPropertyItemIds.AdaptionTime_s].SafeSetDecimal(GetNextByte(unpacker));
			CasModule[CasPropertyItemIds.AdaptiveEnabled].SafeSetBool(GetNextByte(unpacker) != 0);
		}

		private void SetChannelPropertiesFrom(IVariableBitValuesUnpacker unpacker)
		{
			if (!HasChannelProperties())
				return;

			// The count is stored before the start-bin items are fetched, so the interpreter is
			// asked for those items after the new count is in place.
			byte activeChannelCount = GetNextByte(unpacker);
			SetDecimal(CasPropertyItemIds.NumberOfActiveChannels, activeChannelCount);

			foreach (var item in CasPropertiesInterpreter.GetActiveChannelStartBinItems())
				// Only active channels are serialized.
				item.SetDecimal(GetNextByte(unpacker));
		}

		private void SetLoudnessPropertiesFrom(IVariableBitValuesUnpacker unpacker)
		{
			if (!CasPropertiesInterpreter.HasLoudDetectProperties)
				return;
			// A threshold above the bin count disables loud detection and leaves the stored
			// threshold unchanged; with 16 bins, 20 disables it and 16 keeps it enabled. The two
			// slew bytes are read either way.
			byte threshold = GetNextByte(unpacker);
			bool threeshIsValid = threshold <= FftBins.NumberOfBins;
			CasPropertiesInterpreter.SetLoudDetectEnabled(threeshIsValid);
			if (threeshIsValid)
				CasPropertiesInterpreter.SetLoudDetectThresholdNumberOfChannels(threshold, FftBins.NumberOfBins);

			SetDecimal(CasPropertyItemIds.LoudDetectSlewUp_dB_per_s, GetNextByte(unpacker) / 10m);
			SetDecimal(CasPropertyItemIds.LoudDetectSlewDown_dB_per_s, GetNextByte(unpacker) / 10m);
		}

		private void SetWapNoiseThresholdsFrom(IVariableBitValuesUnpacker unpacker)
		{
			PointCollection thresholds = CasPropertiesInterpreter.GetWapNoiseThresholdsByChannelEndFrequencyHzOrNull_dBSPL();
			if (thresholds == null)
				return;

			// The count must equal the current FFT bin count or the read stops with
			// InvalidOperationException; on a match the list is rebuilt with one point per bin at
			// that bin's end frequency.
			byte numberOfThresholds = GetNextByte(unpacker);
			if (numberOfThresholds != FftBins.NumberOfBins)
				throw new InvalidOperationException("SetRecordData - invalid number of wap noise thresholds (" + numberOfThresholds + "). Expected " + FftBins.NumberOfBins);

			thresholds.Clear();
			for (var i = 0; i < numberOfThresholds; i++)
				thresholds.Add(new Point2D(FftBins.GetEndFrequencyForBin(i), GetNextByte(unpacker)));
		}
	}
}
