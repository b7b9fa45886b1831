// Written by hand for the WPF stand-in (see the README): members whose empty generated bodies would
// give the program a wrong result. The generator leaves out what the lines below name.
// handwritten: System.Windows.Application.GetResourceStream
// handwritten: System.Windows.Resources.StreamResourceInfo
using System.IO;
using System.Resources;

namespace System.Windows
{
    public partial class Application
    {
        /// <summary>
        /// Reads a resource the way WPF keeps it: in "&lt;assembly&gt;.g.resources", under its relative
        /// path in lower case with forward slashes, searched in the loaded assemblies.
        /// </summary>
        public static global::System.Windows.Resources.StreamResourceInfo GetResourceStream(Uri uri)
        {
            string key = uri.OriginalString.Replace('\\', '/').TrimStart('/').ToLowerInvariant();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || Array.IndexOf(assembly.GetManifestResourceNames(), assembly.GetName().Name + ".g.resources") < 0)
                    continue;
                Stream stream = new ResourceManager(assembly.GetName().Name + ".g", assembly).GetStream(key);
                if (stream != null)
                    return new global::System.Windows.Resources.StreamResourceInfo(stream, null);
            }
            return null;
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            this.Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}
