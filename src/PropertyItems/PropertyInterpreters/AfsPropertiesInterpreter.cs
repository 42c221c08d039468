/*
 * Exposes the AFS settings of one program as typed properties over items in the program's property
 * group. The constructor looks up the AFS module subgroup and caches its five items. After that,
 * each getter and setter acts directly on those cached item objects, and this class stores no
 * values of its own.
 */
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.AFS;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyInterpreters
{
    internal class AfsPropertiesInterpreter
    {
        internal AfsPropertiesInterpreter(PropertyGroup programPropertyGroup)
        {
            // All lookups happen once, here. An item that is later replaced in the group is not
            // seen by this instance, which keeps the reference taken at construction.
            var afsPropertyGroup = programPropertyGroup[AfsPropertyItemIds.AfsModule];
            EnabledPropertyItem = afsPropertyGroup[AfsPropertyItemIds.Enabled];
            ModePropertyItem = afsPropertyGroup[AfsPropertyItemIds.Mode];
            HighFreqPropertyItem = afsPropertyGroup[AfsPropertyItemIds.HighFrequencyHz];
            LowFreqPropertyItem = afsPropertyGroup[AfsPropertyItemIds.LowFrequencyHz];
            SuppressionTimePropertyItem = afsPropertyGroup[AfsPropertyItemIds.SuppressionTime_s];
        }

        private PropertyItem EnabledPropertyItem { get; set; }
        private PropertyItem SuppressionTimePropertyItem { get; set; }
        private PropertyItem LowFreqPropertyItem { get; set; }
        private PropertyItem HighFreqPropertyItem { get; set; }
        private PropertyItem ModePropertyItem { get; set; }

        public bool Enabled
        {
            get => EnabledPropertyItem.AsBool();
            set => EnabledPropertyItem.SetBool(value);
        }

        public decimal SuppressionTime_s
        {
            get => SuppressionTimePropertyItem.GetDecimal();
            set => SuppressionTimePropertyItem.SetDecimal(value);
        }

        public decimal LowFrequencyHz
        {
            get => LowFreqPropertyItem.GetDecimal();
            set => LowFreqPropertyItem.SetDecimal(value);
        }

        public decimal HighFrequencyHz
        {
            get => HighFreqPropertyItem.GetDecimal();
            set => HighFreqPropertyItem.SetDecimal(value);
        }

        public AfsModeChoice Mode
        {
            // The item must hold AFS mode choices, because the choice value is cast to
            // AfsModeChoice on the way out.
            get => (AfsModeChoice) ModePropertyItem.AsChoice().Value;
            set => ModePropertyItem.AsChoice().Value = value;
        }

        public void RotateModeBy(int delta)
        {
            // Moves the selected mode by delta positions through the choice's list. RotateBy
            // decides what happens past either end.
            ModePropertyItem.AsChoice().RotateBy(delta);
        }
    }
}
