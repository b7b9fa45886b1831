/*
 * Combines a main CSV log and an auxiliary OBD-II CSV log into one file whose rows are ordered by
 * the time value in column 0. Each log is read through a DataProfile built from an XML definition
 * in the same folder as the XDataPath setting. The output starts with a format line and six lines
 * copied from the main file. A single header row follows, listing aux columns first and then main
 * columns without main's time column. Rows are then interleaved by time, and each row fills only
 * one source's cells and leaves the other's empty.
 */
using System;
using System.IO;

using WelriRa.Settings;

namespace WelriRa {
	abstract class DataMerger {
		/// <summary>
		/// Merges the main and auxiliary data files into a single time-ordered CSV file
		/// </summary>
		public static string MergeData(string mainCSVFilename, string auxCSVFilename) {
			// read

			FileInfo fileInfo = new FileInfo(ApplicationSettings.Singleton.XDataPath);
			DataProfile mainProfile = new(Path.Combine(fileInfo.DirectoryName, @"DalteNo (Internal).xml"));
			mainProfile.OpenDataFile(mainCSVFilename);
			DataProfile auxProfile = new(Path.Combine(fileInfo.DirectoryName, @"DalteNo OBD-II (Internal).xml"));
			auxProfile.OpenDataFile(auxCSVFilename);

			// With no aux columns there is nothing to merge, so no output file is created and
			// callers get the original path back.
			if (auxProfile.RawHeaderCount == 0)
				return mainCSVFilename; // no changes

			FileInfo mainCSVFile = new(mainCSVFilename);
			// The suffix replaces everything after the last dot, e.g. "run.csv" becomes
			// "run_WITH_OBD-II.csv".
			string outputCSVFileName = Path.Combine(mainCSVFile.Directory.FullName, mainCSVFile.Name.Remove(mainCSVFile.Name.LastIndexOf('.')) + @"_WITH_OBD-II.csv");
			if (File.Exists(outputCSVFileName)) File.Delete(outputCSVFileName);
			using (StreamWriter f = new(outputCSVFileName)) {
				f.WriteLine(@"""AUX Format:"",""OBD2""");

				{
					using StreamReader g = new(mainCSVFilename);
					// Copies exactly six header lines, writing blank lines if the main file is
					// shorter, so the block always has six lines.
					for (int i = 0; i < 6; i++) {
						string line = g.ReadLine();
						if (line != null) f.WriteLine(line);
						else f.WriteLine("");
					}
				}

				// c counts the names written so commas go only between them; empty names are
				// skipped here and in every data row so cells stay aligned with headers.
				for (int i = 0, c = 0; i < auxProfile.RawHeaderCount; i++) {
					string columnName = auxProfile.ColumnNames[i];
					if (string.IsNullOrEmpty(columnName)) continue;

					if (c > 0) f.Write(",");
					f.Write("\"" + columnName + "\"");
					c++;
				}

				for (int i = 1; i < mainProfile.RawHeaderCount; i++) { // start at 1 to exclude Time column
					string columnName = mainProfile.ColumnNames[i];
					if (string.IsNullOrEmpty(columnName)) continue;

					f.Write(",\"" + columnName + "\"");
				}

				f.WriteLine();

				// Each pass writes one row and advances exactly one counter, until both profiles
				// are exhausted.
				for (int m = 0, a = 0;; ) { // item counters (main & aux)
					if (m >= mainProfile.RowCount && a >= auxProfile.RowCount) break;

					double mainTime = mainProfile.GetRawDataValueAtRowIndex(m, 0);
					double auxTime = auxProfile.GetRawDataValueAtRowIndex(a, 0);

					// Equal times go to main first; after aux runs out every remaining main row is
					// taken, and after main runs out the else branch takes the remaining aux rows.
					if (m < mainProfile.RowCount && (mainTime <= auxTime || a >= auxProfile.RowCount)) {
						f.Write(mainTime);

						// The time written above fills the first aux column, and one comma per
						// other named aux column leaves those cells empty.
						for (int column = 1; column < auxProfile.RawHeaderCount; column++) {
							if (string.IsNullOrEmpty(auxProfile.ColumnNames[column])) continue;
							f.Write(",");
						}

						for (int column = 1; column < mainProfile.RawHeaderCount; column++) {
							if (string.IsNullOrEmpty(mainProfile.ColumnNames[column])) continue;

							double value = mainProfile.GetRawDataValueAtRowIndex(m, column);
							// NaN and infinite values are written as empty cells rather than as
							// text.
							if (double.IsNaN(value) || double.IsInfinity(value)) {
								f.Write(",");
							}
							else {
								f.Write("," + value);
							}

						}

						f.WriteLine();
						m++;
					}
					else {
						f.Write(auxTime);

						for (int column = 1; column < auxProfile.RawHeaderCount; column++) {
							if (string.IsNullOrEmpty(auxProfile.ColumnNames[column])) continue;

							double value = auxProfile.GetRawDataValueAtRowIndex(a, column);
							if (double.IsNaN(value) || double.IsInfinity(value)) {
								f.Write(",");
							}
							else {
								f.Write("," + value);
							}
						}

						for (int column = 1; column < mainProfile.RawHeaderCount; column++) {
							if (string.IsNullOrEmpty(mainProfile.ColumnNames[column])) continue;
							f.Write(",");
						}

						f.WriteLine();
						a++;
					}
				}
			}

			return outputCSVFileName;
		}
	}
}
