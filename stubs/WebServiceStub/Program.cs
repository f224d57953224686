// Stand-in for the EstImage, MoneyWorks export and Xero export web services, which can't be had
// here. It serves their SOAP contracts on http://localhost:5085 from a JSON file: the one given as
// --data PATH, else data.json beside it.
using SoapCore;
using WebServiceStub;

var builder = WebApplication.CreateBuilder(args);
var dataPath = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
builder.Services.AddSingleton(StubData.Load(dataPath));
builder.Services.AddSingleton<EstImageService>();
builder.Services.AddSingleton<ExportMoneyWorksService>();
builder.Services.AddSingleton<ExportXeroService>();
builder.Services.AddSoapCore();

var app = builder.Build();
((IApplicationBuilder)app).UseSoapEndpoint<EstImageService>("/EstImageService.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
((IApplicationBuilder)app).UseSoapEndpoint<ExportMoneyWorksService>("/ExportMoneyWorksService.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
((IApplicationBuilder)app).UseSoapEndpoint<ExportXeroService>("/ExportXeroService.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
app.Run("http://localhost:5085");
