namespace ViSTATIONServerEdition.Properties
{
    /// <summary>
    /// The binaries that a release embeds in Resources.resx (see README); without an entry a property is null
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("ViSTATIONServerEdition.Properties.Resources", typeof(Resources).Assembly);

        internal static byte[] ffmpeg { get { return (byte[])resourceManager.GetObject("ffmpeg"); } }

        internal static byte[] openJre_19_0_2_7 { get { return (byte[])resourceManager.GetObject("openJre_19_0_2_7"); } }

        internal static byte[] xampp { get { return (byte[])resourceManager.GetObject("xampp"); } }

        internal static byte[] vistation { get { return (byte[])resourceManager.GetObject("vistation"); } }
    }
}
