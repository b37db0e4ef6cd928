/*
 * Button visual states, from inactive through normal, hover and pushed.
 */
namespace Synolin.App.Win
{
    public enum BtnState
    {
        Inactive = 0,
        Normal,
        MouseOver,
        Pushed
    }
}
