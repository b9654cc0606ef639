/*
 * Classifies a device from its numeric USB vendor and product ids or from case-insensitive
 * substring matches on its identifier text, and each first-generation check looks at product
 * details only after the matching maker check passes.
 */
namespace Zalbevan;

public static class DeviceHelpers
{
	public static bool IsZalbevanDevice(int vid)
	{
		return p.vb(8) == vid;
	}

	public static bool IsZalbevanDevice(this string deviceId)
	{
		return StringExtensions.ContainsNoCase(deviceId, o.ux(5318));
	}

	public static bool IsZalbevan1Device(int vid, int pid)
	{
		if (IsZalbevanDevice(vid))
		{
			// A product id equal to neither looked-up value returns false.
			if (p.vb(0) != pid)
			{
				return p.vb(1) == pid;
			}
			return p.vb(0) != 0;
		}
		return p.vb(4) != 0;
	}

	public static bool IsZalbevan1Device(this string deviceId)
	{
		if (IsZalbevanDevice(deviceId))
		{
			// Text containing neither marker substring returns false.
			if (!StringExtensions.ContainsNoCase(deviceId, o.ux(4426)))
			{
				return StringExtensions.ContainsNoCase(deviceId, o.ux(4537));
			}
			return p.vb(0) != 0;
		}
		return p.vb(4) != 0;
	}

	public static bool IsAtmelDevice(this string deviceId)
	{
		// When the first substring is present, the result depends only on whether the second is
		// also present.
		if (StringExtensions.ContainsNoCase(deviceId, o.ux(4487)))
		{
			return StringExtensions.ContainsNoCase(deviceId, o.ux(4502));
		}
		return p.vb(4) != 0;
	}

	public static DeviceType GetDevicesWithDisplay()
	{
		return (DeviceType)p.vb(9);
	}
}
