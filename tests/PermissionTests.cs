/*
 * Checks the gate in front of the endpoints: a caller without headers gets 401, and a caller who
 * lacks the one permission an action needs gets 403, with nothing stored or removed.
 */
using System.Net;
using static Pelmenia.Dash.FileService.Tests.FileServiceFactory;

namespace Pelmenia.Dash.FileService.Tests;

public class PermissionTests : IClassFixture<FileServiceFactory>
{
    private readonly FileServiceFactory _factory;

    public PermissionTests(FileServiceFactory factory)
    {
        _factory = factory;
    }

    [Fact]
    public async Task No_caller_gets_401()
    {
        var anonymous = _factory.CreateCaller();

        Assert.Equal(HttpStatusCode.Unauthorized, (await PostFileAsync(anonymous, "a.txt", "x", 1)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync("/api/app/file-category")).StatusCode);
    }

    [Fact]
    public async Task Caller_who_may_list_cannot_upload()
    {
        var reader = _factory.CreateCaller("FileService.FileBase");

        Assert.Equal(HttpStatusCode.Forbidden, (await PostFileAsync(reader, "a.txt", "x", 1)).StatusCode);
        // The refused upload stored nothing, so object 1 has no files; asking for id 1 under
        // object 1 stays empty even if another test's upload got id 1, since that upload is filed
        // under object 2.
        Assert.Empty(await GetByFileIdsAsync(reader, 1, 1));
    }

    [Fact]
    public async Task Caller_who_may_upload_cannot_delete()
    {
        var uploader = _factory.CreateCaller("FileService.FileBase", "FileService.FileBase.Create");
        var file = await UploadAsync(uploader, "a.txt", "x", 2);

        Assert.Equal(HttpStatusCode.Forbidden, (await uploader.DeleteAsync($"/api/app/file-base/{file.Id}")).StatusCode);
        Assert.Single(await GetByFileIdsAsync(uploader, 2, file.Id));
    }
}
