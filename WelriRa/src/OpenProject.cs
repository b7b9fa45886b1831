using System;

namespace WelriRa
{
    /// <summary>
    /// OpenProject is not an actual UI task. Rather, it is a task used by 
    /// WelriRaWindowDesigner_Test programs.
    /// 
    /// The purpose of OpenProject is to automate the simulation of UI open-project
    /// 
    /// OpenProject simulates the actual opening of a project.
    ///   
    /// The OpenProject object is created using the WelriRaWindowDesigner_Test 
    /// class and the value of XmlNodeName.
    /// 
    /// This class inherits from the ITask interface.
    /// 
    /// </summary>
    class OpenProject : ITask
    {
        private String fileName;

        public OpenProject()
        {}

        /// <summary>
        /// AddParameter stores the value of any parameter as the project pathname.
        /// </summary>
        /// <param name="paramName">The parameter name; not used.</param>
        /// <param name="param">The project pathName.</param> 
        public void AddParameter(String paramName, object param)
        {
            // A later parameter overwrites an earlier one.
            fileName = param.ToString();
        }

        /// <summary>
        /// Opens the input project, delegating to the method OpenProject.
        /// </summary>
        /// <param name="window">The current WelriRaWindowDesigner object</param>
        public void Execute(WelriRaWindow window)
        {
            window.OpenProject(fileName);
        }

        /// <summary>
        /// OpenProject ends when MediaIsLoaded flag is true.
        /// </summary>
        /// <param name="window">The current WelriRaWindowDesigner object</param>
        public Boolean IsComplete(WelriRaWindow window)
        {
            return window.MediaIsLoaded;
        }

        public string XmlNodeName
        {
            get { return "OpenProject"; }
        }

        public object Clone()
        {
            OpenProject task = new OpenProject();
            if (fileName != null)
            {
                task.AddParameter("fileName", fileName);
            }
            return task;
        }
    }
}
