/*
 * Contract of the file application service: fetch files by id and owner, save an upload, delete,
 * download, and get an access URL.
 */
using Pelmenia.Dash.FileService.Dtos;
using Volo.Abp.Application.Services;

namespace Pelmenia.Dash.FileService;

public interface IFileBaseAppService : IApplicationService
{
    Task<List<FileBaseDto>> GetByFileIdsAsync(FileInputDto fileInput);

    Task DeleteAsync(long id);

    Task<bool> DownloadAsync(long id);

    Task<string> GetAccessUrlAsync(long id);

    Task<FileBaseDto> SaveAsync(CreateUpdateFileBaseDto input);
}
