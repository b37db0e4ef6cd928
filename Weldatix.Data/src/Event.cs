
/*
 * Declares event kind and level enums (both DEBUG=1 to ERROR=4), date order and clear scope, plus
 * an event handler delegate.
 */
namespace Weldatix.Data {
	public enum EventType {
		DEBUG = 1, INFO = 2, WARNING = 3, ERROR = 4
	}

	public enum EventOrder {
		DATE_LAST = 1, DATE_OLD = 2
	}

	public enum ClearMode {
		CURRENT = 1, PREVIOUS = 2, ALL = 3
	}

	public delegate void EventEventHandler(object sender, EventEventArgs e);

	public enum Level {
		DEBUG = 1, INFO = 2, WARNING = 3, ERROR = 4
	}

}
