/*
 * Declares the interface that links an object to its ProgressEntry and parent, and the enum of
 * progress display kinds.
 */
using log4net;
using Weldatix;

namespace Weldatix
{
    public interface IShowProgress
    {
        ProgressEntry ProgressEntry { get; }
        IShowProgress Parent { get; }
    }

    public enum ProgressUIType
    {
        Popup,
        Icon
    }
}
