/*
 * Exercises the file-base endpoints against the running storage server: upload and its versioning,
 * lookup by ids, download to a local file, presigned access links, and deletion, including a
 * delete whose storage call fails. Every test uses the client built in the constructor, which has
 * read, create and delete rights. The class shares one factory and database, so each test files
 * its uploads under its own object id (7, 17, 27 and on) and looks them up by that id. The helpers
 * come from FileServiceFactory through the static using.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Hosting;
using static Pelmenia.Dash.FileService.Tests.FileServiceFactory;

namespace Pelmenia.Dash.FileService.Tests;

public class FileBaseTests : IClassFixture<FileServiceFactory>
{
    private readonly FileServiceFactory _factory;
    private readonly HttpClient _client;

    public FileBaseTests(FileServiceFactory factory)
    {
        _factory = factory;
        _client = factory.CreateCaller("FileService.FileBase", "FileService.FileBase.Create", "FileService.FileBase.Delete", "FileService.FileVersion");
    }

    [Fact]
    public async Task Upload_of_the_same_name_adds_a_version_for_the_same_object_only()
    {
        var first = await UploadAsync(_client, "a.txt", "one", 7);
        // Same name and object id 7 reuse the record and add version 2; object id 8 below gets a
        // record of its own that starts again at 1.
        var second = await UploadAsync(_client, "a.txt", "two", 7);
        var otherObject = await UploadAsync(_client, "a.txt", "three", 8);

        Assert.Equal(1, first.LatestFileVersionNo);
        Assert.Equal(first.Id, second.Id);
        Assert.Equal(2, second.LatestFileVersionNo);
        Assert.NotEqual(first.Id, otherObject.Id);
        Assert.Equal(1, otherObject.LatestFileVersionNo);
        var versions = (await GetByFileIdsAsync(_client, 7, first.Id)).Single().FileVersions;
        Assert.Equal(new long[] { 1, 2 }, versions.Select(v => v.VersionNo).Order());
        // Both versions carry one stored name, which ends in the uploaded file's extension.
        Assert.Single(versions.Select(v => v.FileName).Distinct());
        Assert.EndsWith(".txt", versions[0].FileName);
        // 3 is the byte length of "two", the text of the second upload.
        Assert.Equal(3, versions.Single(v => v.VersionNo == 2).FileSize);
    }

    [Fact]
    public async Task Files_by_ids_leave_out_other_objects_and_carry_their_versions()
    {
        var report = await UploadAsync(_client, "report.pdf", "pdf", 17);
        var photo = await UploadAsync(_client, "photo.png", "png", 17);
        var foreign = await UploadAsync(_client, "report.pdf", "pdf", 18);

        // foreign is filed under object 18, so asking under object 17 drops it even though its id
        // is passed.
        var files = await GetByFileIdsAsync(_client, 17, report.Id, photo.Id, foreign.Id);

        Assert.Equal(new[] { report.Id, photo.Id }, files.Select(f => f.Id).Order());
        // Each file was uploaded once, so it carries exactly one version, and that version points
        // back at its file.
        Assert.All(files, f => Assert.Equal(f.Id, f.FileVersions.Single().FileId));
    }

    [Fact]
    public async Task Download_writes_the_newest_version_to_the_local_file()
    {
        var file = await UploadAsync(_client, "b.txt", "old", 27);
        await UploadAsync(_client, "b.txt", "new", 27);
        // All versions share one file name, so index 0 gives the path that download writes to,
        // which is read back below from the same working directory.
        var fileName = (await GetByFileIdsAsync(_client, 27, file.Id)).Single().FileVersions[0].FileName;

        var response = await _client.PostAsync($"/api/app/file-base/{file.Id}/download", null);

        // The endpoint answers with a JSON boolean.
        Assert.True(await response.Content.ReadFromJsonAsync<bool>());
        Assert.Equal("new", await File.ReadAllTextAsync(fileName));
        // Removes the downloaded copy so the test leaves no file behind.
        File.Delete(fileName);
    }

    [Fact]
    public async Task Access_url_serves_the_stored_bytes()
    {
        var file = await UploadAsync(_client, "c.txt", "stored bytes", 37);

        var url = await _client.GetStringAsync($"/api/app/file-base/{file.Id}/access-url");

        // A fresh HttpClient sends no X-User or permission headers and talks to the storage server
        // directly, so the link has to work on its own.
        Assert.Equal("stored bytes", await new HttpClient().GetStringAsync(url));
    }

    [Fact]
    public async Task Delete_removes_record_version_rows_and_stored_object()
    {
        var file = await UploadAsync(_client, "d.txt", "gone", 47);
        var versionId = (await GetByFileIdsAsync(_client, 47, file.Id)).Single().FileVersions[0].Id;
        // Taken before the delete, so the stored object's removal can be checked through the link
        // afterwards.
        var url = await _client.GetStringAsync($"/api/app/file-base/{file.Id}/access-url");

        var response = await _client.DeleteAsync($"/api/app/file-base/{file.Id}");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Empty(await GetByFileIdsAsync(_client, 47, file.Id));
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"/api/app/file-version/{versionId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await new HttpClient().GetAsync(url)).StatusCode);
        // A second delete finds no record and gets 404.
        Assert.Equal(HttpStatusCode.NotFound, (await _client.DeleteAsync($"/api/app/file-base/{file.Id}")).StatusCode);
    }

    [Fact]
    public async Task Delete_keeps_the_rows_when_storage_fails()
    {
        var file = await UploadAsync(_client, "e.txt", "kept", 57);
        // WithWebHostBuilder still runs this factory's ConfigureWebHost, so the new host shares
        // the SQLite file but points storage at port 1, where the delete's storage call fails.
        var brokenStorage = _factory.WithWebHostBuilder(builder => builder.UseSetting("Minio:EndPoint", "127.0.0.1:1"))
            .CreateClient();
        // CreateCaller belongs to the original factory, so the headers are set by hand; only the
        // delete permission is needed.
        brokenStorage.DefaultRequestHeaders.Add("X-User", "ann");
        brokenStorage.DefaultRequestHeaders.Add("X-Permissions", "FileService.FileBase.Delete");

        var response = await brokenStorage.DeleteAsync($"/api/app/file-base/{file.Id}");

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);

        // Read through the working client: the record and its one version are still there.
        Assert.Single((await GetByFileIdsAsync(_client, 57, file.Id)).Single().FileVersions);
    }
}
