/*
 * Keeps file records and their numbered version rows in repositories, while the file bytes live in
 * one storage container configured as "minio-container". SaveAsync writes the upload to storage
 * first. It then either raises the version on the record that matches the same original file name
 * and linked object, or inserts a new record at version 1. Both paths add a version row through
 * AddFileVersion. DeleteAsync, DownloadAsync and GetAccessUrlAsync all look up the record's
 * highest VersionNo row and use its FileName as the storage object name.
 */
using Microsoft.AspNetCore.Authorization;
using SharpAbp.Abp.FileStoring;
using System.Collections.Generic;
using System.IO;
using Pelmenia.Dash.FileService.Dtos;
using Pelmenia.Dash.FileService.Permissions;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Uow;

namespace Pelmenia.Dash.FileService;

public class FileBaseAppService : FileServiceAppService, IFileBaseAppService
{

    private readonly IFileBaseRepository _repository;
    private readonly IFileProvider _fileProvider;
    private readonly IFileContainerConfigurationProvider _configurationProvider;
    private readonly IObjectMapper _mapper;
    private readonly IFileVersionRepository _versionRepository;

    public FileBaseAppService(
        IFileBaseRepository repository,
        IFileProvider fileProvider,
        IFileContainerConfigurationProvider fileContainerConfigurationProvider,
        IObjectMapper mapper,
        IFileVersionRepository versionRepository) 
    {
        _repository = repository;
        _fileProvider = fileProvider;
        _configurationProvider = fileContainerConfigurationProvider;
        _mapper = mapper;
        _versionRepository = versionRepository;
    }


    [Authorize(FileServicePermissions.FileBase.Default)]
    [UnitOfWork]
    public async Task<List<FileBaseDto>> GetByFileIdsAsync(FileInputDto fileInput)
    {
        // Only records whose id is in FileIds and that also match ObjectId and ObjectType are
        // loaded, so an id linked to another object is left out of the result instead of raising
        // an error.
        var query = (await _repository.GetQueryableAsync())
                .Where(file => fileInput.FileIds.Contains(file.Id) &&
                              file.ObjectId == fileInput.ObjectId &&
                              file.ObjectType == fileInput.ObjectType);

        var files = await AsyncExecuter
            .ToListAsync(query);

        var ids = files.Select(p => p.Id);

        // Reads the version rows for all found ids in one query and splits them per record in
        // memory. For example, records 7 and 9 with rows for 7 at VersionNo 1 and 2 give record 7
        // both rows and record 9 an empty list.
        var fileVersions = await _versionRepository.GetListAsync(x => ids.Contains(x.FileId));

        return files
                        .Select(x =>
                        {
                            FileBaseDto fileDto = ObjectMapper.Map<FileBase, FileBaseDto>(x);


                            fileDto.FileVersions = ObjectMapper.Map<List<FileVersion>, List<FileVersionDto>>(
                                                    fileVersions
                                                        .Where(s => s.FileId == fileDto.Id)
                                                        .ToList()
                            );
                            return fileDto;
                        })
                        .ToList();
    }

    [Authorize(FileServicePermissions.FileBase.Delete)]
    [UnitOfWork]
    public async Task DeleteAsync(long id) {

        var foundRecord = await _repository.GetAsync(id)
            ?? throw new EntityNotFoundException(typeof(FileBase), id);

        // A record without version rows counts as not found, because only version rows hold the
        // storage object name that the delete needs.
        var versions = await _versionRepository.GetListAsync(p=> p.FileId == id)
            ?? throw new EntityNotFoundException(typeof(FileBase), id);

        if (versions.Count == 0)
        {
            throw new EntityNotFoundException(typeof(FileBase), id);
        }

        // The highest VersionNo row supplies the object name. SaveAsync reuses the first version's
        // FileName for every later upload of the same file, so all rows of a record normally point
        // at one storage object.
        var latestVersion = versions.OrderByDescending(p => p.VersionNo)?.FirstOrDefault()
                 ?? throw new EntityNotFoundException(typeof(FileBase), id);

        var fileContainerConfiguration = _configurationProvider
                                                .Get("minio-container");

        var fileProviderDeleteArgs = new FileProviderDeleteArgs("FileService"
            , fileContainerConfiguration
            , latestVersion.FileName);


        // Database rows are removed before the storage object. If the storage call throws, the
        // exception leaves this unit-of-work method, so the deletions are not committed.
        await _repository.DeleteAsync(id)
            .ConfigureAwait(false);

        await _versionRepository
                        .DeleteManyAsync(
                versions.Select(p => p.Id)
            ).ConfigureAwait(false);

        await _fileProvider
            .DeleteAsync(fileProviderDeleteArgs)
            .ConfigureAwait(false);
    }

    [Authorize(FileServicePermissions.FileBase.Default)]
    [UnitOfWork]
    public async Task<bool> DownloadAsync(long id)
    {
        var foundRecord = await _repository.GetAsync(id)
                                           .ConfigureAwait(false)
                                           ?? throw new EntityNotFoundException(typeof(FileBase), id);

        var versions = await _versionRepository.GetListAsync(p=> p.FileId == id)
                             ?? throw new EntityNotFoundException(typeof(FileBase), id);

        if (versions.Count == 0) {
            throw new EntityNotFoundException(typeof(FileBase), id);
        }
        
        var latestVersion = versions.OrderByDescending(p => p.VersionNo)
                                        ?.FirstOrDefault()
                                        ?? throw new EntityNotFoundException(typeof(FileBase), id);

        var fileContainerConfiguration = _configurationProvider.Get("minio-container");
        var fileProviderDownloadArgs = new FileProviderDownloadArgs(
                name: "FileService",
                configuration: fileContainerConfiguration,
                objectName: latestVersion.FileName,
                fileName: latestVersion.FileName);

        // The caller gets only the flag that the file provider returns for the download, not any
        // data from the record.
        return await _fileProvider
            .DownloadAsync(fileProviderDownloadArgs)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// This method needs the Create permission rather than Default, so a caller who can list and
    /// download files cannot get a link without create rights.
    /// </summary>
    [Authorize(FileServicePermissions.FileBase.Create)]
    [UnitOfWork]
    public async Task<string> GetAccessUrlAsync(long id) {

        var foundRecord = await _repository.GetAsync(id)
                                   .ConfigureAwait(false)
                                   ?? throw new EntityNotFoundException(typeof(FileBase), id);

        var versions = await _versionRepository.GetListAsync(p => p.FileId == id)
                            ?? throw new EntityNotFoundException(typeof(FileBase), id);
        
        if (versions.Count == 0)
        {
            throw new EntityNotFoundException(typeof(FileBase), id);
        }

        var latestVersion = versions.OrderByDescending(p => p.VersionNo)
                                         ?.FirstOrDefault()
                                         ?? throw new EntityNotFoundException(typeof(FileBase), id);


        var fileContainerConfiguration = _configurationProvider
                                                .Get("minio-container");

        var fileProviderAccessArgs = new FileProviderAccessArgs("FileService"
            , fileContainerConfiguration
            , latestVersion.FileName
            , null
            ,false);


        return await _fileProvider
            .GetAccessUrlAsync(fileProviderAccessArgs)
            .ConfigureAwait(false);
    }


    [Authorize(FileServicePermissions.FileBase.Create)]
    [UnitOfWork]
    public async Task<FileBaseDto> SaveAsync(CreateUpdateFileBaseDto input) {
        // Starts at 0 so that a first upload becomes version 1.
        long versionNo = 0;
        
        // Matching uses the original upload name plus the linked object. Uploading "a.pdf" again
        // for the same ObjectId and ObjectType adds a version, while the same name on another
        // object starts a new record.
        var versions = await _versionRepository.GetListAsync(p => p.OriginalFile == input.FileStreamContent.FileName && 
                                                                  p.ObjectId == input.ObjectId && 
                                                                  p.ObjectType == input.ObjectType); 

        var existingVersion = versions?.OrderByDescending(p => p.VersionNo).FirstOrDefault();
        // A repeat upload keeps the existing object name. A first upload gets a 32-character hex
        // GUID plus the original extension, so "report.pdf" is stored under a name ending in
        // ".pdf".
        var objectName = existingVersion?.FileName
                         ?? GuidGenerator.Create().ToString("N") + Path.GetExtension(input.FileStreamContent.FileName);

        var fileContainerConfiguration = _configurationProvider.Get("minio-container");

        // The trailing true lets the provider replace an object that already exists, which a
        // repeat upload needs because it writes to the same object name.
        var fileProviderSaveArgs =  new FileProviderSaveArgs
            ("FileService",
            fileContainerConfiguration,
            objectName,
            input.FileStreamContent.GetStream(),
            Path.GetExtension(input.FileStreamContent.FileName),
            true);

        // Storage is written before any database change, and the key the provider returns becomes
        // the version row's ObjectStoragePath.
        var objectKey = await _fileProvider.SaveAsync(fileProviderSaveArgs).ConfigureAwait(false);

        if (versions != null && versions.Count > 0)
        {
            // With rows at VersionNo 1, 2 and 3, the latest is 3, so the record and the new row
            // both become version 4.
            var latestVersion = versions.OrderByDescending(p => p.VersionNo)
                                        .FirstOrDefault()!;
            versionNo = latestVersion.VersionNo;

            // The record is loaded through the latest row's FileId, so the match found above
            // decides which record gets updated.
            var currentRecord = await _repository.GetAsync(latestVersion.FileId).ConfigureAwait(false);

            currentRecord.LatestFileVersionNo = versionNo + 1;

            await _repository.UpdateAsync(currentRecord).ConfigureAwait(false);

            // AddFileVersion reads the new number from input, so it has to be set before that
            // call.
            input.LatestFileVersionNo = latestVersion.VersionNo + 1;

            await AddFileVersion(currentRecord.Id, objectKey, objectName, input).ConfigureAwait(false);
            
            return _mapper.Map<FileBase, FileBaseDto>(currentRecord);
        }


        // No matching row exists, so a new record is built from the input and saved with version 0
        // + 1 = 1. The insert is saved immediately so that savedRecord.Id is available for the
        // version row.
        FileBase record = _mapper.Map<CreateUpdateFileBaseDto, FileBase>(input);

        record.LatestFileVersionNo = versionNo + 1;
        input.LatestFileVersionNo = versionNo + 1;

        var savedRecord =  await _repository.InsertAsync(record, true).ConfigureAwait(false);

        await AddFileVersion(savedRecord.Id, objectKey, objectName, input).ConfigureAwait(false);

        return _mapper.Map<FileBase, FileBaseDto>(savedRecord);
    }

    private Task AddFileVersion(long fileId, string objectKey, CreateUpdateFileBaseDto input)
    {
        return AddFileVersion(fileId, objectKey, input.FileStreamContent.FileName, input);
    }

    /// <summary>
    /// Fills the status, storage-location and type fields with constant values and stamps local
    /// time. LatestFileVersionNo and ContentLength must be set, because their Value reads throw
    /// when they are null.
    /// </summary>
    private async Task AddFileVersion(long fileId, string objectKey, string objectName, CreateUpdateFileBaseDto input)
    {
        await _versionRepository.InsertAsync(new FileVersion
        {
            FileId = fileId,
            VersionNo = input.LatestFileVersionNo!.Value,
            FileName = objectName,
            OriginalFile = input.FileStreamContent.FileName,
            FileSize = input.FileStreamContent.ContentLength!.Value,
            Status = "active",
            ObjectStoragePath = objectKey,
            UploadedToServer = "minio",
            FileType = "normal",
            ObjectStorageDateUploaded = DateTime.Now,
            ObjectStorageStatus = "moved and local deleted",
            ObjectId = input.ObjectId,
            ObjectType = input.ObjectType,
        }).ConfigureAwait(false);
    }
}
