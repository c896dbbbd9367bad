// Stand-in for Pelco.Media's pipeline (Pelco.Media.Pipeline, Pelco.Media.Metadata.Api): buffers flow source -> transform -> sink.
using System.Collections.Generic;
using System.Text;
using Pelco.Media.Pipeline;

namespace Pelco.Media.Pipeline
{
    public class ByteBuffer
    {
        private readonly byte[] _data;

        public ByteBuffer(byte[] data) => _data = data;

        public string ToString(Encoding encoding) => encoding.GetString(_data);
    }

    public abstract class PipelineElement
    {
        internal PipelineElement Downstream;

        public abstract bool WriteBuffer(ByteBuffer buffer);

        public virtual void Stop() { }
    }

    public abstract class TransformBase : PipelineElement
    {
        protected bool PushBuffer(ByteBuffer buffer) => Downstream?.WriteBuffer(buffer) ?? false;
    }

    public abstract class SinkBase : PipelineElement { }

    public interface ISource
    {
        PipelineElement Downstream { set; }
    }

    public class MediaPipeline
    {
        private readonly List<PipelineElement> _elements = new List<PipelineElement>();
        private ISource _source;

        public static MediaPipeline CreateBuilder() => new MediaPipeline();

        public MediaPipeline Source(ISource source) { _source = source; return this; }

        public MediaPipeline Transform(TransformBase transform) => Add(transform);

        public MediaPipeline Sink(SinkBase sink) => Add(sink);

        public MediaPipeline Build()
        {
            for (var i = 1; i < _elements.Count; i++)
                _elements[i - 1].Downstream = _elements[i];
            _source.Downstream = _elements[0];
            return this;
        }

        public void Stop() => _elements.ForEach(e => e.Stop());

        private MediaPipeline Add(PipelineElement element) { _elements.Add(element); return this; }
    }
}

namespace Pelco.Media.Metadata.Api
{
    public interface IPipelineFactory
    {
        MediaPipeline CreatePipeline(ISource src, bool isLive);
    }
}
