using NLog;
using NLog.Layouts;

namespace Tornetec.SetupGen.Logging
{
    /// <summary>
    /// Layout that writes log events as log4j XML events (NLog's log4j layout under the SetupGen name)
    /// </summary>
    [Layout("SetupGenLog4JXmlEventLayout")]
    public class SetupGenLog4JXmlEventLayout : Log4JXmlEventLayout
    {
        /// <summary>
        /// Registers the layout with NLog
        /// </summary>
        public static void Register()
        {
            LogManager.Setup().SetupExtensions(s => s.RegisterLayout<SetupGenLog4JXmlEventLayout>("SetupGenLog4JXmlEventLayout"));
        }
    }
}
