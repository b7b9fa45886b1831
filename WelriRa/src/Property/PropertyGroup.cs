using System;
using System.Collections.Generic;

namespace WelriRa.Property
{
    /// <summary>
    /// A named list of editors shown as one group box. Because every Property copies the value in
    /// InitializeFrom, a group initialised from an object is also a snapshot that ApplyTo puts back.
    /// </summary>
    public class PropertyGroup
    {
        private String name;
        private List<Property> properties = new List<Property>();

        public PropertyGroup(String name)
        {
            this.name = name;
        }

        public void InitializeFrom(Object component)
        {
            foreach (Property property in this.properties)
            {
                property.InitializeFrom(component);
            }
        }

        public void ApplyTo(Object component)
        {
            foreach (Property property in this.properties)
            {
                property.ApplyTo(component);
            }
        }

        public String Name
        {
            get
            {
                return this.name;
            }
        }

        public List<Property> Properties
        {
            get
            {
                return this.properties;
            }
        }
    }
}
