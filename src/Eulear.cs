/*
 * Public entry point that forwards device creation, action execution and closing to a single
 * EulearImpl. That instance is held per Eulear object and shared by all its calls. The short
 * CreateDevice overload fills only the connection and platform. It leaves the unlock key at 0,
 * Options empty and ConnectWithKeylockOff false.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.EulearApi
{
	using System.Collections.Generic;
	using PropertyItems.Choices;

	public class Eulear
	{
		private readonly EulearImpl eulearImpl = new EulearImpl();

		public Device CreateDevice(Connection connection, HearingAidPlatform hearingAidPlatform)
		{
			return CreateDevice(new EulearCreateDeviceParams
				{
					Connection = connection,
					HearingAidPlatform = hearingAidPlatform,
				});
		}

		public Device CreateDevice(EulearCreateDeviceParams eulearCreateDeviceParams)
		{
			return eulearImpl.CreateDevice(eulearCreateDeviceParams);
		}

		public IEnumerable<PropertyItem> ExecuteAction(string actionName, Device device)
		{
			return eulearImpl.ExecuteAction(actionName, device);
		}

		public void CloseDevice(Device device)
		{
			eulearImpl.CloseConnectionForDevice(device);
		}
	}

	public class EulearCreateDeviceParams
	{
		public EulearCreateDeviceParams()
		{
			// Options is created here and has a private setter, so callers add to this list rather
			// than replacing it.
			CommsUnlockKey = 0;
			Options = new List<string>();
		}

		public Connection Connection { get; set; }
		public HearingAidPlatform HearingAidPlatform { get; set; }
		public long CommsUnlockKey { get; set; }
		public List<string> Options { get; private set; }
		public bool ConnectWithKeylockOff { get; set; }
	}
}
