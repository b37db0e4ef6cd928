/*
 * Declares the callback that reports a corrupted database file by message.
 */
namespace Weldatix.Data {

	public delegate void DBCorruptedHandler(string message);
}
