// 替身：weather.com.cn（www 与 i 两个主机）的小型可用替代。在 127.0.0.1 上按请求的路径送出 --root 文件夹里的文件，
// 不论请求指明哪个主机（也接受经代理发来的完整地址），没有的文件回 404。
// 用法：dotnet run --project stubs/WeatherServer -- --root 文件夹 --urls http://127.0.0.1:8080
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.FileProviders;

WebApplication app = WebApplication.Create(args);
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.GetFullPath(app.Configuration["root"])) });
app.Run();
