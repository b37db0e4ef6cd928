using System;


namespace Weldatix.Graphics.Zeus
{
    /// <summary>
    /// Rappresenta uno degli eventi di input che possono avvenire
    /// </summary>
    public class EventBufferEntry
    {
         
        /// <summary>
        /// INDICA IL TIPO DELL'EVENTO
        /// </summary>
        public EventBufferType Type;

        /// <summary>
        /// CONTIENE GLI ARGOMENTI DELL'EVENTO
        /// </summary>
        public Object Args;

        /// <summary>
        /// Args is untyped. Each subclass fixes its own layout, such as the three-slot object array
        /// used for wheel events. Type and Args are public fields and can be replaced at any time.
        /// </summary>
        public EventBufferEntry(EventBufferType Type, Object Args)        
        {
            this.Type = Type;
            this.Args = Args;
        }
       
    }
}
