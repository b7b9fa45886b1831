/*
 * Holds a project window's layout: its position and size through a WindowSettings object, three
 * column widths, the sort column and direction, and a template name. DeSerialize finds the
 * ProjectWindow element under the given parent, hands it to WindowSettings, then reads each
 * attribute with a fallback default. Serialize writes that element and the same attributes back.
 * Both methods run SanityCheckAll, so range checks happen after every load and before every save.
 * The constructor builds only the window geometry, so the other fields stay zero or null until
 * DeSerialize or SetDefaults runs.
 */
using System.Xml;
using System.Xml.XPath;
using System.Windows;

namespace WelriRa.Settings
{
	class ProjectWindowSettings
	{
		const string PROJECT_WINDOW_NODE_NAME = "ProjectWindow";
		const string NAME_COLUMN_WIDTH_ATTRIBUTE_NAME = "nameColumnWidth";
		const string CREATED_COLUMN_WIDTH_ATTRIBUTE_NAME = "createdColumnWidth";
		const string MODIFIED_COLUMN_WIDTH_ATTRIBUTE_NAME = "modfiedColumnWidth";
		const string SORT_COLUMN_ATTRIBUTE_NAME = "sortColumn";
		const string SORT_DIRECTION_ATTRIBUTE_NAME = "sortDirection";
		const string LAST_TEMPLATE_ATTRIBUTE_NAME = "lastTemplate";

		const int DEFAULT_NAME_COLUMN_WIDTH = 135;
		const int DEFAULT_CREATED_COLUMN_WIDTH = 135;
		const int DEFAULT_MODIFIED_COLUMN_WIDTH = 135;
		const int DEFAULT_SORT_COLUMN = 1;
		const int DEFAULT_SORT_DIRECTION = 0;
        const string DEFAULT_LAST_TEMPLATE = "GoPro Template Imperial";

		const double DEFAULT_WINDOW_LEFT = 175;
	    const double DEFAULT_WINDOW_TOP = 0;
		const double DEFAULT_WINDOW_WIDTH = 450;
		const double DEFAULT_WINDOW_HEIGHT = 400;
		const bool DEFAULT_WINDOW_MAXIMIZED = false;

		/// <summary>
		/// Sort column may be 0, 1 or 2; sort direction may be 0 or 1. The defaults (1 and 0) lie
		/// inside these ranges.
		/// </summary>
		const int MIN_SORT_COLUMN = 0;
		const int MAX_SORT_COLUMN = 2;
		const int MIN_SORT_DIRECTION = 0;
		const int MAX_SORT_DIRECTION = 1;

		/// <summary>
		/// Reads and writes its own data on the same ProjectWindow element that carries this
		/// class's attributes.
		/// </summary>
		WindowSettings windowSettings;

		int nameColumnWidth;
		int createdColumnWidth;
		int modfiedColumnWidth;
		int sortColumn;
		int sortDirection;
		string lastTemplate;

		/// <summary>
		/// Default settings
		/// </summary>
		public ProjectWindowSettings()
		{
			windowSettings = new WindowSettings(DEFAULT_WINDOW_LEFT, DEFAULT_WINDOW_TOP, DEFAULT_WINDOW_WIDTH, DEFAULT_WINDOW_HEIGHT, DEFAULT_WINDOW_MAXIMIZED);
		}

		/// <summary>
		/// DeSerialize
		/// </summary>
		public void DeSerialize(XPathNavigator parentNode)
		{
			// The window's own settings and the column attributes all come from this single
			// element.
			XPathNavigator windowNode = XMLTools.GetRequiredSingleNode(parentNode, PROJECT_WINDOW_NODE_NAME);
			windowSettings.DeSerialize(windowNode);
			nameColumnWidth = XMLTools.GetInt32Attribute(windowNode, NAME_COLUMN_WIDTH_ATTRIBUTE_NAME, DEFAULT_NAME_COLUMN_WIDTH).Value;
			createdColumnWidth = XMLTools.GetInt32Attribute(windowNode, CREATED_COLUMN_WIDTH_ATTRIBUTE_NAME, DEFAULT_CREATED_COLUMN_WIDTH).Value;
			modfiedColumnWidth = XMLTools.GetInt32Attribute(windowNode, MODIFIED_COLUMN_WIDTH_ATTRIBUTE_NAME, DEFAULT_MODIFIED_COLUMN_WIDTH).Value;
			sortColumn = XMLTools.GetInt32Attribute(windowNode, SORT_COLUMN_ATTRIBUTE_NAME, DEFAULT_SORT_COLUMN).Value;
			sortDirection = XMLTools.GetInt32Attribute(windowNode, SORT_DIRECTION_ATTRIBUTE_NAME, DEFAULT_SORT_DIRECTION).Value;
			// Unlike the integer fields, this value gets no range check in SanityCheckAll.
			lastTemplate = XMLTools.GetStringAttribute(windowNode, LAST_TEMPLATE_ATTRIBUTE_NAME, DEFAULT_LAST_TEMPLATE);
			// Runs after every field is read, so values from the file that fall outside the ranges
			// are checked before any caller sees them.
			SanityCheckAll();
		}

		/// <summary>
		/// Serialize
		/// </summary>
		public void Serialize(XmlDocument xmlDoc, XmlNode parentNode)
		{
			// Checks values before writing, so a saved file holds only what passed the ranges.
			SanityCheckAll();
			XmlElement windowNode = XMLTools.AddSubNode(xmlDoc, parentNode, PROJECT_WINDOW_NODE_NAME);
			// Window geometry is written onto windowNode before the attributes below are added to
			// that element.
			windowSettings.Serialize(xmlDoc, windowNode);
			XMLTools.AddAttribute(xmlDoc, windowNode, NAME_COLUMN_WIDTH_ATTRIBUTE_NAME, nameColumnWidth);
			XMLTools.AddAttribute(xmlDoc, windowNode, CREATED_COLUMN_WIDTH_ATTRIBUTE_NAME, createdColumnWidth);
			XMLTools.AddAttribute(xmlDoc, windowNode, MODIFIED_COLUMN_WIDTH_ATTRIBUTE_NAME, modfiedColumnWidth);
			XMLTools.AddAttribute(xmlDoc, windowNode, SORT_COLUMN_ATTRIBUTE_NAME, sortColumn);
			XMLTools.AddAttribute(xmlDoc, windowNode, SORT_DIRECTION_ATTRIBUTE_NAME, sortDirection);
			XMLTools.AddAttribute(xmlDoc, windowNode, LAST_TEMPLATE_ATTRIBUTE_NAME, lastTemplate);
		}

		/// <summary>
		/// Passes the window to WindowSettings, which holds the stored geometry; the column and
		/// sort fields play no part here.
		/// </summary>
		public void RestoreWindowSettings(Window window)
		{
			windowSettings.RestoreWindowSettings(window);
		}

		public void StoreWindowSettings(Window window)
		{
			windowSettings.StoreWindowSettings(window);
		}

		/// <summary>
		/// Resets every field, including the window geometry, so it gives the same state a fresh
		/// DeSerialize would give with all attributes absent.
		/// </summary>
		public void SetDefaults()
		{
			windowSettings.SetDefaults();
			nameColumnWidth = DEFAULT_NAME_COLUMN_WIDTH;
			createdColumnWidth = DEFAULT_CREATED_COLUMN_WIDTH;
			modfiedColumnWidth = DEFAULT_MODIFIED_COLUMN_WIDTH;
			sortColumn = DEFAULT_SORT_COLUMN;
			sortDirection = DEFAULT_SORT_DIRECTION;
			lastTemplate = DEFAULT_LAST_TEMPLATE;
		}

		/// <summary>
		/// Widths are checked against 1..5000. The sort fields use the MIN and MAX constants, and
		/// each check uses the field's default as the fallback.
		/// </summary>
		private void SanityCheckAll()
		{
			ApplicationSettings.SanityCheck(ref nameColumnWidth, 1, 5000, DEFAULT_NAME_COLUMN_WIDTH);
			ApplicationSettings.SanityCheck(ref createdColumnWidth, 1, 5000, DEFAULT_CREATED_COLUMN_WIDTH);
			ApplicationSettings.SanityCheck(ref modfiedColumnWidth, 1, 5000, DEFAULT_MODIFIED_COLUMN_WIDTH);
			ApplicationSettings.SanityCheck(ref sortColumn, MIN_SORT_COLUMN, MAX_SORT_COLUMN, DEFAULT_SORT_COLUMN);
			ApplicationSettings.SanityCheck(ref sortDirection, MIN_SORT_DIRECTION, MAX_SORT_DIRECTION, DEFAULT_SORT_DIRECTION);
		}

		public int NameColumnWidth
		{
			get
			{
				return nameColumnWidth;
			}
			set
			{
				// The previous value is saved and passed to SanityCheck as the fallback, not the
				// default. For example, setting 9000 when the width was 200 falls back to 200, not
				// 135.
				int oldValue = nameColumnWidth;
				nameColumnWidth = value;
				ApplicationSettings.SanityCheck(ref nameColumnWidth, 1, 5000, oldValue);
			}
		}

		public int CreatedColumnWidth
		{
			get
			{
				return createdColumnWidth;
			}
			set
			{
				int oldValue = createdColumnWidth;
				createdColumnWidth = value;
				ApplicationSettings.SanityCheck(ref createdColumnWidth, 1, 5000, oldValue);
			}
		}

		public int ModfiedColumnWidth
		{
			get
			{
				return modfiedColumnWidth;
			}
			set
			{
				int oldValue = modfiedColumnWidth;
				modfiedColumnWidth = value;
				ApplicationSettings.SanityCheck(ref modfiedColumnWidth, 1, 5000, oldValue);
			}
		}

		public int SortColumn
		{
			get
			{
				return sortColumn;
			}
			set
			{
				int oldValue = sortColumn;
				sortColumn = value;
				ApplicationSettings.SanityCheck(ref sortColumn, MIN_SORT_COLUMN, MAX_SORT_COLUMN, oldValue);
			}
		}

		public int SortDirection
		{
			get
			{
				return sortDirection;
			}
			set
			{
				int oldValue = sortDirection;
				sortDirection = value;
				ApplicationSettings.SanityCheck(ref sortDirection, MIN_SORT_DIRECTION, MAX_SORT_DIRECTION, oldValue);
			}
		}

		/// <summary>
		/// Exposes lastTemplate, which is stored under the lastTemplate attribute. The setter
		/// stores the value as given, with no check.
		/// </summary>
		public string DefaultTemplate
		{
			get
			{
				return lastTemplate;
			}
			set
			{
				lastTemplate = value;
			}
		}
	}
}
