// Stand-in for the AI image-analysis web services (OpenAI, Gemini, OpenRouter) that the Analyze image
// tool calls: none can be reached here. A small HTTP server on 127.0.0.1 answers the OpenAI-style
// requests the tool sends (models list, Chat Completions, Responses) through the tool's custom base URL,
// and describes the image from its own pixels: its size and dominant colours.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using SkiaSharp;

namespace VelveVik.Stubs;

public sealed class ImageAnalysisServer : IDisposable
{
    public const string ModelName = "velvevik-stand-in";

    private readonly HttpListener _listener = new();

    /// <summary>The address to put in the tool's custom base URL, e.g. http://127.0.0.1:5123.</summary>
    public string BaseUrl { get; }

    private ImageAnalysisServer(int port)
    {
        BaseUrl = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(BaseUrl + "/");
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    /// <summary>Starts a server on a free loopback port.</summary>
    public static ImageAnalysisServer Start()
    {
        using TcpListener probe = new(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return new ImageAnalysisServer(port);
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            try
            {
                string path = context.Request.Url!.AbsolutePath.TrimEnd('/');
                JsonNode? request = context.Request.HasEntityBody ? JsonNode.Parse(await new StreamReader(context.Request.InputStream).ReadToEndAsync()) : null;
                JsonObject answer = path switch
                {
                    "/v1/models" => new JsonObject { ["data"] = new JsonArray(new JsonObject { ["id"] = ModelName }) },
                    "/v1/chat/completions" => Chat(Describe(request)),
                    "/v1/responses" => Responses(Describe(request)),
                    _ => throw new FileNotFoundException(path)
                };
                await WriteAsync(context, 200, answer);
            }
            catch (Exception e)
            {
                await WriteAsync(context, e is FileNotFoundException ? 404 : 400, new JsonObject { ["error"] = new JsonObject { ["message"] = e.Message } });
            }
        }
    }

    private static JsonObject Chat(string text) => new()
    {
        ["choices"] = new JsonArray(new JsonObject { ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = text } })
    };

    private static JsonObject Responses(string text) => new()
    {
        ["output_text"] = text,
        ["output"] = new JsonArray(new JsonObject
        {
            ["type"] = "message",
            ["content"] = new JsonArray(new JsonObject { ["type"] = "output_text", ["text"] = text })
        })
    };

    /// <summary>The image of the request (its first data: URL) described by size and its three most frequent colours.</summary>
    private static string Describe(JsonNode? request)
    {
        string dataUrl = FindDataUrl(request) ?? throw new InvalidDataException("The request holds no image.");
        using SKBitmap bitmap = SKBitmap.Decode(Convert.FromBase64String(dataUrl[(dataUrl.IndexOf(',') + 1)..]))
            ?? throw new InvalidDataException("The image cannot be decoded.");
        // Colours are counted in 16 steps per channel, so near shades count as one.
        Dictionary<int, int> counts = [];
        for (int y = 0; y < bitmap.Height; y++)
        {
            for (int x = 0; x < bitmap.Width; x++)
            {
                SKColor c = bitmap.GetPixel(x, y);
                int key = (c.Red >> 4) << 8 | (c.Green >> 4) << 4 | c.Blue >> 4;
                counts[key] = counts.GetValueOrDefault(key) + 1;
            }
        }

        int total = bitmap.Width * bitmap.Height;
        IEnumerable<string> colours = counts.OrderByDescending(pair => pair.Value).Take(3).Select(pair =>
            $"#{(pair.Key >> 8 & 15) * 17:X2}{(pair.Key >> 4 & 15) * 17:X2}{(pair.Key & 15) * 17:X2} ({100.0 * pair.Value / total:0}%)");
        return $"The image is {bitmap.Width} × {bitmap.Height} pixels. Its dominant colours are {string.Join(", ", colours)}.";
    }

    private static string? FindDataUrl(JsonNode? node) => node switch
    {
        JsonValue value when value.TryGetValue(out string? text) && text.StartsWith("data:image/", StringComparison.Ordinal) => text,
        JsonObject obj => obj.Select(pair => FindDataUrl(pair.Value)).FirstOrDefault(url => url is not null),
        JsonArray array => array.Select(FindDataUrl).FirstOrDefault(url => url is not null),
        _ => null
    };

    private static async Task WriteAsync(HttpListenerContext context, int status, JsonObject body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    public void Dispose()
    {
        _listener.Stop();
        _listener.Close();
    }
}
