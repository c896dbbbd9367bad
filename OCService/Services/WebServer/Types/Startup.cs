/*
 * OWIN startup for the embedded web server. It builds the request pipeline in order: cookie
 * authentication first, then static files under /web, then Web API. The Web API part uses a Unity
 * child container for dependency resolution, the custom JSON formatter, Swagger documentation, and
 * both conventional and attribute routes.
 */
using System.Net.Http;
using System.Web.Http;
using Swashbuckle.Application;
using OCCommon.Services.ServiceFactory;
using Prism.Ioc;
using Owin;
using Unity;
using Unity.WebApi;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using System;
using Microsoft.Owin.Security.Cookies;

namespace OCService.Services.WebServer.Types
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            // Registered first so the cookie principal exists before the file server and the
            // controllers see the request. Sliding expiration renews the 7-day lifetime while the
            // cookie is in use.
            app.UseCookieAuthentication(new CookieAuthenticationOptions
            {
                AuthenticationType = Const.ApplicationCookie,
                SlidingExpiration = true,
                ExpireTimeSpan = System.TimeSpan.FromDays(7),

                CookieName = Const.CookieName,
            });

            var config = new HttpConfiguration();

            // The child container inherits the parent's registrations. Anything registered through
            // the resolver lands in the child and does not leak into the application container.
            var unityContainer = ContainerLocator.Container.Resolve<IServiceFactorySvc>().Resolve<IUnityContainer>().CreateChildContainer();

            config.DependencyResolver = new UnityDependencyResolver(unityContainer);

            config.Formatters.Insert(0, new JsonFormatter());

            config.EnableSwagger(c =>
            {
                c.IgnoreObsoleteActions();
                c.SingleApiVersion("v1", Const.Title);

                c.DescribeAllEnumsAsStrings();
            })
            .EnableSwaggerUi(c =>
            {
                c.DocumentTitle(Const.Title);
            });

            var options = new FileServerOptions
            {
                EnableDefaultFiles = true,
                RequestPath = new Microsoft.Owin.PathString(@"/web"),
                FileSystem = new PhysicalFileSystem("Services/WebServer/Html"),
                EnableDirectoryBrowsing = false
            };
            
            app.UseFileServer(options);

            // The conventional route maps only a bare "/{controller}". Any richer path must come
            // from route attributes registered on the next line.
            config.Routes.MapHttpRoute(
                Const.Title,
                "{controller}"
                );

            config.MapHttpAttributeRoutes();

            app.UseWebApi(config);
        }
    }
}
