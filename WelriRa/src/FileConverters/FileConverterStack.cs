/*
 * Runs a chain of file converters that upgrades a file in place, one version per step. A subclass
 * fills fileConverters so that the entry at index i reads version i+1 and writes version i+2.
 * ConvertToLatest starts at the entry for the file's current version and backs up the original
 * beside it. Each step's output file becomes the next step's input, and the last result is copied
 * over the original. Any failure is traced, shown in a message box and reported as false rather
 * than thrown.
 */
namespace WelriRa.FileConverters
{
  using System;
  using System.Collections.Generic;

  internal abstract class FileConverterStack
  {
    #region Public Methods

    public bool ConvertToLatest(int currentFileVersion, string filename)
    {
      return ConvertToLatest(currentFileVersion, filename, null);
    }

    /// <summary>
    /// A null template calls each converter's two-argument ConvertFile, a value calls the overload
    /// taking the flag. The shown converters throw from whichever overload they do not support, so
    /// callers must pick to match the chain.
    /// </summary>
    public bool ConvertToLatest(int currentFileVersion, string filename, bool? template)
    {
      try
      {
        // Valid versions run from 1 to Count. With two converters, versions 1 and 2 are accepted,
        // and version 3, already the latest, is rejected here and ends as a false return.
        if (currentFileVersion <= 0 || currentFileVersion > this.fileConverters.Count)
        {
          throw new Exception("ConvertToLatest was given an incorrect file version!");
        }

        // Backup old file
        string oldFileName = filename + BACKUP_EXTENSION_PREFIX + currentFileVersion;
        try
        {
          // Overwrites any backup left by an earlier run, so the copy kept is always of the file
          // as it is now.
          System.IO.File.Copy(filename, oldFileName, true);
        }
        catch (Exception ex)
        {
          System.Diagnostics.Trace.WriteLine("Error backing up '" + filename + "' to '" + oldFileName + "': " + ex);
          throw new Exception("Error backing up '" + filename + "' to '" + oldFileName + "': " + ex.Message);
        }

        // Convert it to the latest version.
        // Each conversion step writes to a new file named after the version it produces, and the
        // next step reads from that file. When done, the last file is copied to the original filename.
        for (int i = currentFileVersion - 1; i < this.fileConverters.Count; i++)
        {
          // For a version 1 file g.xml with two converters, the backup is g.xml.bak.v1; step 0
          // writes g.xml.bak.v2 and step 1 reads that and writes g.xml.bak.v3, which is then
          // copied over g.xml.
          string newFileName = filename + BACKUP_EXTENSION_PREFIX + (i + 2);
          if (!template.HasValue)
          {
            this.fileConverters[i].ConvertFile(oldFileName, newFileName);
          }
          else
          {
            this.fileConverters[i].ConvertFile(oldFileName, newFileName, template.Value);
          }

          // The output just written becomes the next step's input, so the steps must stay in
          // version order.
          oldFileName = newFileName;
        }

        // Copy oldFileName back to the original filename.
        try
        {
          System.IO.File.Copy(oldFileName, filename, true);
        }
        catch (Exception ex)
        {
          System.Diagnostics.Trace.WriteLine("Error copying '" + oldFileName + "' to '" + filename + "': " + ex);
          throw new Exception("Error backing '" + oldFileName + "' to '" + filename + "': " + ex.Message);
        }
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine("Error converting file '" + filename + "' to latest version: " + ex);
        // Shows a dialog, so this must run where a UI message box can be displayed.
        System.Windows.MessageBox.Show("Error converting file '" + filename + "' to latest version:\n" + ex.Message, "File Conversion Error");
        return false;
      }

      return true;
    }

    #endregion Public Methods

    #region Protected Fields

    /// <summary>
    /// Filled by subclass constructors in version order; the count also sets the highest version
    /// ConvertToLatest accepts.
    /// </summary>
    protected List<FileConverter> fileConverters = new List<FileConverter>();

    #endregion Protected Fields

    #region Private Fields

    /// <summary>
    /// The version number is appended, giving names such as file.bak.v2.
    /// </summary>
    private const string BACKUP_EXTENSION_PREFIX = ".bak.v";

    #endregion Private Fields
  }
}
