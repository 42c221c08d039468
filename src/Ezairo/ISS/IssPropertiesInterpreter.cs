/*
 * Wraps a program property so the ISS enable flag and threshold can be read and written by name.
 * Every access goes through the IssModule child of the program property each time, so no value is
 * cached and writes land directly in the program's property tree.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.Ezairo.ISS
{
    class IssPropertiesInterpreter
    {
        public IssPropertiesInterpreter(PropertyItem programProperty)
        {
            ProgramProperty = programProperty;
        }

        private PropertyItem ProgramProperty { get; set; }

        public bool Enabled { get => EnabledPropertyItem.AsBool(); set => EnabledPropertyItem.SetBool(value); }
        private PropertyItem EnabledPropertyItem => ProgramProperty[PropertyItemIds.ISS.IssPropertyItemIds.IssModule][PropertyItemIds.ISS.IssPropertyItemIds.Enabled];

        public decimal Threshold_dBSPL { get => ThresholdPropertyItem.GetDecimal(); set => ThresholdPropertyItem.SetDecimal(value); }
        private PropertyItem ThresholdPropertyItem => ProgramProperty[PropertyItemIds.ISS.IssPropertyItemIds.IssModule][PropertyItemIds.ISS.IssPropertyItemIds.Threshold_dBSPL];

        public void ValidateIssProperties()
        {
            // Rejects a threshold outside the 50 to 110 dB SPL range, and names the module and
            // threshold ids in the error. The submit action calls this before computing any words.
            ExceptionMethods.ThrowInvalidOperationIfValueOutOfRange($"{PropertyItemIds.ISS.IssPropertyItemIds.IssModule} {PropertyItemIds.ISS.IssPropertyItemIds.Threshold_dBSPL}", "dB SPL", Threshold_dBSPL, 50, 110);
        }
    }
}
