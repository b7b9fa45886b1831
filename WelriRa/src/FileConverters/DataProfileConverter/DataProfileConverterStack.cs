/*
 * Holds the one data-profile converter chain, built once on first use and reached through
 * Singleton.
 */
namespace WelriRa.FileConverters.DataProfileConverter
{
  internal class DataProfileConverterStack : FileConverterStack
  {
    #region Private Constructors

    private DataProfileConverterStack()
    {
      // Index 0 of the chain, so ConvertToLatest runs it for a version 1 file.
      fileConverters.Add(new DataProfileConverterV1toV2());
    }

    #endregion Private Constructors

    #region Public Properties

    public static DataProfileConverterStack Singleton
    {
      get { return s_singleton; }
    }

    #endregion Public Properties

    #region Private Fields

    private static readonly DataProfileConverterStack s_singleton = new DataProfileConverterStack();

    #endregion Private Fields
  }
}
