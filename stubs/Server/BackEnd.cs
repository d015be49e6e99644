// Stand-in for the app's back-end web service: starts it on a url (https with server.pfx), serving the same
// API under /mobileapi/ and /qsrmobileapi/, its state seeded from seed.json.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public static class BackEnd
    {
        /// <summary>The state of the server last started.</summary>
        public static State State { get; private set; }

        /// <summary>Starts the server and returns it running; app.Urls holds the bound address (port 0 picks one).</summary>
        public static WebApplication Start(string url)
        {
            var folder = Path.GetDirectoryName(typeof(BackEnd).Assembly.Location);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = folder });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url).ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https =>
                https.ServerCertificate = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(folder, "server.pfx"), "")));
            var app = builder.Build();
            var state = State = State.Load(Path.Combine(folder, "seed.json"));

            // An app older than the minimum version is told to update (426); its error log still gets through.
            app.Use(async (context, next) =>
            {
                var version = context.Request.Headers["X-App-Version"].ToString();
                if (version != "" && !context.Request.Path.Value.EndsWith("/errorlog") && Older(version, state.MinimumAppVersion))
                {
                    context.Response.StatusCode = StatusCodes.Status426UpgradeRequired;
                    return;
                }
                await next();
            });

            // Each route class (Routes/*.cs) maps its routes with a static Map(RouteGroupBuilder, State).
            var maps = typeof(BackEnd).Assembly.GetTypes()
                .Select(t => t.GetMethod("Map", new[] { typeof(RouteGroupBuilder), typeof(State) })).Where(m => m != null).ToList();
            foreach (var basePath in new[] { "/mobileapi", "/qsrmobileapi" })
            {
                var api = app.MapGroup(basePath);
                maps.ForEach(map => map.Invoke(null, new object[] { api, state }));
            }
            app.Start();
            return app;
        }

        static bool Older(string version, string minimum)
        {
            Version Parse(string v) => Version.Parse(string.Join(".", (v + ".0.0.0").Split('.')[..4]));
            return Parse(version) < Parse(minimum);
        }
    }
}
