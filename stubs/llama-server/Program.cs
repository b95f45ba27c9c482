/*
 * A stand-in for the llama-server program (llama.cpp's HTTP server), for machines where no model
 * can be had. It takes the arguments FortuneKit.LocalAi.LlamaServerHost passes (-m model,
 * --host, --port; other options and their values are skipped), exits with an error when the model
 * file is missing, and serves on that address GET /health and the OpenAI-style
 * POST /v1/chat/completions. It loads no model: each completion answers with the last user
 * message of the request, so a polish returns the text, a chat question comes back as the answer
 * and a social post request comes back as the topic it was given.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

string? model = null;
var host = "127.0.0.1";
var port = 8080;
for (var i = 0; i + 1 < args.Length; i++)
{
    switch (args[i])
    {
        case "-m" or "--model": model = args[++i]; break;
        case "--host": host = args[++i]; break;
        case "--port": port = int.Parse(args[++i]); break;
    }
}

if (model is null || !File.Exists(model))
{
    Console.Error.WriteLine($"error: failed to load model '{model}'");
    return 1;
}

using var listener = new HttpListener();
listener.Prefixes.Add($"http://{host}:{port}/");
listener.Start();
Console.WriteLine($"llama-server stand-in listening on http://{host}:{port} (model {Path.GetFileName(model)})");

while (true)
{
    var context = await listener.GetContextAsync();
    var request = context.Request;
    int status;
    JsonNode reply;
    if (request.HttpMethod == "GET" && request.Url!.AbsolutePath == "/health")
    {
        (status, reply) = (200, new JsonObject { ["status"] = "ok" });
    }
    else if (request.HttpMethod == "POST" && request.Url!.AbsolutePath == "/v1/chat/completions")
    {
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        var messages = JsonNode.Parse(await reader.ReadToEndAsync())?["messages"]?.AsArray();
        var userText = messages?.LastOrDefault(m => (string?)m?["role"] == "user")?["content"]?.GetValue<string>();
        (status, reply) = userText is null
            ? (400, new JsonObject { ["error"] = "no user message" })
            : (200, new JsonObject
            {
                ["object"] = "chat.completion",
                ["model"] = Path.GetFileName(model),
                ["choices"] = new JsonArray(new JsonObject
                {
                    ["index"] = 0,
                    ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = userText },
                    ["finish_reason"] = "stop",
                }),
            });
    }
    else
    {
        (status, reply) = (404, new JsonObject { ["error"] = "not found" });
    }

    var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json; charset=utf-8";
    context.Response.ContentLength64 = bytes.Length;
    await context.Response.OutputStream.WriteAsync(bytes);
    context.Response.Close();
}
