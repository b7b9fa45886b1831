using System.Collections.Generic;
using WelriRa.Property;
using Xunit;

namespace WelriRa.Tests
{
    public class PropertyGroupTests
    {
        /// <summary>
        /// The undo snapshot rule as DataProfileDialog.OnEditCalculator uses it: the groups are
        /// initialised from the calculator before the property window edits it, and applying them
        /// puts every old value back (strings, the bool, the double and the operation chosen from
        /// the list).
        /// </summary>
        [Fact]
        public void GroupsInitialisedFromAnObjectPutItsOldValuesBack()
        {
            TestEnvironment.Init();
            var calc = new MathCalculator();
            calc.InputValueColumnName = "Speed";
            calc.InputParameterColumnName = "Gain";
            calc.OutputValueColumnName = "Speed x 2";
            calc.MathOperation = "Multiply (Input Value * Parameter)";
            calc.Parameter = 2.0;
            calc.UseConstantParameter = true;
            calc.Initialize(new DataProfile());

            IList<PropertyGroup> groups = calc.GetPropertyGroups();
            foreach (PropertyGroup group in groups)
                group.InitializeFrom(calc);

            calc.InputValueColumnName = "Rpm";
            calc.InputParameterColumnName = "Other";
            calc.OutputValueColumnName = "Changed";
            calc.MathOperation = "Inverse (1 / Input Value; Parameter n/a)";
            calc.Parameter = 9.5;
            calc.UseConstantParameter = false;

            foreach (PropertyGroup group in groups)
                group.ApplyTo(calc);

            Assert.Equal("Speed", calc.InputValueColumnName);
            Assert.Equal("Gain", calc.InputParameterColumnName);
            Assert.Equal("Speed x 2", calc.OutputValueColumnName);
            Assert.Equal("Multiply (Input Value * Parameter)", calc.MathOperation);
            Assert.Equal(2.0, calc.Parameter);
            Assert.True(calc.UseConstantParameter);
        }
    }
}
