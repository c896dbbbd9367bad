// Stands for Swashbuckle.Core: a Swagger 2.0 description of the Web API, built from its ApiExplorer, at
// swagger/docs/{apiVersion}, and a plain page at swagger/ui/index that lists it.
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Swashbuckle.Application
{
    public class SwaggerDocsConfig
    {
        internal string Version, Title;
        internal bool IgnoreObsolete, EnumsAsStrings;

        /// <summary>
        /// The real SingleApiVersion returns an InfoBuilder for adding more API info; this stub
        /// returns nothing and only keeps the version and title.
        /// </summary>
        public void SingleApiVersion(string version, string title) => (Version, Title) = (version, title);

        public void IgnoreObsoleteActions() => IgnoreObsolete = true;

        public void DescribeAllEnumsAsStrings() => EnumsAsStrings = true;

        internal JObject Build(HttpRequestMessage request, HttpConfiguration config)
        {
            var defs = new JObject();
            var paths = new JObject();
            foreach (var d in config.Services.GetApiExplorer().ApiDescriptions)
            {
                if (IgnoreObsolete && d.ActionDescriptor.GetCustomAttributes<ObsoleteAttribute>().Any()) continue;
                var template = "/" + d.Route.RouteTemplate;
                var parameters = new JArray();
                foreach (var p in d.ParameterDescriptions)
                {
                    var type = p.ParameterDescriptor.ParameterType;
                    if (p.Source == ApiParameterSource.FromBody)
                        parameters.Add(new JObject { ["name"] = p.Name, ["in"] = "body", ["required"] = true, ["schema"] = Schema(type, defs) });
                    else if (template.Contains("{" + p.Name + "}"))
                        parameters.Add(Param(p.Name, "path", true, type, defs));
                    else if (Schema(type, defs)["$ref"] == null)
                        parameters.Add(Param(p.Name, "query", !p.ParameterDescriptor.IsOptional, type, defs));
                    else
                        foreach (var prop in type.GetProperties())
                            parameters.Add(Param(JsonName(prop), "query", false, prop.PropertyType, defs));
                }
                var response = new JObject { ["description"] = "OK" };
                var responseType = d.ResponseDescription.ResponseType ?? d.ResponseDescription.DeclaredType;
                if (responseType != null && !typeof(IHttpActionResult).IsAssignableFrom(responseType) &&
                    !typeof(HttpResponseMessage).IsAssignableFrom(responseType))
                    response["schema"] = Schema(responseType, defs);
                var path = (JObject)(paths[template] ?? (paths[template] = new JObject()));
                path[d.HttpMethod.Method.ToLowerInvariant()] = new JObject
                {
                    ["tags"] = new JArray(d.ActionDescriptor.ControllerDescriptor.ControllerName),
                    ["operationId"] = d.ActionDescriptor.ControllerDescriptor.ControllerName + "_" + d.ActionDescriptor.ActionName,
                    ["produces"] = new JArray("application/json"),
                    ["parameters"] = parameters,
                    ["responses"] = new JObject { ["200"] = response }
                };
            }
            return new JObject
            {
                ["swagger"] = "2.0",
                ["info"] = new JObject { ["version"] = Version, ["title"] = Title },
                ["host"] = request.RequestUri.Authority,
                ["schemes"] = new JArray(request.RequestUri.Scheme),
                ["paths"] = paths,
                ["definitions"] = defs
            };
        }

        private JObject Param(string name, string @in, bool required, Type type, JObject defs)
        {
            var p = new JObject { ["name"] = name, ["in"] = @in, ["required"] = required };
            p.Merge(Schema(type, defs));
            return p;
        }

        private static string JsonName(System.Reflection.PropertyInfo p) =>
            p.GetCustomAttributes(typeof(JsonPropertyAttribute), true).OfType<JsonPropertyAttribute>().FirstOrDefault()?.PropertyName ?? p.Name;

        private JObject Schema(Type type, JObject defs)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return EnumsAsStrings
                    ? new JObject { ["type"] = "string", ["enum"] = new JArray(Enum.GetNames(type)) }
                    : new JObject { ["type"] = "integer", ["format"] = "int32" };
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.String: return new JObject { ["type"] = "string" };
                case TypeCode.Boolean: return new JObject { ["type"] = "boolean" };
                case TypeCode.DateTime: return new JObject { ["type"] = "string", ["format"] = "date-time" };
                case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16: case TypeCode.Int32:
                    return new JObject { ["type"] = "integer", ["format"] = "int32" };
                case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                    return new JObject { ["type"] = "integer", ["format"] = "int64" };
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal: return new JObject { ["type"] = "number" };
            }
            if (type == typeof(Guid)) return new JObject { ["type"] = "string", ["format"] = "uuid" };
            var item = type.IsArray ? type.GetElementType() :
                typeof(IEnumerable).IsAssignableFrom(type) ? type.GetInterfaces().Append(type)
                    .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>))?.GetGenericArguments()[0] : null;
            if (item != null) return new JObject { ["type"] = "array", ["items"] = Schema(item, defs) };
            if (defs[type.Name] == null)
            {
                var props = new JObject();
                defs[type.Name] = new JObject { ["type"] = "object", ["properties"] = props };
                foreach (var p in type.GetProperties()) props[JsonName(p)] = Schema(p.PropertyType, defs);
            }
            return new JObject { ["$ref"] = "#/definitions/" + type.Name };
        }
    }

    public class SwaggerUiConfig
    {
        internal string Title;

        public void DocumentTitle(string title) => Title = title;
    }

    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration _config;
        private readonly SwaggerDocsConfig _docs;

        internal SwaggerEnabledConfiguration(HttpConfiguration config, SwaggerDocsConfig docs) => (_config, _docs) = (config, docs);

        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure)
        {
            var ui = new SwaggerUiConfig();
            configure(ui);
            // The page at swagger/ui/index here is plain HTML that lists each operation and links
            // to the docs; the real Swashbuckle serves the interactive swagger-ui assets under
            // swagger/ui/{*assetPath}.
            _config.Routes.MapHttpRoute("swagger_ui", "swagger/ui/index", null, null, new Handler(request =>
            {
                var doc = _docs.Build(request, _config);
                var title = WebUtility.HtmlEncode(ui.Title);
                var html = new StringBuilder($"<html><head><title>{title}</title></head><body><h1>{title}</h1>" +
                    $"<p><a href=\"/swagger/docs/{_docs.Version}\">/swagger/docs/{_docs.Version}</a></p><ul>");
                foreach (var path in (JObject)doc["paths"])
                foreach (var op in (JObject)path.Value)
                    html.Append($"<li>{op.Key.ToUpperInvariant()} {WebUtility.HtmlEncode(path.Key)}</li>");
                return new StringContent(html.Append("</ul></body></html>").ToString(), Encoding.UTF8, "text/html");
            }));
        }
    }

    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration config, Action<SwaggerDocsConfig> configure)
        {
            var docs = new SwaggerDocsConfig();
            configure(docs);
            // The apiVersion in the request is never checked here, so every version gets the same
            // document; the real Swashbuckle answers an unknown version with 404.
            config.Routes.MapHttpRoute("swagger_docs", "swagger/docs/{apiVersion}", null, null, new Handler(request =>
                new StringContent(docs.Build(request, config).ToString(), Encoding.UTF8, "application/json")));
            return new SwaggerEnabledConfiguration(config, docs);
        }
    }

    internal class Handler : HttpMessageHandler
    {
        private readonly Func<HttpRequestMessage, HttpContent> _content;

        public Handler(Func<HttpRequestMessage, HttpContent> content) => _content = content;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage { Content = _content(request) });
    }
}
