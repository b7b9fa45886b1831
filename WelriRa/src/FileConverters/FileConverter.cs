namespace WelriRa.FileConverters
{
    /// <summary>
    /// FileConverter is a base class for converting pDash3 files (project, key set, or skin) to LanvaVan-compatible files.
    /// This class defines the methods that execute the conversion code (ConvertFile).
    /// </summary>
    abstract class FileConverter
    {
        /// <summary>
        /// Both overloads take source and destination paths, and every concrete converter must
        /// implement both.
        /// </summary>
        public abstract void ConvertFile(string sourceFilename, string destFilename);
        public abstract void ConvertFile(string sourceFilename, string destFilename, bool template);
    }
}
