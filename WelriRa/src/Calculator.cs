using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using WelriRa.Property;
using System.Xml;
using System.Xml.XPath;
using System.ComponentModel;
using System.Windows;


namespace WelriRa
{
	/// <summary>
	/// Derived classes implement this interface to define how calculated values are
	/// calculated during logging and replay.
	/// </summary>
	public abstract class Calculator : IPropertyObject, System.ICloneable, INotifyPropertyChanged
	{
		/// <summary>
		/// XML node name under which input column elements are grouped.
		/// </summary>
		const string INPUT_COLUMNS_NODE_NAME = "InputColumns";

		/// <summary>
		/// XML node name for the element that stores the name of a single input column.
		/// </summary>
		const string INPUT_COLUMN_NODE_NAME = "InputColumn";

		/// <summary>
		/// XML node name under which output column elements are grouped.
		/// </summary>
		const string OUTPUT_COLUMNS_NODE_NAME = "OutputColumns";

		/// <summary>
		/// XML node name for the element that stores the name of a single output column.
		/// </summary>
		const string OUTPUT_COLUMN_NODE_NAME = "OutputColumn";

		/// <summary>
		/// Descriptions of each data column required by this calculator.
		/// </summary>
		protected string[] inputColumnDescriptions;

		/// <summary>
		/// Properties matching the vector of column descriptions required by this calculator.
		/// </summary>
		protected string[] inputColumnNameProperties;

		/// <summary>
		/// The names of the input columns required by this calculator.
		/// </summary>
		protected string[] inputColumnNames;

		/// <summary>
		/// The actual indices of the input columns in the data stream.
		/// </summary>
		protected int[]	inputColumnIndices;

		/// <summary>
		/// Descriptions of each output column produced by this calculator.
		/// </summary>
		protected string[] outputColumnDescriptions;

		///<summary>
		///Properties matching the vector of column descriptions that are produced by this calculator.
		///</summary>
		protected string[] outputColumnNameProperties;

		///<summary>
		///The names of the output columns produced by this calculator.
		///</summary>
		protected string[] outputColumnNames;	

		/// <summary>
		/// List of available input column names.  This gets set before initialize is called.
		/// </summary>
		protected string[] loggerInputColumnNames;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public Calculator()
		{
		}

		#region Methods to be implemented by the calculator
		/// <summary>
		/// Gets the value of the calculator at the current replay position.
		/// </summary>
		/// <param name="logger">DataProfile object loaded from csv file.</param>
		/// <param name="calculatorColumnIndex">Column Index of Calculator.</param>
		/// <returns>Requested value.</returns>
		//------------------------------------------------------------------------
		public abstract double GetCurrentValue(DataProfile logger, int calculatorColumnIndex);
		//------------------------------------------------------------------------


		/// <summary>
		/// Gets the value of the calculator at the specified row index.
		/// </summary>
		/// <param name="logger">DataProfile object loaded from csv file.</param>
		/// <param name="calculatorColumnIndex">Column Index of Calculator.</param>
		/// <param name="rowIndex">Row index.</param>
		/// <returns>Requested value.</returns>
		//------------------------------------------------------------------------
		public abstract double GetValueAtRowIndex(DataProfile logger, int rowIndex, int calculatorColumnIndex);
		//------------------------------------------------------------------------


		/// <summary>
		/// (Abstract)Create a new instance of the calculator.
		/// </summary>
		/// <returns>
		/// A new instance of the calculator.
		/// </returns>
		/// <remarks>
		/// This method is used to create a new instance of a calculator of the same type
		/// as the calculator implementing this interface.
		/// </remarks>
		//------------------------------------------------------------------------
		public abstract Calculator CreateInstance();
		//------------------------------------------------------------------------
		#endregion Methods to be implemented by the calculator


		#region Methods that may be overridden by the calculator
		/// <summary>
		/// Returns the name of the XML element from which we create instances of this calculator.
		/// </summary>
		/// <remarks>
		/// Derived classes should override this method, unless they completely override
		/// the DeSerialize and Serialize methods.
		/// </remarks>
		[Obfuscation(Exclude = true)]
		public abstract string XmlNodeName { get; }


		/// <summary>
		/// Notifes the listeners of a property change.
		/// </summary>
		/// <param name="name">Name of the property propertyName.  For multiple property changes, use String.Empty</param>
		//------------------------------------------------------------------------
		protected void OnPropertyChanged(string name)
		//------------------------------------------------------------------------
		{
			// The PropertyChanged event gets picked up by the main data grid in each chart, which
			// prompts it to refresh its contents.  E.g. if there are three charts viewing
			// information about computed proeprties, the windows dealing with each chart all
			// create an instance of the same exact data grid - which has to be refreshed.  For this
			// reason, we should avoid firing this event when possible.
			PropertyChangedEventHandler handler = PropertyChanged;
			// The handler was copied to a local first, so an unsubscribe between the check and the
			// call cannot leave it null.
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// Gets the help topic to open for the property window.
		/// </summary>
		//------------------------------------------------------------------------
		[Obfuscation(Exclude = true)]
		public virtual string PropertiesHelpTopic
		//------------------------------------------------------------------------
		{ 
			get { return Properties.Resources.Calculator_PropertiesHelpTopic; }  
		}
	
		/// <summary>
		/// Gets the FriendlyName property.
		/// </summary>
		/// <value>
		/// The FriendlyName property represents the FriendlyName value of the object.
		/// </value>
		//------------------------------------------------------------------------
		[Obfuscation(Exclude = true)]
		public virtual string FriendlyName
		//------------------------------------------------------------------------
		{
			get { return Properties.Resources.Calculator_FriendlyName; }
		}

		/// <summary>
		/// Gets the displayable property groups.
		/// </summary>
		/// <returns>The displayable property groups.</returns>
		//-------------------------------------------------------------------------------------------
		public virtual IList<PropertyGroup> GetPropertyGroups()
		//-------------------------------------------------------------------------------------------
		{
			List<PropertyGroup> propertyGroups = new List<PropertyGroup>();
			// Overrides of the protected overload call base first, so the Input Columns and Output
			// Columns groups come before their own groups.
			GetPropertyGroups(propertyGroups);
			return propertyGroups;
		}

		/// <summary>
		/// Creates an object that is a duplicate of the current instance.
		/// </summary>
		/// <returns>
		/// An object that is a duplicate of the current instance.
		/// </returns>
		public object Clone()
		{
			// CreateInstance must return the derived type, because each CloneFrom override casts
			// orig to its own class. Only settings are copied, not data built by Initialize.
			Calculator calculator = CreateInstance();
			calculator.CloneFrom(this);
			return calculator;
		}

		/// <summary>
		/// Assigns the properties of one calculator to another.  
		/// </summary>
		/// <param name="orig">The object to be copied.</param>
		//------------------------------------------------------------------------
		public virtual void CloneFrom(Calculator orig)
		//------------------------------------------------------------------------
		{
			// The loops run to the lengths of orig's arrays. Clone creates the target through
			// CreateInstance, so both sides come from the same constructor and the lengths match.
			for(int inputIndex = 0; inputIndex < orig.inputColumnNames.Length; inputIndex++)
				this.inputColumnNames[inputIndex] = orig.inputColumnNames[inputIndex];

			for(int outputIndex = 0; outputIndex < orig.outputColumnNames.Length; outputIndex++)
				this.outputColumnNames[outputIndex] = orig.outputColumnNames[outputIndex];
		}

		/// <summary>
		/// Initializes the object from the specified XML object
		/// </summary>
		/// <remarks>
		///  This method is used to initialize the object from an XML file.
		///  Derived classes should override this method to deserialize any custom data.
		/// </remarks>
		/// <param name="xmlNode">XML node containing the specialized node.</param>
		//------------------------------------------------------------------------
		public virtual void DeSerialize(XPathNavigator calculatorNode)
		//------------------------------------------------------------------------
		{
			// Column names are read by position in document order. Entries beyond the array length
			// are skipped. If entries are missing, the names already there are kept, and those are
			// null after construction.
			XPathNodeIterator inputIter = calculatorNode.Select(INPUT_COLUMNS_NODE_NAME+"/"+ INPUT_COLUMN_NODE_NAME);
			int nodeIndex = 0;
			while(inputIter.MoveNext())
			{
				if(nodeIndex >= inputColumnNames.Length)
					break;

				this.inputColumnNames[nodeIndex] = XMLTools.GetRequiredStringValue(inputIter.Current, ".");
				nodeIndex++;
			}

			XPathNodeIterator outputIter = calculatorNode.Select(OUTPUT_COLUMNS_NODE_NAME + "/" + OUTPUT_COLUMN_NODE_NAME);
			nodeIndex = 0;
			while(outputIter.MoveNext())
			{
				if(nodeIndex >= outputColumnNames.Length)
					break;

				this.outputColumnNames[nodeIndex] = XMLTools.GetRequiredStringValue(outputIter.Current, ".");
				nodeIndex++;
			}
		}		


		/// <summary>
		/// Serializes the object into an xml node.
		/// </summary>
		/// <param name="xmlDoc">XmlDocument object to create xml nodes.</param>
		/// <returns>An xml element that represents the object.</returns>
		//------------------------------------------------------------------------
		public virtual void Serialize(XmlDocument xmlDoc, XmlNode calculatorNode)
		//------------------------------------------------------------------------
		{
			// Names are written in array order, and DeSerialize reads them back by position.
			XmlElement inputNode = XMLTools.AddSubNode(xmlDoc, calculatorNode, INPUT_COLUMNS_NODE_NAME);
			foreach(string inputColumnName in this.inputColumnNames)
			{
				XmlElement element = XMLTools.AddSubNode(xmlDoc, inputNode, INPUT_COLUMN_NODE_NAME);
				XMLTools.AddNodeText(xmlDoc, element, inputColumnName);
			}

			XmlElement outputNode = XMLTools.AddSubNode(xmlDoc, calculatorNode, OUTPUT_COLUMNS_NODE_NAME);
			foreach(string outputColumnName in this.outputColumnNames)
			{
				XmlElement element = XMLTools.AddSubNode(xmlDoc, outputNode, OUTPUT_COLUMN_NODE_NAME);
				XMLTools.AddNodeText(xmlDoc, element, outputColumnName);
			}
		}

		/// <summary>
		/// Gets the description of this type of calculator.
		/// </summary>
		//-----------------------------------------------------------------------------------
		[Obfuscation(Exclude = true)]
		public abstract string Description { get; }


		/// <summary>
		/// Initilizes the calculator when the data file is loaded.
		/// </summary>
		/// <remarks>Derived implementation should override.</remarks>
		/// <param name="logger">DataProfile object loaded from csv file.</param>
		//------------------------------------------------------------------------
		public virtual void Initialize(DataProfile logger)
		//------------------------------------------------------------------------
		{
			// Column names are turned into indices each time a profile is loaded. Derived reads
			// use these indices to fetch data.
			inputColumnIndices = new int[inputColumnNames.Length];
			for(int inputIndex = 0; inputIndex < inputColumnNames.Length; inputIndex++)
			{
				inputColumnIndices[inputIndex] = logger.GetColumnIndex(inputColumnNames[inputIndex]);
			}

			// This list is filled only here. Property groups built before the first Initialize get
			// a null list of choices.
			loggerInputColumnNames = new string[logger.DataColumns.Count];
			for(int index=0;index<logger.DataColumns.Count;index++)
			{
				loggerInputColumnNames[index] = logger.DataColumns[index].Name;
			}
		}
		/// <summary>
		/// Gets the property groups.  Derived classes must call this base class method.
		/// </summary>
		/// <remarks>
		/// The derived implementation should create a uniquely named property group and add it to "groups".
		/// </remarks>
		/// <param name="propertyGroups">The collection of property groups.</param>
		//-------------------------------------------------------------------------------------------
		protected virtual void GetPropertyGroups(List<PropertyGroup> propertyGroups)
		//-------------------------------------------------------------------------------------------
		{   
			PropertyGroup group = new PropertyGroup("Input Columns");
			propertyGroups.Add(group);
			int i=0;
			// inputColumnNameProperties is indexed alongside the descriptions, so the two arrays
			// must have equal length. The same holds for the output arrays.
			foreach(string description in this.inputColumnDescriptions)
			{
				group.Properties.Add(new StringsProperty(
					inputColumnNameProperties[i++], 
					description, 
					loggerInputColumnNames, 
					true));
			}

			group = new PropertyGroup("Output Columns");
			propertyGroups.Add(group);
			i=0;
			foreach(string description in this.outputColumnDescriptions)
			{
				group.Properties.Add(new StringProperty(
					outputColumnNameProperties[i++], 
					description, 
					false));
			}
		}


		/// <summary>
		/// Initializes the contents of the column arrays (input and output).
		/// </summary>
		protected void InitializeColumnArrays()
		{
			// The lengths come from the description arrays, so derived constructors must set those
			// first. Names start null and indices start at 0 until Initialize.
			this.inputColumnNames = new string[inputColumnDescriptions.Length];
			this.inputColumnIndices = new int[this.inputColumnDescriptions.Length];
			this.outputColumnNames = new string[outputColumnDescriptions.Length];
		}

		/// <summary>
		/// Asks the user to enter the information needed to create the calculator.
		/// </summary>
		/// <param name="parentWindow">The parent Window.</param>
		//------------------------------------------------------------------------
		public virtual void PromptForInfo(Window parentWindow)
		//------------------------------------------------------------------------
        {
        }
		#endregion Methods that may be overridden

		#region Properties
		/// <summary>
		/// Gets tag with input and output column names.
		/// </summary>
		//------------------------------------------------------------------------
		[Obfuscation(Exclude = true)]
		public string Tag
		//------------------------------------------------------------------------
		{
			get
			{
				// Example: with input "Pitch" and output "PitchDeg", the tag is FriendlyName
				// followed by ("Pitch" --> "PitchDeg"). A null or empty name shows as "".
				string tag = this.FriendlyName + " (";
				int index = 0;
				foreach(string name in inputColumnNames)
				{
					if(index++ != 0)
						tag += ",";
					tag += "\"";
					if (!string.IsNullOrEmpty(name))
					{
						tag += name;
					}
					tag += "\"";
				}

				tag += " --> ";
				index = 0;
				foreach(string name in outputColumnNames)
				{
					if(index++ != 0)
						tag += ",";
					tag += "\"";
					if (!string.IsNullOrEmpty(name))
					{
						tag += name;
					}
					tag += "\"";
				}

				tag += ")";
				return tag;
			}
		}

		/// <summary>
		/// Gets the descriptions of the input columns required by this calculator.
		/// </summary>
		//------------------------------------------------------------------------
		public IList<string> InputColumnDescriptions
		//------------------------------------------------------------------------
		{
			// These properties return the backing arrays. Writes through the indexer change the
			// calculator, and Add or Remove throws because arrays are fixed size.
			get {return this.inputColumnDescriptions;}
		}

		/// <summary>
		/// Gets the names of the input columns required by this calculator.
		/// </summary>
		//------------------------------------------------------------------------
		public IList<string> InputColumnNames
		//------------------------------------------------------------------------
		{
			get {return inputColumnNames;}								 
		}

		/// <summary>
		/// Gets the names of the required columns.
		/// </summary>
		//------------------------------------------------------------------------
		public virtual IList<string> RequiredColumnNames
		//------------------------------------------------------------------------
		{
			// Derived classes can override this to require columns beyond the input columns.
			get {return inputColumnNames;}
		}

		/// <summary>
		/// Gets the descriptions of the output columns produced by this calculator.
		/// </summary>
		//------------------------------------------------------------------------
		public IList<string> OutputColumnDescriptions
		//------------------------------------------------------------------------
		{
			get {return outputColumnDescriptions;}
		}

		/// <summary>
		/// Gets the names of the output columns produced by this calculator.
		/// </summary>
		//------------------------------------------------------------------------
		public IList<string> OutputColumnNames
		//------------------------------------------------------------------------
		{
			get {return outputColumnNames;}
		}

		/// <summary>
		/// Returns true if this calculator should prompt the user for information when it is created.
		/// </summary>
		//------------------------------------------------------------------------
		public virtual bool ShouldPromptForInfo
		//------------------------------------------------------------------------
		{
			get
			{
				return false;
			}
		}
		#endregion Properties

		/// <summary>
		/// PropertyChanged event is fired when a property on this object changes.  This is
		/// being used at the moment to alert the Data Profile bindings.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
	}//class Calculator
}
