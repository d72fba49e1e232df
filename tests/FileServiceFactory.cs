/*
 * Hosts the whole back end in memory for a test class, on a SQLite database file of its own, and
 * gives the tests helpers that build callers and call the upload and lookup endpoints. The
 * assembly attribute makes xUnit run the test classes one after another instead of in parallel.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Pelmenia.Dash.FileService.Dtos;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelmenia.Dash.FileService.Tests;

/// <summary>
/// The back end as Program.cs builds it, on a new SQLite file, against the storage server that the
/// test command starts.
/// </summary>
public class FileServiceFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// A new GUID name for each factory instance, so each test class that takes the factory as its
    /// fixture gets a database file of its own.
    /// </summary>
    private readonly string _database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Default", "Data Source=" + _database);
    }

    /// <summary>
    /// A caller as the sign-in stand-in reads it: no permissions given, no caller at all.
    /// </summary>
    public HttpClient CreateCaller(params string[] permissions)
    {
        var client = CreateClient();
        if (permissions.Length > 0)
        {
            client.DefaultRequestHeaders.Add("X-User", "ann");
            client.DefaultRequestHeaders.Add("X-Permissions", string.Join(",", permissions));
        }
        return client;
    }

    public static async Task<HttpResponseMessage> PostFileAsync(HttpClient client, string fileName, string text, long objectId)
    {
        // Posts a multipart form: the text as a file part named FileStreamContent that carries the
        // file name, then the object id, then the object type, always "order".
        return await client.PostAsync("/api/app/file-base/save", new MultipartFormDataContent
        {
            { new StringContent(text), "FileStreamContent", fileName },
            { new StringContent(objectId.ToString()), "ObjectId" },
            { new StringContent("order"), "ObjectType" }
        });
    }

    public static async Task<FileBaseDto> UploadAsync(HttpClient client, string fileName, string text, long objectId)
    {
        var response = await PostFileAsync(client, fileName, text, objectId);
        // Throws on any non-success status, so an upload that should work fails the test at once.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<FileBaseDto>();
    }

    public static Task<List<FileBaseDto>> GetByFileIdsAsync(HttpClient client, long objectId, params long[] ids)
    {
        // For ids 3 and 5 this gives "FileIds=3&FileIds=5&", so the URL ends
        // "?FileIds=3&FileIds=5&ObjectId=17&ObjectType=order"; with no ids only the object filter
        // remains.
        var query = string.Concat(ids.Select(id => $"FileIds={id}&"));
        return client.GetFromJsonAsync<List<FileBaseDto>>($"/api/app/file-base/by-file-ids?{query}ObjectId={objectId}&ObjectType=order");
    }
}
