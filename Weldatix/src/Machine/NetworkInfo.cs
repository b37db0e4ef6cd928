using System;

namespace Weldatix.Machine
{
  /// <summary>
  /// Provides detailed information about a computer's network interface.
  /// </summary>
  [Serializable]
  public class NetworkInfo
  {
    /// <summary>
    /// Text description of the network interface.
    /// </summary>
    public String Description;

    /// <summary>
    /// An array of IP addresses assigned to the network interface.
    /// </summary>
    public String[] IpList;

    /// <summary>
    /// The physical (MAC) address of the network interface.
    /// </summary>
    public String MACAddress;

    /// <summary>
    /// The string representation of the network interface.
    /// </summary>
    /// <returns>The string representation of the network interface.</returns>
    public override String ToString()
    {
      String ips = "";
      for (int i = 0; i < IpList.Length; i++) ips += IpList[i] + " ";

      // A null Description or MACAddress is concatenated as empty text.
      return Description + " IP:" + ips + " MAC:" + MACAddress + "";
    }
  }

}
