/*
 * Ids for the calibration read action and its ReturnUnrecognisedCalibrationItems input item.
 */
namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework
{
	public static class ReadCalibrationActionIds
	{
		public static readonly string Action = "ReadCalibrationAction";

		public static readonly string ReturnUnrecognisedCalibrationItems = "ReturnUnrecognisedCalibrationItems";
	}
}
