/*
 * Holds a device's property group and action group; both must be non-null at construction, and the
 * private setters prevent them from being replaced afterwards.
 */
using TorreVik.Eulear.EulearApi.PropertyItems;
using System;

namespace TorreVik.Eulear.EulearApi
{
  /// <summary>
  /// A high level abstraction of a Device.
  /// </summary>
  public class Device
  {
    public Device(PropertyGroup properties, PropertyGroup actions)
    {
      if (properties == null)
      {
        throw new ArgumentNullException("properties");
      }
      if (actions == null)
      {
        throw new ArgumentNullException("actions");
      }

      Properties = properties;
      Actions = actions;
    }

    public PropertyGroup Properties { get; private set; }

    public PropertyGroup Actions { get; private set; }
  }
}
