// Stand-in for the online feed-sync service that the library ZalbeRio.NewsGatorAPI's Sync calls.
// Start: dotnet SyncService.dll --urls http://127.0.0.1:PORT [--data FOLDER] [--accounts FILE] [--latest VERSION] [--feeds DIR]
// FOLDER (default: data beside the dll) gets state.json and outbox.txt; FILE (default: accounts.txt
// beside the dll) lists "user password" lines; VERSION (default 0.0.0) is what CheckForUpdates
// compares with. Endpoints: /feed, /subscription, /postItem, /location, /utility, each behind
// HTTP Basic authentication. DIR, when given, is served at /feeds/ without authentication, as the web
// sites that feeds, OPML files and media come from.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.AspNetCore.StaticFiles;
using SoapCore;

namespace SyncService
{
	static class Program
	{
		static void Main(string[] args)
		{
			WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
			IConfiguration config = builder.Configuration;
			Store store = new Store(config["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"),
				config["accounts"] ?? Path.Combine(AppContext.BaseDirectory, "accounts.txt"), Version.Parse(config["latest"] ?? "0.0.0"));
			builder.Services.AddSingleton(store);
			builder.Services.AddHttpContextAccessor();
			builder.Services.AddSoapCore();
			builder.Services.AddSingleton<Service>();
			builder.Services.AddSingleton<IFeedService>(s => s.GetService<Service>());
			builder.Services.AddSingleton<ISubscriptionService>(s => s.GetService<Service>());
			builder.Services.AddSingleton<IPostItemService>(s => s.GetService<Service>());
			builder.Services.AddSingleton<ILocationService>(s => s.GetService<Service>());
			builder.Services.AddSingleton<IUtilityService>(s => s.GetService<Service>());
			IApplicationBuilder app = builder.Build();
			if (config["feeds"] != null)
			{
				FileExtensionContentTypeProvider types = new FileExtensionContentTypeProvider();
				types.Mappings[".rss"] = "application/rss+xml";
				types.Mappings[".atom"] = "application/atom+xml";
				types.Mappings[".opml"] = "text/xml+opml";
				app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.GetFullPath(config["feeds"])),
					RequestPath = "/feeds", ContentTypeProvider = types, ServeUnknownFileTypes = true });
			}
			app.Use(async (context, next) =>
			{
				string user = store.Authenticate(context.Request.Headers.Authorization);
				if (user == null)
				{
					context.Response.StatusCode = StatusCodes.Status401Unauthorized;
					context.Response.Headers.WWWAuthenticate = "Basic realm=\"sync\"";
					return;
				}
				context.Items["user"] = user;
				await next();
			});
			app.UseSoapEndpoint<IFeedService>("/feed", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
			app.UseSoapEndpoint<ISubscriptionService>("/subscription", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
			app.UseSoapEndpoint<IPostItemService>("/postItem", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
			app.UseSoapEndpoint<ILocationService>("/location", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
			app.UseSoapEndpoint<IUtilityService>("/utility", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
			((WebApplication)app).Run();
		}
	}
}
