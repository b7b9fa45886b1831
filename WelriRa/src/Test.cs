using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;

using System.Media;
using System.Windows.Threading;

namespace WelriRa
{
    /// <summary>
    /// Test manages input tasks. It creates a prototype for each task at initialization, caches
    /// task arguments found in the input file, and clones a new task each time the test automation 
    /// requests a new task instance.
    /// 
    /// Tests are run in order of their appearance in the Tasks node.
    /// </summary>
    class Test
    {
        private const string TEST_NODE_NAME = "Test";
        private const string TASKS_NODE_NAME = "Tasks";
        private const string ARGUMENTS_NODE_NAME = "Arguments";
        System.EventHandler testEventHandler;

        private Dictionary<string, ITask> tasks = new Dictionary<string,ITask>();        
        /// <summary>
        /// The runner checks the current task every 100 ms, so at most one task starts per tick.
        /// </summary>
        private const int TEST_TIMER_INTERVAL = 100;       //test timer increment in ms
        private int currentTask;
        private WelriRaWindow window;
        private List<Object> sequence = new List<Object>();
        private DispatcherTimer testTimer = new DispatcherTimer();

        /// <summary>
        /// Constructs a Test to automate UserInterface operations.  The constructed
        /// instance is parameterized by a testFile, which is an XML test sequence that
        /// names an automated task sequence.
        /// 
        /// Test parses the input test file. 
        /// During parsing, the test constructor creates a task object for each task node inside
        /// the Tasks node and adds the task to the list of input tasks. 
        /// At the end of this method, Test contains an ordered sequence of tasks.
        /// 
        /// The test object has two required methods: Execute and WaitForCompletion. These methods
        /// enable the test to start each task in order and wait for each task to complete before 
        /// running the next task.
        /// </summary>
        /// <param name="testName">The absolute pathname of the file containing input test sequence.</param>
        public Test(string testName)
        {
            XPathDocument testDoc;
            // Dispatcher timer uses the EventHandler delegate
            testEventHandler = new EventHandler(WaitForCompletion);
            // Prototypes must exist before parsing, because each task element is cloned from the
            // prototype with the same name.
            CreateTasks();
            try
            {
                testDoc = XMLTools.LoadXPathDocSafely(testName);
            }
            catch (Exception)
            {
                throw new Exception("Error opening Test file \'" + testName + "\'");
            }

            // Every child element of Test/Tasks is one task, taken in document order.
            XPathNodeIterator tasksNodes = XMLTools.GetRequiredSingleNode(testDoc.CreateNavigator(), "Test").Select("Tasks/*");
            while (tasksNodes.MoveNext())
            {
                try
                {
                    // An element name with no prototype makes GetTask throw. The exception is
                    // caught below and logged, and the element is skipped.
                    ITask task = (ITask)GetTask(tasksNodes.Current.Name);
                    // The task joins the sequence before its arguments are added, so a failure in
                    // AddParameters still leaves it in the run.
                    sequence.Add(task);
                    AddParameters(tasksNodes, task);
                }
                catch (Exception)
                {
                    Trace.WriteLine("Unknown task \'" + tasksNodes.Current.Name + "\'");
                }
            }
        }

        ///<summary>
        /// Executes a task sequence that is associated with the current WelriRaWindow.
        ///</summary>
        ///<param name="window">WelriRaWindowDesigner object for the current project.</param>
        public void Execute(WelriRaWindow window)
        {
            // Needs at least one parsed task, because an empty sequence makes sequence[0] throw.
            // The first task starts right away; later ones start from the timer.
            this.window = window;

            testTimer.Tick += testEventHandler;
            testTimer.Interval = TimeSpan.FromMilliseconds( TEST_TIMER_INTERVAL);
            testTimer.Start();
            ITask firstTask = (ITask)sequence[0];
            currentTask = 0;
            firstTask.Execute(window);

        }

        ///<summary>
        /// On each tick of the test timer, checks whether the current task is complete and, if so,
        /// executes the next task in the sequence. 
        ///</summary>
        void WaitForCompletion(object myObject, EventArgs myEventArgs)
        {
                // A task that never reports complete holds the sequence at that position.
                ITask task = (ITask)sequence[currentTask];
                if (task.IsComplete(window))
                {
                    currentTask++;
                    if (currentTask < sequence.Count)
                    {
                        task = (ITask)sequence[currentTask];
                        task.Execute(window);
                    }
                    else // all the tasks in the sequence are done
                    {
                        testTimer.Tick -= testEventHandler;
                    }
                }
        }

        /// <summary>
        /// Test sets parameters for each cloned task instance that is based on the task node in the test sequence file. 
        /// </summary>
        /// <param name="childNodes">The XPath iterator positioned on the task node</param>
        /// <param name="task">The task being initialized.</param>
        private void AddParameters(XPathNodeIterator childNodes, ITask task)
        {
            try
            {
                // Each argument is a child element with name and value attributes, and a missing
                // attribute gives an empty string. The first exception stops the remaining
                // arguments of that task.
                XPathNodeIterator argNodes = childNodes.Current.Select("*");
                int nodeCount = 0;
                while (argNodes.MoveNext())
                {
                    string name = XMLTools.GetStringAttribute(argNodes.Current, "name", "");
                    string value = XMLTools.GetStringAttribute(argNodes.Current, "value", "");
                    task.AddParameter(name, value);
                    nodeCount++;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error adding argument to task \'" + childNodes.Current.Name + "\' " + e.Message);
            }
        }

        private void CreateTasks()
        {
            AddTask(new OpenProject());
            AddTask(new AddDataInputFile());
            AddTask(new SetVideoProfile());
            AddTask(new CreateVideo());
            AddTask(new SetTrim());
        }

        private void AddTask(ITask task)
        {
            // Task names are the dictionary keys, so two prototypes with the same XmlNodeName
            // would make Add throw.
            tasks.Add(task.XmlNodeName, task);
        }

        /// <summary>
        /// Test uses the object.Clone() method to create copies of task prototypes.
        /// </summary>
        /// <param name="xmlNodeName">The Xml element name of each Test object.</param>
        public Object GetTask(string xmlNodeName)
        {
            return tasks[xmlNodeName].Clone();
        }

    }
}
