// Stands for Owin (IAppBuilder) and Microsoft.Owin.Hosting (WebApp.Start): the startup class's pipeline served over HttpListener.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>
        /// This stub's Use takes one typed delegate of context and next. Owin's IAppBuilder.Use
        /// instead takes an object middleware plus params object arguments.
        /// </summary>
        IAppBuilder Use(Func<OwinContext, Func<Task>, Task> middleware);
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        public static IDisposable Start<TStartup>(string url)
        {
            var app = new AppBuilder();
            typeof(TStartup).GetMethod("Configuration").Invoke(Activator.CreateInstance<TStartup>(), new object[] { app });
            return new Server(url, app.Build());
        }

        private class AppBuilder : global::Owin.IAppBuilder
        {
            private readonly List<Func<OwinContext, Func<Task>, Task>> _items = new List<Func<OwinContext, Func<Task>, Task>>();

            public global::Owin.IAppBuilder Use(Func<OwinContext, Func<Task>, Task> middleware)
            {
                _items.Add(middleware);
                return this;
            }

            public Func<OwinContext, Task> Build()
            {
                Func<OwinContext, Task> app = ctx => { ctx.Response.StatusCode = 404; return Task.CompletedTask; };
                for (var i = _items.Count - 1; i >= 0; i--)
                {
                    var (mw, next) = (_items[i], app);
                    app = ctx => mw(ctx, () => next(ctx));
                }
                return app;
            }
        }

        private class Server : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();

            public Server(string url, Func<OwinContext, Task> app)
            {
                _listener.Prefixes.Add(url);
                _listener.Start();
                Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext c;
                        try { c = await _listener.GetContextAsync(); }
                        catch (Exception) { continue; }
                        _ = Task.Run(async () =>
                        {
                            try { await app(new OwinContext(c)); }
                            catch (Exception) { c.Response.StatusCode = 500; }
                            finally { c.Response.Close(); }
                        });
                    }
                });
            }

            public void Dispose()
            {
                _listener.Stop();
                _listener.Close();
            }
        }
    }
}
