namespace Weldatix.Graphics.Zeus
{
    /// <summary>
    /// Plain stand-in for the Zeus render engine, which is in no folder of the first commit.
    /// UIControl calls Update when the GL surface is shown or hidden; there is no scene to update.
    /// </summary>
    public class Engine
    {
        public static Engine Singleton { get; } = new Engine();

        public void Update()
        {
        }
    }
}
