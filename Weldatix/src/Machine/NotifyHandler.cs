namespace Weldatix.Machine
{
	/// <summary>
	/// Result of a remote WMI operation: isError is true on failure, message tells why ("" on success).
	/// </summary>
	public delegate void NotifyHandler(bool isError, string message);
}
