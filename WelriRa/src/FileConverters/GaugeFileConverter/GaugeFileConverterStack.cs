/*
 * Holds the one gauge file converter chain, built once on first use and reached through Singleton.
 * Its two steps take a gauge file from version 1 through version 2 to version 3.
 */
namespace WelriRa.FileConverters.GaugeFileConverter
{
  internal class GaugeFileConverterStack : FileConverterStack
  {
    #region Private Constructors

    private GaugeFileConverterStack()
    {
      // Add new gauge file converters here.
      this.fileConverters.Add(new GaugeFileConverterV1ToV2());
      // Must come after the V1ToV2 step, since list position decides which file version each
      // converter is given.
      this.fileConverters.Add(new GaugeFileConverterV2ToV3());
    }

    #endregion Private Constructors

    #region Public Properties

    public static GaugeFileConverterStack Singleton
    {
      get { return s_singleton; }
    }

    #endregion Public Properties

    #region Private Fields

    private static readonly GaugeFileConverterStack s_singleton = new GaugeFileConverterStack();

    #endregion Private Fields
  }
}
