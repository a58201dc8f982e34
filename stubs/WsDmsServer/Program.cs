// Stand-in for the WsDms server: serves GWsDms and GWsAdmin over SOAP, keeping files as real files
// under the data folder and users in memory.
using SoapCore;
using WsDmsServer;

var builder = WebApplication.CreateBuilder(args);
WsDmsStore.DataFolder = Path.GetFullPath(builder.Configuration["DataFolder"]);
WsDmsStore.CertificateFolder = Path.GetFullPath(builder.Configuration["CertificateFolder"]);
WsDmsStore.AdminName = builder.Configuration["AdminName"];
WsDmsStore.AdminPassword = builder.Configuration["AdminPassword"];
Directory.CreateDirectory(WsDmsStore.DataFolder);
builder.Services.AddSoapCore();
builder.Services.AddSingleton<GWsDmsService>();
builder.Services.AddSingleton<GWsAdminService>();
var app = builder.Build();
((IApplicationBuilder)app).UseSoapEndpoint<GWsDmsService>("/GWsDms.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
((IApplicationBuilder)app).UseSoapEndpoint<GWsAdminService>("/GWsAdmin.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
app.Run();
