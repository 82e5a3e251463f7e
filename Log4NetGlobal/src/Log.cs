/*
 * Wraps log4net in a static facade. The static constructor runs once before first use: it sets the
 * global LogPath property to the web app's physical root, loads and watches the config file under
 * bin, then creates one shared logger. Error, Info and Fatal forward to that logger, and
 * GetCurrentMethod names the caller.
 */
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web.Hosting;

namespace Log4NetGlobal
{
    public static class Log
    {
        private static readonly ILog iLog;

        static Log()
        {
            // Set before configuring so that config entries reading LogPath resolve to the
            // application root.
            log4net.GlobalContext.Properties["LogPath"] = HostingEnvironment.ApplicationPhysicalPath;
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(HostingEnvironment.ApplicationPhysicalPath + "\\bin\\App.config"));
            iLog = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }

        public static void Error(string msg, Exception ex)
        {
            iLog.Error(msg, ex);            
        }

        public static void Info(string msg)
        {
            iLog.Info(msg);
        }

        public static void Fatal(string msg, Exception ex)
        {
            iLog.Fatal(msg, ex);
        }

        /// <summary>
        /// Will return the method name via reflection of the calling method
        /// </summary>
        /// <returns><see cref="string"/></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethod()
        {
            // Frame 0 is this method and frame 1 is its caller; NoInlining keeps this method's
            // frame on the stack.
            StackFrame sf = new StackTrace().GetFrame(1);
            return sf.GetMethod().DeclaringType.FullName + "." + sf.GetMethod().Name;
        }


    }
}
