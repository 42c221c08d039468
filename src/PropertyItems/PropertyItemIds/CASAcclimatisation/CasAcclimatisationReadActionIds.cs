/*
 * Holds the id string naming the CAS acclimatisation read action.
 */
using System;

namespace TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CASAcclimatisation
{
	public static class CasAcclimatisationReadActionIds
	{
		public static readonly string Action = "CasAcclimatisationReadAction";
	}
}
