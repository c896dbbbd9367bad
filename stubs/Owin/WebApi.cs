// Stands for Microsoft.AspNet.WebApi.Owin: UseWebApi hands each request (with its OWIN context and user) to
// Web API's HttpServer and writes back its response; GetOwinContext gives a controller the OWIN context.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Routing;
using Microsoft.Owin;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        internal const string OwinContextKey = "MS_OwinContext";

        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            configuration.Services.Replace(typeof(IAssembliesResolver), new LoadableAssembliesResolver());
            var server = new HttpMessageInvoker(new HttpServer(configuration));

            return app.Use(async (ctx, next) =>
            {
                var listener = ctx.Request.Listener;
                var request = new HttpRequestMessage(new HttpMethod(listener.HttpMethod), listener.Url)
                {
                    Content = new StreamContent(listener.InputStream)
                };
                foreach (string name in listener.Headers)
                {
                    var values = listener.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values))
                        request.Content.Headers.TryAddWithoutValidation(name, values);
                }
                request.Properties[OwinContextKey] = ctx;
                request.SetRequestContext(new HttpRequestContext
                {
                    Configuration = configuration,
                    Principal = ctx.Authentication.User,
                    Url = new UrlHelper(request),
                    VirtualPathRoot = "/"
                });

                using (var response = await server.SendAsync(request, CancellationToken.None))
                {
                    ctx.Response.StatusCode = (int)response.StatusCode;
                    foreach (var header in response.Headers)
                    foreach (var value in header.Value)
                        ctx.Response.Headers.Add(header.Key, value);
                    if (response.Content == null) return;
                    var body = await response.Content.ReadAsByteArrayAsync();
                    // Of the response's content headers only Content-Type is copied; others such
                    // as Content-Disposition are dropped, and Content-Length is set from the
                    // buffered body.
                    ctx.Response.ContentType = response.Content.Headers.ContentType?.ToString();
                    ctx.Response.ContentLength64 = body.Length;
                    await ctx.Response.OutputStream.WriteAsync(body, 0, body.Length);
                }
            });
        }

        // Controllers are looked for only in assemblies whose types load: under Mono the WPF stand-ins' types don't.
        private class LoadableAssembliesResolver : IAssembliesResolver
        {
            public ICollection<Assembly> GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(Loads).ToList();

            private static bool Loads(Assembly assembly)
            {
                try { return assembly.GetTypes() != null; }
                catch (Exception) { return false; }
            }
        }
    }
}

namespace System.Net.Http
{
    public static class OwinHttpRequestMessageExtensions
    {
        public static OwinContext GetOwinContext(this HttpRequestMessage request)
        {
            return (OwinContext)request.Properties[Owin.WebApiAppBuilderExtensions.OwinContextKey];
        }
    }
}
