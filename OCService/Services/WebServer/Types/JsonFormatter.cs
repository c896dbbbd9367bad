/*
 * Web API media formatter that reads and writes every .NET type as JSON with Newtonsoft.Json. Both
 * directions use the same settings: null properties are omitted and dates use ISO format. The
 * blocking serialization runs on a thread-pool task. After a response body is written, a
 * disposable value is disposed and a garbage collection is forced.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace OCService.Services.WebServer.Types
{
    internal class JsonFormatter : MediaTypeFormatter
    {
        public JsonFormatter()
        {
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/json"));
        }

        /// <summary>
        /// Claiming every type makes this formatter handle any model. Startup inserts it at index 0
        /// so it wins over the built-in formatters.
        /// </summary>
        public override bool CanReadType(Type type)
        {
            return true;
        }

        public override bool CanWriteType(Type type)
        {
            return true;
        }

        public override Task<object> ReadFromStreamAsync(Type type, Stream readStream, HttpContent content,
            IFormatterLogger formatterLogger)
        {
            // Delegates to the cancellable overload with no cancellation.
            return ReadFromStreamAsync(type, readStream, content, formatterLogger, CancellationToken.None);
        }

        public override Task<object> ReadFromStreamAsync(Type type, Stream readStream, HttpContent content,
            IFormatterLogger formatterLogger, CancellationToken cancellationToken)
        {
            // The token is passed to Task.Run, so it can only prevent the work from starting. It
            // does not interrupt deserialization that is already under way.
            return Task.Run(() =>
            {
                object value = null;

                var serializerSettings = new JsonSerializerSettings
                {
                    NullValueHandling =  NullValueHandling.Ignore,
                    Formatting = Formatting.Indented,
                    Converters = {new IsoDateTimeConverter()}
                };

                // Disposing the reader also closes readStream, so the body cannot be read again
                // after this.
                using (var reader = new StreamReader(readStream))
                {
                    var jsonReader = new JsonTextReader(reader);
                    var ser = JsonSerializer.CreateDefault(serializerSettings);
                    value = ser.Deserialize(jsonReader, type);
                }

                return value;
            }, cancellationToken);
        }

        public override Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content,
            System.Net.TransportContext transportContext)
        {
            return WriteToStreamAsync(type, value, writeStream, content, transportContext, CancellationToken.None);
        }

        public override async Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content,
            System.Net.TransportContext transportContext, CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                var serializerSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    Formatting = Formatting.Indented,
                    Converters = {new IsoDateTimeConverter()}
                };

                // Serializing with the declared type, not the runtime type, keeps the output
                // shaped like what the action declares it returns.
                var strToWrite = JsonConvert.SerializeObject(value, type, serializerSettings);

                var bytes = Encoding.UTF8.GetBytes(strToWrite);

                writeStream.Write(bytes, 0, bytes.Length);

                writeStream.Flush();
            }, cancellationToken);

            // Runs after the write completes. A returned IDisposable object is disposed here, so
            // an action must not keep using an object it has returned.
            if (value != null)
            {
                if (value is IDisposable theValue)
                {
                    theValue.Dispose();
                }

                value = null;

                GC.Collect();
            }
        }
    }
}
