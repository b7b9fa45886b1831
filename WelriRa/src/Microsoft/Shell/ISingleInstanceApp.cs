using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Should be implemented by the application's Window in order to respond to further
    /// execution of the program from other instances.
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// Should signal the application that it has been signaled from an external
        /// command line call.
        /// </summary>
        /// <param name="args">args passed to Single Instance Application through a 
        /// command line call.</param>
        /// <returns>Indicate that the process should be activated.
        /// <value>true</value> indicating that the process should be activated;
        /// <value>false</value> indicating that the process should handle another instance
        ///                      of the application being activated.
        /// </returns>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
