// Stand-in for Pelco.Media's metadata player (Pelco.Media.Metadata, Pelco.Media.Common): instead of a camera's RTSP
// stream it follows a file:// endpoint as it grows and pushes each <?xml ...> document as one buffer, at least 250 ms apart.
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Pelco.Media.Metadata.Api;
using Pelco.Media.Pipeline;

namespace Pelco.Media.Common
{
    public enum MimeType { ONVIF_APPLICATION }
}

namespace Pelco.Media.Metadata
{
    public class PlayerConfiguration
    {
        public Uri Uri { get; set; }
        public Common.MimeType TypeFilter { get; set; }
        public IPipelineFactory PipelineFactory { get; set; }
    }

    public class VxMetadataPlayer : ISource, IDisposable
    {
        private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(250);
        private readonly PlayerConfiguration _config;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private MediaPipeline _pipeline;
        private Task _task;

        public PipelineElement Downstream { private get; set; }

        public VxMetadataPlayer(PlayerConfiguration config) => _config = config;

        public void Initialize()
        {
            if (!_config.Uri.IsFile)
                throw new NotSupportedException("Only file:// endpoints are played: " + _config.Uri);
            _pipeline = _config.PipelineFactory.CreatePipeline(this, true);
        }

        /// <summary>
        /// The TCP preference is ignored, and reading starts at the file's current end, so only
        /// documents appended after Start reach the pipeline.
        /// </summary>
        public void Start(bool usePreferTcp)
        {
            var path = _config.Uri.LocalPath;
            var position = File.Exists(path) ? new FileInfo(path).Length : 0;
            _task = Task.Run(() => Follow(path, position, _cts.Token));
        }

        private async Task Follow(string path, long position, CancellationToken token)
        {
            var pending = "";
            while (!token.IsCancellationRequested)
            {
                try
                {
                    if (File.Exists(path))
                        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        {
                            stream.Position = position;
                            pending += new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                            position = stream.Length;
                        }

                    int start, next;
                    while ((start = pending.IndexOf("<?xml", StringComparison.Ordinal)) >= 0)
                    {
                        next = pending.IndexOf("<?xml", start + 5, StringComparison.Ordinal);
                        var doc = next < 0 ? pending.Substring(start) : pending.Substring(start, next - start);
                        if (next < 0 && !IsWhole(doc))
                            break;
                        pending = next < 0 ? "" : pending.Substring(next);
                        Downstream.WriteBuffer(new ByteBuffer(Encoding.UTF8.GetBytes(doc)));
                        await Task.Delay(Interval, token);
                    }
                    await Task.Delay(Interval, token);
                }
                catch (OperationCanceledException) { }
                catch (IOException) { }
            }
        }

        private static bool IsWhole(string doc)
        {
            try { XDocument.Parse(doc); return true; }
            catch { return false; }
        }

        public void Dispose()
        {
            _cts.Cancel();
            try { _task?.Wait(); } catch (AggregateException) { }
            _pipeline?.Stop();
        }
    }
}
