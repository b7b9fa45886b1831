using System;

namespace WelriRa
{
    /// <summary>
    /// An interface that provides the signature for all scripting tasks, and Clone(), for
    /// easy duplication of Tasks through a well-documented, standard method.
    /// </summary>
    interface ITask : ICloneable
    {
        /// <summary>
        /// Executes the task, using the 'parameters' member.
        /// </summary>
        void Execute(WelriRaWindow window);

        /// <summary>
        /// Adds a task-specific parameter by name and raw object.
        /// </summary>
        void AddParameter(string paramName, object param);

        /// <summary>
        /// Returns whether a task is complete.
        /// </summary>
        bool IsComplete(WelriRaWindow window);

        /// <summary>
        /// The tag used in xml scripts to identify this task.
        /// </summary>
        string XmlNodeName { get; }
    }
}
