// Stand-in do servidor Dorinateca (admin.dorinateca.org.br), só para testes e corridas locais.
// Arranque: dotnet run --project stubs/DorinatecaServer -- --urls http://127.0.0.1:5080
using ZendeRio.Stubs.Dorinateca;

var i = Array.IndexOf(args, "--urls");
var url = i >= 0 && i + 1 < args.Length ? args[i + 1] : "http://127.0.0.1:5080";

var (app, baseUrl) = await DorinatecaStubServer.StartAsync(url);
Console.WriteLine($"Dorinateca (stand-in) em {baseUrl} — utilizador de teste: {DorinatecaStubServer.TestUser} / {DorinatecaStubServer.TestPassword}");
await app.WaitForShutdownAsync();
