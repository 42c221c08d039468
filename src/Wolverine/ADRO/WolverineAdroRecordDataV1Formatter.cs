/*
 * Converts an ADRO module's settings to and from a flat list of 26 ints that makes up the record
 * data. GetRecordData packs each four-curve array and the six slew values two to a word, then adds
 * a flag word and two frequencies. SetFromRecordData reads the same layout back in the same order.
 * It rebuilds each curve on the standard audiological frequencies. Curves other than maximum
 * gains, and the slew values, are read back as unsigned bytes (0..255); maximum gains are read
 * back as signed bytes (-128..127).
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.EulearApi.PropertyItems.RecordDataFormatters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Wolverine.ADRO
{
	internal class WolverineAdroRecordDataV1Formatter : CasRecordDataFormatter
	{

		public const int SamplingRate = 16000;

		/// <summary>
		/// Matches the layout SetFromRecordData reads: 4 curves of 5 words, 3 slew words, 1 flag
		/// word and 2 frequencies, 20+3+1+2 = 26.
		/// </summary>
		public const int RecordDataCount = 26;


		public WolverineAdroRecordDataV1Formatter(PropertyItem adroModule) : base(adroModule)
		{
		}


		public override IEnumerable<int> GetRecordData()
		{
			var recordData = new List<int>();

			var module = CasModule;

			// Only the Y values are stored, truncated to int; X is rebuilt from the standard
			// frequencies on read.
			var maxOutputLimits = module[CasPropertyItemIds.MaximumOutputLimits_dBSPL].AsPoints().Value.Select(p => (int)p.Y);
			recordData.AddRange(Compress(maxOutputLimits));

			var comfortTargets = module[CasPropertyItemIds.ComfortTargets_dBSPL].AsPoints().Value.Select(p => (int)p.Y);
			recordData.AddRange(Compress(comfortTargets));

			var audTargets = module[CasPropertyItemIds.AudibilityTargets_dBSPL].AsPoints().Value.Select(p => (int)p.Y);
			recordData.AddRange(Compress(audTargets));

			var maxGains = module[CasPropertyItemIds.MaximumGains_dB].AsPoints().Value.Select(p => (int)p.Y);
			recordData.AddRange(Compress(maxGains));

			// Six values compress to three words, matching the NextItems(3) on read.
			var slews = new int[]
			{
				(int)module[CasPropertyItemIds.ComfortSlewRate_dB_per_s].AsNumeric().Value,
				(int)module[CasPropertyItemIds.ComfortPercentile].AsNumeric().Value,
				(int)module[CasPropertyItemIds.AudibilitySlewRate_dB_per_s].AsNumeric().Value,
				(int)module[CasPropertyItemIds.AudibilityPercentile].AsNumeric().Value,
				(int)module[CasPropertyItemIds.GainSlewDown_dB_per_s].AsNumeric().Value,
				(int)module[CasPropertyItemIds.GainSlewUp_dB_per_s].AsNumeric().Value,
			};
			recordData.AddRange(Compress(slews));

			var flatMolEnabled = module[CasPropertyItemIds.FlatMolEnabled].AsChoice().Value.Equals(BooleanChoice.True);
			var flatGainEnabled = module[CasPropertyItemIds.FlatGainEnabled].AsChoice().Value.Equals(BooleanChoice.True);
			var molsEnabled = module[CasPropertyItemIds.MolsEnabled].AsChoice().Value.Equals(BooleanChoice.True);
			var fixedGainEnabled = module[CasPropertyItemIds.FixedGainEnabled].AsChoice().Value.Equals(BooleanChoice.True);

			// The 0x02 bit is inverted, so it is set when MOLs are disabled. For example, flat MOL
			// on, MOLs on and the rest off gives 0x08.
			int flags =
				(flatMolEnabled ? 0x08 : 0x00) |
				(flatGainEnabled ? 0x04 : 0x00) |
				(!molsEnabled ? 0x02 : 0x00) |
				(fixedGainEnabled ? 0x01 : 0x00);

			recordData.Add(flags);

			recordData.Add((int)module[CasPropertyItemIds.FlatGainReferenceFrequency_Hz].AsNumeric().Value);
			recordData.Add((int)module[CasPropertyItemIds.FlatMolReferenceFrequency_Hz].AsNumeric().Value);

			return recordData;
		}


		public override void SetFromRecordData(IEnumerable<int> recordData)
		{
			var list = recordData.ToList();

			// Checked before anything is written, so a wrong-length list leaves the module
			// unchanged.
			if (list.Count != RecordDataCount)
			{
				throw new ArgumentException($"Invalid Adro RecordData when setting from FittingTable. Length of RecordData not as expected");
			}

			// The helper hands out items in sequence, so the reads below must keep the same order
			// as GetRecordData writes.
			var helper = new ListHelper<int>(list);

			var freqs = StandardConstants.StandardAudiologicalFrequencies.ToArray();
			PropertyItem module = CasModule;

			var maxOutputs = UncompressAsUnsigned(helper.NextItems(5)).ToArray();
			var maxOutputPoints = module[CasPropertyItemIds.MaximumOutputLimits_dBSPL].AsPoints().Value;
			// Each loop sets as many points as there are standard frequencies. It overwrites both
			// X and Y of the existing points in place.
			for (int i = 0; i < freqs.Length; i++)
			{
				maxOutputPoints[i].X = freqs[i];
				maxOutputPoints[i].Y = maxOutputs[i];
			}

			var comfortTargets = UncompressAsUnsigned(helper.NextItems(5)).ToArray();
			var comfortTargetPoints = module[CasPropertyItemIds.ComfortTargets_dBSPL].AsPoints().Value;
			for (int i = 0; i < freqs.Length; i++)
			{
				comfortTargetPoints[i].X = freqs[i];
				comfortTargetPoints[i].Y = comfortTargets[i];
			}

			var audTargets = UncompressAsUnsigned(helper.NextItems(5)).ToArray();
			var audTargetPoints = module[CasPropertyItemIds.AudibilityTargets_dBSPL].AsPoints().Value;
			for (int i = 0; i < freqs.Length; i++)
			{
				audTargetPoints[i].X = freqs[i];
				audTargetPoints[i].Y = audTargets[i];
			}

			// Gains can be negative, so bytes are sign-extended here. For example, a word of
			// 0xFB3C gives 60 and -5.
			var maxGains = UncompressAsSigned(helper.NextItems(5)).ToArray();
			var maxGainPoints = module[CasPropertyItemIds.MaximumGains_dB].AsPoints().Value;
			for (int i = 0; i < freqs.Length; i++)
			{
				maxGainPoints[i].X = freqs[i];
				maxGainPoints[i].Y = maxGains[i];
			}

			var slewHelper = new ListHelper<int>(UncompressAsUnsigned(helper.NextItems(3)).ToList());

			module[CasPropertyItemIds.ComfortSlewRate_dB_per_s].AsNumeric().Value = slewHelper.NextItem();
			module[CasPropertyItemIds.ComfortPercentile].AsNumeric().Value = slewHelper.NextItem();
			module[CasPropertyItemIds.AudibilitySlewRate_dB_per_s].AsNumeric().Value = slewHelper.NextItem();
			module[CasPropertyItemIds.AudibilityPercentile].AsNumeric().Value = slewHelper.NextItem();
			module[CasPropertyItemIds.GainSlewDown_dB_per_s].AsNumeric().Value = slewHelper.NextItem();
			module[CasPropertyItemIds.GainSlewUp_dB_per_s].AsNumeric().Value = slewHelper.NextItem();

			var flags = helper.NextItem();

			module[CasPropertyItemIds.FlatMolEnabled].AsChoice().Value = BooleanChoice.FromBool((flags & 0x08) != 0);
			module[CasPropertyItemIds.FlatGainEnabled].AsChoice().Value = BooleanChoice.FromBool((flags & 0x04) != 0);
			// Inverse of the write side: a clear 0x02 bit means MOLs are enabled.
			module[CasPropertyItemIds.MolsEnabled].AsChoice().Value = BooleanChoice.FromBool((flags & 0x02) == 0);
			module[CasPropertyItemIds.FixedGainEnabled].AsChoice().Value = BooleanChoice.FromBool((flags & 0x01) != 0);

			module[CasPropertyItemIds.FlatGainReferenceFrequency_Hz].AsNumeric().Value = helper.NextItem();
			module[CasPropertyItemIds.FlatMolReferenceFrequency_Hz].AsNumeric().Value = helper.NextItem();
		}


		/// <summary>
		/// Packs pairs of values into one word, with the first value in the low byte. An odd count
		/// is padded with 0. For example, 60 and -5 give 0xFB3C. Only the low 8 bits of each value
		/// are kept.
		/// </summary>
		private static IEnumerable<int> Compress(IEnumerable<int> toCompress)
		{
			var list = toCompress.ToList();
			if (list.Count % 2 != 0)
			{
				list.Add(0);
			}

			var newList = new List<int>();

			for (int i = 0; i < list.Count; i += 2)
			{
				var lowerByte = list[i] & 0xff;
				var upperByte = list[i+1] & 0xff;

				newList.Add((upperByte << 8) | lowerByte);
			}

			return newList;
		}


		/// <summary>
		/// Splits each word low byte first, giving 0..255. A word of 0xFB3C gives 60 and 251.
		/// </summary>
		private static IEnumerable<int> UncompressAsUnsigned(IEnumerable<int> toUncompress)
		{
			var newList = new List<int>();

			foreach (var word in toUncompress)
			{
				newList.Add(word & 0xff);
				newList.Add((word >> 8) & 0xff);
			}

			return newList;
		}

		private static IEnumerable<int> UncompressAsSigned(IEnumerable<int> toUncompress)
		{
			var newList = new List<int>();

			foreach (var word in toUncompress)
			{
				newList.Add((sbyte)(word & 0xff));
				newList.Add((sbyte)((word >> 8) & 0xff));
			}

			return newList;
		}
	}
}
