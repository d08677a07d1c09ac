/*
 * Builds and runs the web API. It binds AppSettings, registers a SQLite DatabaseContext, the
 * repositories and scoped services, AutoMapper, controllers, SignalR, JWT bearer authentication
 * and a Swagger document. After Build it creates the mqttcerts folder, migrates the database and
 * seeds a first admin inside one scope, and only then adds middleware and maps endpoints. The
 * order matters in two places: migration must run before the user query touches the tables, and
 * UseAuthentication must precede UseAuthorization so a principal exists when authorization is
 * checked.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi;
using RTLS.Api.Entities;
using RTLS.Api.Helpers;
using RTLS.Api.Hubs;
using RTLS.Api.Models;
using RTLS.Api.Models.Users;
using RTLS.Api.Repositories;
using RTLS.Api.Services;
using System;
using System.IO;
using System.Linq;
using System.Text;

var builder = WebApplication.CreateBuilder(args);

var appSettingsSection = builder.Configuration.GetSection("AppSettings");
// Configure binds the section for consumers of IOptions<AppSettings>; the signing key below reads
// the same section directly, since options cannot be resolved before Build.
builder.Services.Configure<AppSettings>(appSettingsSection);

// The tests replace DefaultConnection with a temporary SQLite file per ApiFactory, so this is the
// only place the provider is chosen.
builder.Services.AddDbContext<DatabaseContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("DefaultConnection")));

// Open generic registration: any IRepository<T> resolves to Repository<T>, which is how
// AccessLevelService receives IRepository<AccessLevel> without its own line here.
builder.Services.AddScoped(typeof(IRepository<>), typeof(Repository<>));
builder.Services.AddScoped<IUserRepository, UserRepository>();
// Scoped services get one instance per request and share that request's DatabaseContext.
builder.Services.AddScoped<IUserService, UserService>();
builder.Services.AddScoped<IAccessLevelService, AccessLevelService>();
builder.Services.AddScoped<IBeaconService, BeaconService>();
builder.Services.AddScoped<IBeaconGroupService, BeaconGroupService>();
builder.Services.AddScoped<IBeaconLocalService, BeaconLocalService>();
builder.Services.AddScoped<IFileStorageService, FileStorageService>();
builder.Services.AddScoped<IGatewayService, GatewayService>();
builder.Services.AddScoped<ILicenseService, LicenseService>();
builder.Services.AddScoped<ILocalService, LocalService>();
builder.Services.AddScoped<ILocalPropertiesService, LocalPropertiesService>();
builder.Services.AddScoped<INotificationService, NotificationService>();
builder.Services.AddScoped<IRtlsService, RtlsService>();
builder.Services.AddScoped<ISystemLogService, SystemLogService>();
builder.Services.AddScoped<ITrainService, TrainService>();

builder.Services.AddAutoMapper(typeof(AutoMapperProfile));
builder.Services.AddControllers();
builder.Services.AddSignalR();

// Tokens are signed by UserController with the ASCII bytes of AppSettings:Secret.
var key = Encoding.ASCII.GetBytes(appSettingsSection.Get<AppSettings>().Secret);
// Only the signature is checked against the shared key; issuer and audience are not validated, and
// the remaining checks keep their library defaults.
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
    .AddJwtBearer(options =>
    {
        options.TokenValidationParameters = new TokenValidationParameters
        {
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = new SymmetricSecurityKey(key),
            ValidateIssuer = false,
            ValidateAudience = false
        };
    });
builder.Services.AddAuthorization();

var contact = builder.Configuration.GetSection("ApiDocumentation:Contact").Get<ApiDocumentationModel.Contact>();
var license = builder.Configuration.GetSection("ApiDocumentation:License").Get<ApiDocumentationModel.License>();
// Both Url values must be absolute, because new Uri(string) throws on a relative one.
builder.Services.AddSwaggerGen(options => options.SwaggerDoc("v1", new OpenApiInfo
{
    Title = "RTLS.Api",
    Version = "v1",
    Contact = new OpenApiContact { Name = contact.Name, Email = contact.Email, Url = new Uri(contact.Url) },
    License = new OpenApiLicense { Name = license.Name, Url = new Uri(license.Url) }
}));

var app = builder.Build();

// Broker certificate uploads are saved under ./mqttcerts.
Directory.CreateDirectory("mqttcerts");

// DatabaseContext and IUserService are scoped, so startup work resolves them from a scope of its
// own that is disposed afterwards.
using (var scope = app.Services.CreateScope())
{
    // Migrate applies pending migrations, creating the SQLite file if it is absent.
    scope.ServiceProvider.GetRequiredService<DatabaseContext>().Database.Migrate();

    // Only an admin can register users, so an empty database gets the first admin from the settings.
    var userService = scope.ServiceProvider.GetRequiredService<IUserService>();
    // Seeding runs only while the user table is empty; once any user exists, the FirstAdmin
    // settings are ignored even if they change.
    if (!(await userService.GetAllAsync()).Any())
    {
        var firstAdmin = builder.Configuration.GetSection("FirstAdmin").Get<RegisterModel>();
        var user = scope.ServiceProvider.GetRequiredService<IMapper>().Map<User>(firstAdmin);
        // The role is set after mapping, so the settings cannot choose it; the password goes to
        // CreateAsync separately rather than through the mapped entity.
        user.Role = RoleType.AdminRoleName;
        await userService.CreateAsync(user, firstAdmin.Password);
    }
}

app.UseSwagger();
app.UseSwaggerUI();

app.UseAuthentication();
app.UseAuthorization();

app.MapControllers();
// ApiFactory.ListenAsync connects to this same path.
app.MapHub<NotificationHub>("/notificationHub");

app.Run();
