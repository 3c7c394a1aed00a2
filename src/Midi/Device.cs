/*
 * Holds a device's fixed name for subclasses, and defines the exception type for device errors.
 */
using System;

namespace Midi
{
  public class DeviceBase
  {
    private string name;

    protected DeviceBase(string name)
    {
      this.name = name;
    }

    public string Name
    {
      get
      {
        return name;
      }
    }
  }

  public class DeviceException : ApplicationException
  {
    public DeviceException(string message)
      : base(message)
    {
    }
  }
}
