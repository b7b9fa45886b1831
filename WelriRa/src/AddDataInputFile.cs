using System;

namespace WelriRa
{
    /// <summary>
    /// AddDataInputFile is not an actual UI task. Rather, it is a task used by WelriRaWindowDesigner_Test programs.
    /// AddDataInputFile is used to add an input file to LanvaVan.
    /// 
    /// The purpose of AddDataInputFile is to automate the simulation of UI data-input.
    /// 
    /// AddDataInputFile can simulate the addition of a data input file to the application UI.
    ///   
    /// The AddDataInputFile object is created using the Test class and the value of XmlNodeName.
    /// 
    /// This class inherits from the ITask interface.
    /// 
    /// </summary>
    class AddDataInputFile : ITask
    {
        // AddParameter takes "FileName" (the data input file's full pathname) and "TypeName"
        // (the name of the data profile that describes the file's format).
        // Execute calls the WelriRaWindow method that adds the data input file.

        private string fileName;        //data input file
        private DataProfile dataProfile;        //the descriptor of the profile

        public AddDataInputFile()
        {
        }

        /// <summary>
        /// Parameter names are matched case-sensitively, and other names are ignored. TypeName is
        /// resolved through the profile manager and wrapped in a new DataProfile.
        /// </summary>
        public void AddParameter(String paramName, object param)
        {
            if(paramName.Equals("FileName")) 
			{
                this.fileName = param.ToString();
			}
			else if(paramName.Equals("TypeName")) 
			{
                string TypeName = param.ToString();
                dataProfile = new DataProfile(DataProfileManager.Singleton.GetProfile(TypeName));  
			}
        }

        ///<summary>
        /// Similar to the welriRaWindow event handler for the addFileButton.
        ///</summary>
        public void Execute(WelriRaWindow window)
        {
            // If no TypeName parameter was given, the profile passed here is null.
            window.AddDataInputFile(fileName, dataProfile);
        }

        ///<summary>
        /// AddDataInputFile terminates immediately.
        ///</summary>
        public Boolean IsComplete(WelriRaWindow window)
        {
            return true;
        }

        public string XmlNodeName
        {
            get { return "AddDataInputFile"; }
        }

        /// <summary>
        /// The clone shares this task's DataProfile object rather than resolving the profile name
        /// again.
        /// </summary>
        public object Clone()
        {
            AddDataInputFile task = new AddDataInputFile();
            if (fileName != null)
            {
                task.AddParameter("FileName", fileName );
            }
            task.dataProfile = dataProfile;
            return task;
        }
    }
}
