/*
 * A scripted test task that records a profile name from its arguments and reports completion at
 * once. Its Execute leaves the window untouched.
 */
using System;

using System.Xml.XPath;

namespace WelriRa
{
    class SetVideoProfile : ITask
    {
        string profileName;
        public SetVideoProfile()
        {}

        public void AddParameter(String paramName, object param)
        {
            // The parameter name is ignored, so the last argument given sets the profile name.
            this.profileName = param.ToString();
        }

        public void Execute(WelriRaWindow window)
        {
        }

        public Boolean IsComplete(WelriRaWindow window)
        {
            return true;
        }

        public string XmlNodeName
        {
            get { return "SetVideoProfile"; }
        }

        public object Clone()
        {
            SetVideoProfile task = new SetVideoProfile();
            if (profileName != null)
            {
                // The clone gets the name through AddParameter, so the copy holds the same value.
                task.AddParameter("profileName", profileName);
            }
            return task;
        }
    }
}
