/*
 * A scripted test task that passes a start and an end value, both 0 unless set by arguments, to
 * the window's TestSetTrim hook. It reports completion at once.
 */
using System;
using System.Collections.Generic;

namespace WelriRa
{
    class SetTrim : ITask
    {
        private Dictionary<string, double> parameters = new Dictionary<string,double>();

        public SetTrim()
        {
            parameters.Add("Start", 0);
            parameters.Add("End", 0);
        }

        public void AddParameter(String paramName, object param)
        {
            parameters[paramName] = Convert.ToDouble(param);
        }

        public void Execute(WelriRaWindow window)
        {
            window.TestSetTrim(parameters["Start"], parameters["End"]);
        }

        /// <summary>
        /// set trim ends immediately.
        /// </summary>
        public Boolean IsComplete(WelriRaWindow window)
        {
            return true;
        }

        public string XmlNodeName
        {
            get { return "SetTrim"; }
        }

        public object Clone()
        {
            SetTrim task = new SetTrim();
            if (parameters != null)
            {
                // Only the two keys that Execute reads are copied into the clone's own dictionary.
                task.parameters["Start"] = parameters["Start"];
                task.parameters["End"] = parameters["End"];
            }
            return task;
        }
    }
}
