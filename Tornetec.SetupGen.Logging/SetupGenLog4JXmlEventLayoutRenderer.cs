using NLog;
using NLog.LayoutRenderers;

namespace Tornetec.SetupGen.Logging
{
    /// <summary>
    /// Renders a log event as a log4j XML event (NLog's log4j renderer under the SetupGen name)
    /// </summary>
    [LayoutRenderer("setupgenlog4jxmlevent")]
    public class SetupGenLog4JXmlEventLayoutRenderer : Log4JXmlEventLayoutRenderer
    {
        /// <summary>
        /// Registers the layout renderer with NLog
        /// </summary>
        public static void Register()
        {
            LogManager.Setup().SetupExtensions(s => s.RegisterLayoutRenderer<SetupGenLog4JXmlEventLayoutRenderer>("setupgenlog4jxmlevent"));
        }
    }
}
