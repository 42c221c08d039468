/*
 * Adds two words to the version 1 AFS record. After base words 0–2, it appends the phase change
 * threshold as word 3 and the detection time in FFT windows as word 4, each masked to 24 bits.
 * Reading calls the base first and then takes words 3 and 4, so a record read here needs at least
 * five entries.
 */
using System.Collections.Generic;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.AFS;

namespace TorreVik.Eulear.EulearApi.Ezairo.AFS
{
    internal class EzairoAfs2RecordDataAction : EzairoAfs1RecordDataAction
    {
        protected override void AddToRecordData(List<int> recordData, PropertyItem afsModule)
        {
            base.AddToRecordData(recordData, afsModule);

            var phaseChangeThreshold = (int)afsModule[AfsPropertyItemIds.PhaseChangeThreshold].GetDecimal();
            var detectionTimeFftWindows = (int)afsModule[AfsPropertyItemIds.DetectionTimeFftWindows].GetDecimal();

            // The 24-bit mask leaves any threshold up to 8,388,607, the calculator's upper bound,
            // unchanged.
            recordData.Add(phaseChangeThreshold & 0xFFFFFF);
            recordData.Add(detectionTimeFftWindows & 0xFFFFFF);
        }

        protected override void SetFromRecordData(List<int> recordData, PropertyItem afsModule)
        {
            base.SetFromRecordData(recordData, afsModule);

            var phaseChangeThreshold = recordData[3];
            var detectionTimeFftWindows = recordData[4];

            var phaseChangeThresholdPropertyItem = afsModule[AfsPropertyItemIds.PhaseChangeThreshold];
            var detectionTimeFftWindowsPropertyItem = afsModule[AfsPropertyItemIds.DetectionTimeFftWindows];

            phaseChangeThresholdPropertyItem.SetDecimal(phaseChangeThreshold);
            detectionTimeFftWindowsPropertyItem.SetDecimal(detectionTimeFftWindows);
        }
    }
}
