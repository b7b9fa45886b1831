/*
 * Outputs the difference between each row's input value and the previous row's, computed on
 * request with no cached state or settings of its own. GetCurrentValue passes the profile's
 * current row to GetValueAtRowIndex, so both return the same value for the same row. The cloning,
 * XML and property methods only defer to the base class.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using WelriRa.Property;

namespace WelriRa
{
   class DeltaValueCalculator : Calculator
   {
      public DeltaValueCalculator()
      {
         // One input and one output column, both at index 0; the output column index passed to the
         // value methods is not consulted.
         inputColumnDescriptions = new string[] {
            "Input Value" };
         inputColumnNameProperties = new string[] {
            "InputValueColumnName" };

         outputColumnDescriptions = new string[] {
            "Output Value" };
         outputColumnNameProperties = new string[] {
            "OutputValueColumnName" };

         InitializeColumnArrays();
      }

      /// <summary>
      /// Help topic for the properties of this calculator
      /// </summary>
      [Obfuscation( Exclude = true )]
      public override string PropertiesHelpTopic
      {
         get { return Properties.Resources.DeltaValueCalculator_PropertiesHelpTopic; }
      }

      /// <summary>
      /// A friendly name for the calculator to appear in dialog windows, etc.
      /// </summary>
      [Obfuscation( Exclude = true )]
      public override string FriendlyName
      {
         get { return Properties.Resources.DeltaValueCalculator_FriendlyName; }
      }

      public override void CloneFrom( Calculator orig )
      {
         base.CloneFrom( orig );
         DeltaValueCalculator calculatorTemplate = ( DeltaValueCalculator )orig;
      }

      public override void DeSerialize( XPathNavigator calculatorNode )
      {
         base.DeSerialize( calculatorNode );
      }

      public override void Serialize( XmlDocument xmlDoc, XmlNode calculatorNode )
      {
         base.Serialize( xmlDoc, calculatorNode );
      }

      public override void Initialize( DataProfile logger )
      {
         base.Initialize( logger );
      }

      public override Calculator CreateInstance()
      {
         return new DeltaValueCalculator();
      }

      public override double GetCurrentValue( DataProfile logger,
                                              int calculatorColumnIndex )
      {
         // Reuses the row-based computation so the current-row and any-row answers cannot diverge.
         return GetValueAtRowIndex( logger, logger.CurrentRow, calculatorColumnIndex );
      }

      public override double GetValueAtRowIndex( DataProfile logger,
                                                 int rowIndex,
                                                 int calculatorColumnIndex )
      {
         // The first row has no predecessor, so its change is reported as 0 rather than NaN.
         if ( rowIndex == 0 )
         {
            return 0;
         }

         double prevSpeed = logger.GetDataValueAtRowIndex(rowIndex - 1, inputColumnIndices[0]);
         double speed = logger.GetDataValueAtRowIndex(rowIndex, inputColumnIndices[0]);

         // A gap in either row yields NaN for this row, and also for the following row, which uses
         // this one as its predecessor.
         if (Double.IsNaN(prevSpeed) ||
             Double.IsNaN(speed))
         {
            return Double.NaN;
         }

         // Current minus previous, so a rise is positive: 12.5 followed by 15 gives 2.5.
         return speed - prevSpeed;
      }

      protected override void GetPropertyGroups( List<PropertyGroup> propertyGroups )
      {
         base.GetPropertyGroups( propertyGroups );
      }

      /// <summary>
      /// The root node for a calculator node
      /// </summary>
      [Obfuscation( Exclude = true )]
      public override string XmlNodeName
      {
         get { return Properties.Resources.DeltaValueCalculator_XmlNodeName; }
      }

      /// <summary>
      /// A user-displayable description of this particular calculator
      /// </summary>
      [Obfuscation( Exclude = true )]
      public override string Description
      {
         get { return Properties.Resources.DeltaValueCalculator_Description; }
      }
      
      [Obfuscation( Exclude = true )]
      public string InputValueColumnName
      {
         set { inputColumnNames[0] = value; }
         get { return inputColumnNames[0]; }
      }
      
      [Obfuscation( Exclude = true )]
      public string OutputValueColumnName
      {
         set { outputColumnNames[0] = value; }
         get { return outputColumnNames[0]; }
      }
   }
}
