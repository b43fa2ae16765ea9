using System.Collections.Generic;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// The application of the first process, which takes the command line of every later launch.
    /// </summary>
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
