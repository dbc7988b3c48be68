/*
 * Downloads the plugin catalog from the configured update source into
 * ApplicationPaths.AppCatalogFile. PluginSourceCollection later parses that same file, so the
 * plugin list reflects whatever was last saved there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace mveEngine
{
    public static class Updater
    {
        public static string UpdatePath
        {
            get
            {
                var source = Config.Instance.UpdateSource ?? string.Empty;
                return source.EndsWith("/") ? source : source + "/";
            }
        }

        public static void ForceDownloadUpdateFile()
        {
            try
            {
                Download(UpdatePath + "plugins.xml", ApplicationPaths.AppCatalogFile);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers cannot tell a failed download
                // from a successful one.
                Logger.LoggerInstance.ReportException("Error downloading the plugin list from " + UpdatePath, ex);
            }
        }

        internal static void Download(string address, string path)
        {
            using (var client = new WebClient())
            {
                // With useProxy off, a null proxy makes WebClient connect directly.
                client.Proxy = Config.Instance.useProxy ? WebRequest.GetSystemWebProxy() : null;
                client.DownloadFile(address, path);
            }
        }
    }

    public class PluginSourceCollection
    {
        public static readonly PluginSourceCollection Instance = new PluginSourceCollection();

        public List<IPlugin> AvailablePlugins
        {
            get
            {
                if (!File.Exists(ApplicationPaths.AppCatalogFile))
                {
                    return new List<IPlugin>();
                }

                // The file is reread on every get, and each Plugin element under the root becomes
                // a BasePlugin; a missing or unknown Type attribute makes Enum.Parse throw.
                return XDocument.Load(ApplicationPaths.AppCatalogFile).Root.Elements("Plugin").Select(plugin => (IPlugin)new BasePlugin
                    {
                        Name = (string)plugin.Attribute("Name"),
                        FileName = (string)plugin.Attribute("FileName"),
                        Type = (PluginType)Enum.Parse(typeof(PluginType), (string)plugin.Attribute("Type"))
                    }).ToList();
            }
        }
    }
}
