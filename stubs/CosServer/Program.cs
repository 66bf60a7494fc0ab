// Stand-in for the Tencent COS bucket service (outside service, can't be had): a local S3-compatible object store
// with path-style addresses /{bucket}/{key}: HEAD bucket, PUT / GET / HEAD object. Objects are files under --dir=
// (default: a folder in the temp directory); any bucket answers, signatures are not checked.
// Listens on 127.0.0.1 (--port=, default 5396); the program's QWX_COS_ENDPOINT=http://127.0.0.1:5396 points at it.
var port = args.Where(a => a.StartsWith("--port=")).Select(a => int.Parse(a["--port=".Length..])).LastOrDefault(5396);
var root = args.Where(a => a.StartsWith("--dir=")).Select(a => a["--dir=".Length..]).LastOrDefault(Path.Combine(Path.GetTempPath(), "cos-standin"));
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();

string PathOf(string bucket, string key) =>
    Path.GetFullPath(Path.Combine(root, bucket, key)) is var p && p.StartsWith(Path.GetFullPath(root)) ? p : throw new BadHttpRequestException("bad key");
IResult NoSuchKey() => Results.Content("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Error><Code>NoSuchKey</Code><Message>The specified key does not exist.</Message></Error>", "application/xml", statusCode: 404);

app.MapMethods("/{bucket}", new[] { "HEAD" }, () => Results.Ok());
app.MapPut("/{bucket}/{**key}", async (string bucket, string key, HttpRequest request) =>
{
    var path = PathOf(bucket, key);
    Directory.CreateDirectory(Path.GetDirectoryName(path)!);
    await using (var file = File.Create(path)) await request.Body.CopyToAsync(file);
    return Results.Ok();
});
app.MapMethods("/{bucket}/{**key}", new[] { "GET", "HEAD" }, (string bucket, string key) =>
    File.Exists(PathOf(bucket, key)) ? Results.File(PathOf(bucket, key), "application/octet-stream") : NoSuchKey());

app.Run();
