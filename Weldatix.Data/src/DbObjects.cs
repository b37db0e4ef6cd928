
/*
 * Declares the handler signature for events carrying DBObjectEventArgs from a sender.
 */
namespace Weldatix.Data {
	public delegate void DBObjectEventHandler(object sender, DBObjectEventArgs e);
}
