using System;
using System.Windows.Forms;

namespace Weldatix.RemoteMatador.GUI
{
    /// <summary>
    /// String comes first, so it is the default type.
    /// </summary>
    public enum TextBoxType
    {
        String,
        Currency,
        Decimal,
        Single,
        Double,
        SmallInteger, //Int16
        Integer,      //Int32
        LargeInteger  //Int64
    }

 
}
