/*
 * Contract for objects whose properties can be edited as property groups, each with a display name
 * and a help topic.
 */
using System.Collections.Generic;
using System.Reflection;

namespace WelriRa.Property
{
    public interface IPropertyObject
    {
        [Obfuscation(Exclude = true)]
        string PropertiesHelpTopic { get; }
        [Obfuscation(Exclude = true)]
        string FriendlyName { get; }
        IList<PropertyGroup> GetPropertyGroups();
    }
}
