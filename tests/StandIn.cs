using System;
using System.IO;
using System.Net;
using System.Text.Json;
using CodeProjectSite;

namespace MelbeLio.Net.CodeProject.Tests
{
    /// <summary>
    /// Starts the stand-in site in-process on a free loopback port, with a data file of the test's
    /// own, and points the runtime's default proxy at it.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        private readonly String dataPath = Path.GetTempFileName();
        private readonly Site site;
        public readonly WebProxy Proxy;

        public StandIn(object members)
        {
            Write(members);
            site = new Site(0, dataPath);
            site.Start();
            Proxy = new WebProxy("http://127.0.0.1:" + site.Port);
            WebRequest.DefaultWebProxy = Proxy;
        }

        /// <summary>
        /// Replaces the data in one step, so that no request reads it half written
        /// </summary>
        public void Write(object members)
        {
            File.WriteAllText(dataPath + ".new", JsonSerializer.Serialize(members));
            File.Move(dataPath + ".new", dataPath, true);
        }

        public void Dispose()
        {
            site.Stop();
            File.Delete(dataPath);
        }
    }
}
