/*
 * Drives the category and version CRUD endpoints over HTTP through the shared factory, with each
 * test building a caller that holds just the permissions it needs. Rows are created through
 * CreateAsync and read back with GET to check paging, sorting, the parent link, updates and
 * deletion, where a deleted row answers 404. The last test checks that a PUT without the update
 * permission gets 403 and leaves the stored name as it was. All three tests share one factory and
 * so one database, which the count and order assertions allow for.
 */
using System.Net;
using System.Net.Http.Json;
using Pelmenia.Dash.FileService.Dtos;
using Volo.Abp.Application.Dtos;
using static Pelmenia.Dash.FileService.Tests.FileServiceFactory;

namespace Pelmenia.Dash.FileService.Tests;

public class CrudTests : IClassFixture<FileServiceFactory>
{
    private readonly FileServiceFactory _factory;

    public CrudTests(FileServiceFactory factory)
    {
        _factory = factory;
    }

    [Fact]
    public async Task Categories_are_created_paged_sorted_read_updated_and_deleted()
    {
        var client = _factory.CreateCaller("FileService.FileCategory", "FileService.FileCategory.Create",
            "FileService.FileCategory.Update", "FileService.FileCategory.Delete");
        var parent = await CreateAsync<CreateUpdateFileCategoryDto, FileCategoryDto>(client, "file-category", new() { Name = "Reports" });
        var child = await CreateAsync<CreateUpdateFileCategoryDto, FileCategoryDto>(client, "file-category",
            new() { Name = "Weekly", CategoryParentId = parent.Id });

        // With Name desc the rows read Weekly, Reports, then Drafts if the refused-update test ran
        // first, so skipping one and taking one lands on Reports, the parent, whichever test runs
        // first.
        var page = await client.GetFromJsonAsync<PagedResultDto<FileCategoryDto>>("/api/app/file-category?Sorting=Name desc&SkipCount=1&MaxResultCount=1");
        // At least two, not exactly two, because the other tests in this class share the factory's
        // database and may have added categories.
        Assert.True(page.TotalCount >= 2);
        Assert.Equal(parent.Id, page.Items.Single().Id);
        Assert.Equal(parent.Id, (await client.GetFromJsonAsync<FileCategoryDto>($"/api/app/file-category/{child.Id}")).CategoryParentId);

        // The PUT's status is not checked; the GET below shows whether the rename took effect.
        await client.PutAsJsonAsync($"/api/app/file-category/{child.Id}", new CreateUpdateFileCategoryDto { Name = "Receipts" });
        Assert.Equal("Receipts", (await client.GetFromJsonAsync<FileCategoryDto>($"/api/app/file-category/{child.Id}")).Name);

        await client.DeleteAsync($"/api/app/file-category/{child.Id}");
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/app/file-category/{child.Id}")).StatusCode);
    }

    [Fact]
    public async Task Version_rows_are_created_paged_sorted_read_updated_and_deleted()
    {
        // The file-base create permission is there only to upload the file that the version rows
        // point at.
        var client = _factory.CreateCaller("FileService.FileBase.Create", "FileService.FileVersion", "FileService.FileVersion.Create",
            "FileService.FileVersion.Update", "FileService.FileVersion.Delete");
        // The upload itself records version 1 of this file, which is the third row counted below.
        var file = await UploadAsync(client, "f.txt", "row", 67);
        var row = new CreateUpdateFileVersionDto { FileId = file.Id, FileName = "f.txt", ObjectId = 67, ObjectType = "order" };
        // One DTO object is reused; it is serialized when each call is made, so changing VersionNo
        // between posts gives rows 8 and 9.
        row.VersionNo = 8;
        var first = await CreateAsync<CreateUpdateFileVersionDto, FileVersionDto>(client, "file-version", row);
        row.VersionNo = 9;
        var second = await CreateAsync<CreateUpdateFileVersionDto, FileVersionDto>(client, "file-version", row);

        // Descending with two per page gives 9 then 8 and leaves out the upload's version 1; the
        // total of 3 holds because no other test in this class makes version rows.
        var page = await client.GetFromJsonAsync<PagedResultDto<FileVersionDto>>("/api/app/file-version?Sorting=VersionNo desc&MaxResultCount=2");
        Assert.Equal(3, page.TotalCount);
        Assert.Equal(new[] { second.Id, first.Id }, page.Items.Select(v => v.Id));

        // The reused DTO still carries VersionNo 9 from the second create; only Status is checked
        // afterwards.
        row.Status = "archived";
        await client.PutAsJsonAsync($"/api/app/file-version/{first.Id}", row);
        Assert.Equal("archived", (await client.GetFromJsonAsync<FileVersionDto>($"/api/app/file-version/{first.Id}")).Status);

        await client.DeleteAsync($"/api/app/file-version/{first.Id}");
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/app/file-version/{first.Id}")).StatusCode);
    }

    [Fact]
    public async Task Update_without_its_permission_is_refused_and_changes_nothing()
    {
        // Read and create rights, but not FileService.FileCategory.Update.
        var client = _factory.CreateCaller("FileService.FileCategory", "FileService.FileCategory.Create");
        var category = await CreateAsync<CreateUpdateFileCategoryDto, FileCategoryDto>(client, "file-category", new() { Name = "Drafts" });

        var response = await client.PutAsJsonAsync($"/api/app/file-category/{category.Id}", new CreateUpdateFileCategoryDto { Name = "Final" });

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Equal("Drafts", (await client.GetFromJsonAsync<FileCategoryDto>($"/api/app/file-category/{category.Id}")).Name);
    }

    /// <summary>
    /// Fails the test through EnsureSuccessStatusCode on any non-success status, otherwise reads
    /// the body as the DTO.
    /// </summary>
    private static async Task<TDto> CreateAsync<TInput, TDto>(HttpClient client, string service, TInput input)
    {
        var response = await client.PostAsJsonAsync("/api/app/" + service, input);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<TDto>();
    }
}
