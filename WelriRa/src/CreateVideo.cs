/*
 * A scripted test task that stores a file name and, when executed, passes it to the window's
 * TestCreateVideo hook; it reports completion at once, so the sequence moves on at the next check.
 */
using System;

namespace WelriRa
{
    class CreateVideo : ITask
    {
        string fileName;
        public CreateVideo()
        {}

        public void AddParameter(String paramName, object param)
        {
            // The parameter name is ignored, so any argument sets the file name, and a later
            // argument replaces an earlier one.
            fileName = param.ToString();
        }

        public void Execute(WelriRaWindow window)
        {
            window.TestCreateVideo(fileName);
        }

        public Boolean IsComplete(WelriRaWindow window)
        {
            return true;
        }

        public string XmlNodeName
        {
            get { return "CreateVideo"; }
        }

        public object Clone()
        {
            CreateVideo task = new CreateVideo();

            if (fileName != null)
            {
                task.AddParameter("FileName", fileName);
            }

            return task;
        }
    }
}
