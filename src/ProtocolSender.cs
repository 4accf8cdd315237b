/*
 * Appends lines stamped with the local date and time to protocol.log in the application's base
 * directory, through the static Instance. An exception is written as its ToString text, after the
 * info if one is given.
 */
namespace Quaretix.Shared
{
    using System;
    using System.IO;
    using Quaretix.InShop.Designer.Modules;

    public class ProtocolSender
    {
        public static readonly ProtocolSender Instance = new ProtocolSender();

        private readonly string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "protocol.log");

        public void LogException(Exception ex, DesignerInfrastructure infrastructure, string info = null)
        {
            LogEvent((info == null ? string.Empty : info + " ") + ex);
        }

        public void LogEvent(string text)
        {
            lock (this)
            {
                File.AppendAllText(fileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine);
            }
        }
    }
}
