/*
 * Holds the settings types for image analysis, a converter that shows enum values by localized
 * names, and the service that talks to each provider. AnalyzeImageService checks the key with
 * RequireKey before any request. It then builds a request URL and JSON body in the shape that
 * provider expects and sends it through SendAsync. Finally it reads the answer text out of the
 * parsed reply. GetModelsAsync lists the model names, and TestConnectionAsync reuses it only for
 * its success or failure. A failed HTTP status becomes an HttpRequestException carrying the status
 * code and the service's error message when the body has one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Data.Converters;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools
{
    /// <summary>
    /// The declaration order is the order the options dialog lists the providers.
    /// </summary>
    public enum AIProvider
    {
        /// <summary>OpenAI's Responses API.</summary>
        OpenAI,
        /// <summary>OpenAI's Chat Completions API, which OpenAI-compatible servers also answer.</summary>
        OpenAILegacy,
        Gemini,
        OpenRouter
    }

    /// <summary>
    /// Sent only to the Responses API, as the lowercased name; Minimal becomes "minimal".
    /// </summary>
    public enum AIReasoningEffort
    {
        Minimal,
        Low,
        Medium,
        High
    }

    /// <summary>
    /// Sent only to the Responses API as text.verbosity; Medium becomes "medium".
    /// </summary>
    public enum AIVerbosity
    {
        Low,
        Medium,
        High
    }

    /// <summary>The image analysis settings, kept by the host between runs.</summary>
    public class AIOptions
    {
        public AIProvider Provider { get; set; } = AIProvider.OpenAI;
        public string? OpenAIKey { get; set; }
        public string OpenAIModel { get; set; } = "gpt-5-mini";

        /// <summary>Another OpenAI-compatible server instead of api.openai.com; empty for OpenAI itself.</summary>
        public string? OpenAICustomURL { get; set; }
        public AIReasoningEffort ReasoningEffort { get; set; } = AIReasoningEffort.Minimal;
        public AIVerbosity Verbosity { get; set; } = AIVerbosity.Medium;
        public string? GeminiKey { get; set; }
        public string GeminiModel { get; set; } = "gemini-2.5-flash";
        public string? OpenRouterKey { get; set; }
        public string OpenRouterModel { get; set; } = "openai/gpt-5-mini";
        public bool CaptureRegionIfImageNull { get; set; }
        public bool ExecuteAutomatically { get; set; }
        public bool CopyResult { get; set; }
        /// <summary>
        /// The options dialog does not edit the prompt, so it keeps this localized default unless
        /// the host sets another.
        /// </summary>
        public string Prompt { get; set; } = Strings.AIOptions_What_is_in_this_image;
    }

    /// <summary>Shows enum values (providers, effort, verbosity ...) by their localized names.</summary>
    public class LocalizedDisplayConverter : IValueConverter
    {
        /// <summary>
        /// Non-enum values pass through unchanged. An enum is looked up by its member name alone,
        /// so AIReasoningEffort.Low and AIVerbosity.Low share the key
        /// "LocalizedDisplayConverter_Low". A missing resource falls back to the plain member name.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not Enum item)
            {
                return value;
            }

            // OpenAILegacy gets its own key name rather than its member name.
            string name = item is AIProvider.OpenAILegacy ? "OpenAI_legacy" : item.ToString();
            return Strings.ResourceManager.GetString("LocalizedDisplayConverter_" + name, culture) ?? item.ToString();
        }

        /// <summary>
        /// One-way only; a two-way binding through this converter would throw.
        /// </summary>
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Asks an AI web service about an image: OpenAI (or a compatible server), Gemini or OpenRouter.</summary>
    public class AnalyzeImageService
    {
        /// <summary>
        /// One client is shared by every request; a request that takes longer than three minutes
        /// fails with a timeout.
        /// </summary>
        private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromMinutes(3) };

        private static string OpenAIBase(AIOptions options)
        {
            // A custom address is trimmed and stripped of trailing slashes. If it then ends in
            // "/v1" it is kept as is; otherwise "/v1" is added. So an address ending "/v1/" and
            // one ending without "/v1" both end in "/v1".
            string root = string.IsNullOrWhiteSpace(options.OpenAICustomURL) ? "https://api.openai.com" : options.OpenAICustomURL.Trim().TrimEnd('/');
            return root.EndsWith("/v1", StringComparison.Ordinal) ? root : root + "/v1";
        }

        /// <summary>
        /// OpenAI and OpenAILegacy share the OpenAI key.
        /// </summary>
        private static string? KeyFor(AIOptions options, AIProvider provider) => provider switch
        {
            AIProvider.Gemini => options.GeminiKey,
            AIProvider.OpenRouter => options.OpenRouterKey,
            _ => options.OpenAIKey
        };

        /// <summary>A key is needed except for a custom OpenAI-compatible server, which may not ask for one.</summary>
        private static string? RequireKey(AIOptions options, AIProvider provider)
        {
            string? key = KeyFor(options, provider);
            // A blank key throws, except for either OpenAI provider with a custom address. In that
            // case a null or blank key is returned, and SendAsync then sends no Authorization
            // header.
            if (string.IsNullOrWhiteSpace(key) && !(provider is AIProvider.OpenAI or AIProvider.OpenAILegacy && !string.IsNullOrWhiteSpace(options.OpenAICustomURL)))
            {
                throw new InvalidOperationException(provider switch
                {
                    AIProvider.Gemini => Strings.AnalyzeImageService_Missing_Gemini_API_key,
                    AIProvider.OpenRouter => Strings.AnalyzeImageService_Missing_OpenRouter_API_key,
                    _ => Strings.AnalyzeImageService_Missing_OpenAI_API_key
                });
            }

            return key;
        }

        public static string GetApiKeyPage(AIProvider provider) => provider switch
        {
            AIProvider.Gemini => "https://aistudio.google.com/apikey",
            AIProvider.OpenRouter => "https://openrouter.ai/keys",
            _ => "https://platform.openai.com/api-keys"
        };

        /// <summary>The provider's answer to the prompt about the image.</summary>
        public async Task<string> AnalyzeAsync(AIOptions options, byte[] image, string prompt, CancellationToken cancellationToken = default)
        {
            AIProvider provider = options.Provider;
            string? key = RequireKey(options, provider);
            // The data URL always declares PNG, whatever format the bytes are in.
            string dataUrl = "data:image/png;base64," + System.Convert.ToBase64String(image);
            JsonObject body;
            string url;
            switch (provider)
            {
                case AIProvider.Gemini:
                    // Gemini takes the key in the query string, so SendAsync gets no bearer.
                    // RequireKey has already thrown for a blank Gemini key, so the key is not null
                    // here.
                    url = $"https://generativelanguage.googleapis.com/v1beta/models/{Uri.EscapeDataString(options.GeminiModel)}:generateContent?key={Uri.EscapeDataString(key!)}";
                    body = new JsonObject
                    {
                        ["contents"] = new JsonArray(new JsonObject
                        {
                            ["parts"] = new JsonArray(new JsonObject { ["text"] = prompt },
                                new JsonObject { ["inline_data"] = new JsonObject { ["mime_type"] = "image/png", ["data"] = System.Convert.ToBase64String(image) } })
                        })
                    };
                    JsonNode gemini = await SendAsync(url, null, body, Strings.GeminiProvider_API_error, cancellationToken);
                    // Joins the text of every part of the first candidate. Parts without text add
                    // nothing, and a missing path gives an empty string.
                    return string.Concat(gemini["candidates"]?[0]?["content"]?["parts"]?.AsArray().Select(part => (string?)part?["text"]) ?? []);
                case AIProvider.OpenAI:
                    url = OpenAIBase(options) + "/responses";
                    body = new JsonObject
                    {
                        ["model"] = options.OpenAIModel,
                        ["input"] = new JsonArray(new JsonObject
                        {
                            ["role"] = "user",
                            ["content"] = new JsonArray(new JsonObject { ["type"] = "input_text", ["text"] = prompt },
                                new JsonObject { ["type"] = "input_image", ["image_url"] = dataUrl })
                        }),
                        ["reasoning"] = new JsonObject { ["effort"] = options.ReasoningEffort.ToString().ToLowerInvariant() },
                        ["text"] = new JsonObject { ["verbosity"] = options.Verbosity.ToString().ToLowerInvariant() }
                    };
                    JsonNode response = await SendAsync(url, key, body, Strings.AnalyzeImageService_Unable_to_create_request, cancellationToken);
                    // Uses output_text at the top level if the reply has one. Otherwise it joins
                    // the text of every output_text content item across all output items, giving
                    // an empty string when there is no output.
                    return (string?)response["output_text"] ?? string.Concat(response["output"]?.AsArray()
                        .SelectMany(item => item?["content"]?.AsArray() ?? [])
                        .Where(content => (string?)content?["type"] == "output_text")
                        .Select(content => (string?)content?["text"]) ?? []);
                default:
                    // The default arm covers OpenAILegacy and OpenRouter, which both use the Chat
                    // Completions request shape.
                    bool openRouter = provider == AIProvider.OpenRouter;
                    url = (openRouter ? "https://openrouter.ai/api/v1" : OpenAIBase(options)) + "/chat/completions";
                    body = new JsonObject
                    {
                        ["model"] = openRouter ? options.OpenRouterModel : options.OpenAIModel,
                        ["messages"] = new JsonArray(new JsonObject
                        {
                            ["role"] = "user",
                            ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = prompt },
                                new JsonObject { ["type"] = "image_url", ["image_url"] = new JsonObject { ["url"] = dataUrl } })
                        })
                    };
                    JsonNode chat = await SendAsync(url, key, body, openRouter ? Strings.OpenRouterProvider_API_error : Strings.AnalyzeImageService_Unable_to_create_request, cancellationToken);
                    // Takes the first choice's message content; if that is missing the answer is
                    // an empty string.
                    return (string?)chat["choices"]?[0]?["message"]?["content"] ?? "";
            }
        }

        /// <summary>The model names the provider offers.</summary>
        public async Task<IReadOnlyList<string>> GetModelsAsync(AIOptions options, AIProvider provider, CancellationToken cancellationToken = default)
        {
            string? key = RequireKey(options, provider);
            string url = provider switch
            {
                AIProvider.Gemini => $"https://generativelanguage.googleapis.com/v1beta/models?key={Uri.EscapeDataString(key!)}",
                AIProvider.OpenRouter => "https://openrouter.ai/api/v1/models",
                _ => OpenAIBase(options) + "/models"
            };
            // A null body makes this a GET. Gemini's key is already in the URL, so it is not also
            // sent as a bearer.
            JsonNode models = await SendAsync(url, provider == AIProvider.Gemini ? null : key, null, Strings.AnalyzeImageService_Unable_to_create_request, cancellationToken);
            IEnumerable<string?> names = provider == AIProvider.Gemini
                ? models["models"]?.AsArray().Select(model => ((string?)model?["name"])?.Replace("models/", "")) ?? []
                : models["data"]?.AsArray().Select(model => (string?)model?["id"]) ?? [];
            // Null names are dropped and the rest sorted ordinally, so uppercase names come before
            // lowercase ones.
            return names.OfType<string>().Order(StringComparer.Ordinal).ToList();
        }

        /// <summary>Lists the models as a check that the address and key work.</summary>
        public async Task<string> TestConnectionAsync(AIOptions options, CancellationToken cancellationToken = default)
        {
            // The list itself is discarded; any key, address or HTTP failure reaches the caller as
            // an exception.
            await GetModelsAsync(options, options.Provider, cancellationToken);
            return Strings.AnalyzeImageService_Connection_OK;
        }

        private static async Task<JsonNode> SendAsync(string url, string? bearer, JsonObject? body, string errorText, CancellationToken cancellationToken)
        {
            using HttpRequestMessage request = new(body is null ? HttpMethod.Get : HttpMethod.Post, url);
            // With no bearer, no Authorization header is sent; this covers Gemini and keyless
            // custom servers.
            if (!string.IsNullOrWhiteSpace(bearer))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
            }

            if (body is not null)
            {
                request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
            }

            using HttpResponseMessage response = await Client.SendAsync(request, cancellationToken);
            // The body is read before the status check so an error reply's message can go into the
            // exception.
            string text = await response.Content.ReadAsStringAsync(cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                string? detail = null;
                try
                {
                    // Only error.message is read; a body that is not JSON is ignored and leaves
                    // detail null.
                    detail = (string?)JsonNode.Parse(text)?["error"]?["message"];
                }
                catch (System.Text.Json.JsonException)
                {
                }

                // With errorText "X", status 404 and no detail, the message is "X (404)", because
                // Trim removes the trailing space.
                throw new HttpRequestException($"{errorText} ({(int)response.StatusCode}) {detail}".Trim());
            }

            // A body that is the JSON literal null throws with errorText alone.
            return JsonNode.Parse(text) ?? throw new HttpRequestException(errorText);
        }
    }
}
