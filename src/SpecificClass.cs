/*
 * Writes two debug messages through the global Serilog logger so the tester can check which log
 * outputs receive them under the filter files it loads; Program passes the same name,
 * SpecificClass, to the logging setup.
 */
namespace Obrolia.My.Crypto.Tester
{
    using Serilog;

    /// <summary>
    /// Class to show specific logging at a class level
    /// Works by setting property SourceContext and filtering that via serilog.filter.specific.json
    /// rather than using the logger namespace
    /// </summary>
    public class SpecificClass()
    {
        /// <summary>
        /// Generate some debug logs
        /// Logging to specific since that is defined in the filter and usings the SourceContext filter
        /// </summary>
        public void DoAction()
        {
            Log.Logger.Debug("This line should be in specific and all");
            Log.Logger.Debug("This line should be in specific, all and error");
        }
    }
}
