/*
 * Maps the AGCO module properties to and from fitting-table record 35. Time constants are stored
 * in tenths of a millisecond, packed as two 12-bit fields in word 0, and the negated threshold is
 * stored in the low 5 bits of word 1. Writing and reading use the same masks and scale, so a value
 * survives the round trip only if it has at most one decimal place and fits its field.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using System;
using System.Linq;

namespace TorreVik.Eulear.EulearApi.Ezairo.AGCO
{
	class EzairoAgcoRecordDataAction : RecordDataAction
	{
		private const int AgcoRecordId = 35;

		public override PropertyGroup CreateActionDefinition()
		{
			return new PropertyGroup(PropertyItemIds.AGCO.AgcoRecordDataActionIds.Action);
		}

		public override FittingTableItem GetFittingTableItem(PropertyItem program)
		{
			var module = program[PropertyItemIds.AGCO.AgcoPropertyItemIds.AgcoModule];

			var isEnabled = module[PropertyItemIds.AGCO.AgcoPropertyItemIds.Enabled].AsBool();

			// A disabled module has no record: null data removes it.
			if (!isEnabled)
				return new FittingTableItem(AgcoRecordId, null);

			// The int cast truncates after scaling, e.g. 3.25 ms becomes 32, read back as 3.2 ms.
			// Twelve bits hold up to 4095, i.e. 409.5 ms.
			var attackTimeConstant_ms = (int) (module[PropertyItemIds.AGCO.AgcoPropertyItemIds.AttackTimeConstant_ms].GetDecimal() * 10);
			var releaseTimeConstant_ms = (int)(module[PropertyItemIds.AGCO.AgcoPropertyItemIds.ReleaseTimeConstant_ms].GetDecimal() * 10);
			// Threshold is stored positive; 5 bits cover 0..31, so -30..0 dBFS fits.
			var threshold_dBFS = (int) (module[PropertyItemIds.AGCO.AgcoPropertyItemIds.Threshold_dBFS].GetDecimal() * -1);

			// Shift binds tighter than OR, so release sits in bits 12..23. For example, 3 ms and
			// 50 ms give 30 | (500 << 12) = 2048030.
			var word0 = (((attackTimeConstant_ms & 0xFFF) | (releaseTimeConstant_ms & 0xFFF) << 12));
			var word1 = (threshold_dBFS  & 0x1F);

			return new FittingTableItem(AgcoRecordId, 
				new[] { word0, word1 });
		}

		public override void SetFromFittingTable(
			System.Collections.Generic.IEnumerable<FittingTableItem> fittingTableItems,
			PropertyItem program
		)
		{
			var module = program[PropertyItemIds.AGCO.AgcoPropertyItemIds.AgcoModule];

			var recordItem = fittingTableItems.FirstOrDefault(x => x.RecordId == AgcoRecordId);
			// A record with data means enabled; a missing or empty record disables the module and
			// leaves the other values unchanged.
			var isEnabled = recordItem != null && recordItem.RecordData.Any();

			if (isEnabled)
			{
				// An enabled record needs at least two words, otherwise data[1] throws.
				var data = recordItem.RecordData.ToArray();

				decimal attackTimeConstant_ms = data[0] & 0xFFF;
				// Undoes the packing: 2048030 yields attack 30 and release 500, i.e. 3.0 ms and
				// 50.0 ms.
				decimal releaseTimeConstant_ms = (data[0] & 0xFFF000) >> 12;
				int threshold_dBFS = (data[1] & 0x1F) * -1;

				var attackTimeitem = module[PropertyItemIds.AGCO.AgcoPropertyItemIds.AttackTimeConstant_ms];
				var releaseTimeitem = module[PropertyItemIds.AGCO.AgcoPropertyItemIds.ReleaseTimeConstant_ms];
				var thresholditem = module[PropertyItemIds.AGCO.AgcoPropertyItemIds.Threshold_dBFS];

				attackTimeitem.SetDecimal(attackTimeConstant_ms / 10.0M);
				releaseTimeitem.SetDecimal(releaseTimeConstant_ms / 10.0M);
				thresholditem.SetDecimal(threshold_dBFS);
			}

			module[PropertyItemIds.AGCO.AgcoPropertyItemIds.Enabled].SetBool(isEnabled);
		}
	}
}
