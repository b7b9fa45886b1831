/*
 * Holds the one project file converter chain, built once on first use and reached through
 * Singleton. Its one step takes a project file from version 1 to version 2.
 */
namespace WelriRa.FileConverters.ProjectFileConverter
{
  internal class ProjectFileConverterStack : FileConverterStack
  {
    #region Private Constructors

    private ProjectFileConverterStack()
    {
      // Add new Project file converters here.
      this.fileConverters.Add(new ProjectFileConverterV1ToV2());
    }

    #endregion Private Constructors

    #region Public Properties

    public static ProjectFileConverterStack Singleton
    {
      get { return s_singleton; }
    }

    #endregion Public Properties

    #region Private Fields

    private static readonly ProjectFileConverterStack s_singleton = new ProjectFileConverterStack();

    #endregion Private Fields
  }
}
