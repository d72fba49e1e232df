/*
 * Serves file records whose contents live in object storage: each FileBase row owns FileVersion
 * rows, and the version with the highest VersionNo names the stored object that the delete,
 * download and access-URL calls act on. Those three methods share one lookup path: load the
 * record, load its versions, pick the latest, fetch the "minio-container" configuration, then call
 * the file provider. SaveAsync runs the other way: it writes the stream to storage first, then
 * either raises the matched record's version counter or inserts a new record, and finally adds a
 * version row through AddFileVersion. GetStorageFileName cuts any directory part from
 * client-supplied names.
 */
using Microsoft.AspNetCore.Authorization;
using SharpAbp.Abp.FileStoring;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Pelmenia.Dash.FileService.Dtos;
using Pelmenia.Dash.FileService.Permissions;
using Volo.Abp.Domain.Entities;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Uow;

namespace Pelmenia.Dash.FileService;

public class FileBaseAppService : FileServiceAppService, IFileBaseAppService
{
    private readonly IFileBaseRepository _repository;
    private readonly SharpAbp.Abp.FileStoring.IFileProvider _fileProvider;
    /// <summary>
    /// Every method resolves the same "minio-container" entry through this provider on each call.
    /// </summary>
    private readonly SharpAbp.Abp.FileStoring.IFileContainerConfigurationProvider _configurationProvider;
    private readonly IObjectMapper _mapper;
    private readonly IFileVersionRepository _versionRepository;

    public FileBaseAppService(IFileBaseRepository repository,
        SharpAbp.Abp.FileStoring.IFileProvider fileProvider,
        SharpAbp.Abp.FileStoring.IFileContainerConfigurationProvider fileContainerConfigurationProvider,
        IObjectMapper mapper,
        IFileVersionRepository versionRepository)
    {
        _repository = repository;
        _fileProvider = fileProvider;
        _configurationProvider = fileContainerConfigurationProvider;
        _mapper = mapper;
        _versionRepository = versionRepository;
    }

    /// <summary>
    /// Removes the record, all of its version rows and then the stored object named by the latest
    /// version, all inside one unit of work.
    /// </summary>
    [Authorize(FileServicePermissions.FileBase.Delete)]
    [UnitOfWork]
    public async Task DeleteAsync(long id)
    {
        //get the object
        var entity = await _repository.GetAsync(id).ConfigureAwait(false);

        if (entity == null)
        {
            throw new EntityNotFoundException(typeof(FileBase), id);
        }

        // A record with no version rows is reported as not found, so it cannot be deleted through
        // this method.
        var versions = await _versionRepository.GetListAsync(p => p.FileId == id).ConfigureAwait(false);

        if (versions == null)
        {
            throw new EntityNotFoundException(typeof(FileBase), id);
        }

        if (versions.Count == 0)
        {
            throw new EntityNotFoundException(typeof(FileBase), id);
        }

        // Highest VersionNo wins: with versions 1, 2 and 3, the object of version 3 is used.
        var currentVersion = versions.OrderByDescending(p => p.VersionNo).FirstOrDefault();

        if (currentVersion == null)
        {
            throw new EntityNotFoundException(typeof(FileBase), id);
        }

        var currentContainerConfiguration = _configurationProvider.Get("minio-container");

        var fileProviderDeleteArgs = new FileProviderDeleteArgs("FileService", currentContainerConfiguration, currentVersion.FileName);
        await _repository.DeleteAsync(id).ConfigureAwait(false);

        await _versionRepository.DeleteManyAsync(versions.Select(p => p.Id)).ConfigureAwait(false);

        // Storage is touched last, using the object name read from the version list before the
        // rows were removed.
        await _fileProvider.DeleteAsync(fileProviderDeleteArgs).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs the same lookup as DeleteAsync and returns the provider's boolean result.
    /// </summary>
    [Authorize(FileServicePermissions.FileBase.Default)]
    [UnitOfWork]
    public async Task<bool> DownloadAsync(long id)
    {
        //get the object
        var entity = await _repository.GetAsync(id).ConfigureAwait(false);

        if (entity == null)
        {
            throw new EntityNotFoundException(typeof(FileBase), id);
        }

        var versions = await _versionRepository.GetListAsync(p => p.FileId == id).ConfigureAwait(false);

        if (versions == null)
        {
            throw new EntityNotFoundException(typeof(FileBase), id);
        }

        if (versions.Count == 0)
        {
            throw new EntityNotFoundException(typeof(FileBase), id);
        }

        var currentVersion = versions
            .OrderByDescending(p => p.VersionNo).FirstOrDefault();

        if (currentVersion == null)
        {
            throw new EntityNotFoundException(typeof(FileBase), id);
        }

        var currentContainerConfiguration = _configurationProvider.Get("minio-container");

        // The fourth argument is the stored name reduced to its last path segment by
        // GetStorageFileName, which throws ArgumentException for an empty, "." or ".." name.
        var fileProviderDownloadArgs = new FileProviderDownloadArgs("FileService", currentContainerConfiguration, currentVersion.FileName, GetStorageFileName(currentVersion.FileName));

        return await _fileProvider.DownloadAsync(fileProviderDownloadArgs).ConfigureAwait(false);
    }

    /// <summary>
    /// The record is loaded only to confirm it exists; the URL comes from the provider for the
    /// latest version's object.
    /// </summary>
    [Authorize(FileServicePermissions.FileBase.Create)]
    [UnitOfWork]
    public async Task<string> GetAccessUrlAsync(long id)
    {
        //get the object
        var entity = await _repository.GetAsync(id).ConfigureAwait(false);

        if (entity == null)
        {
            throw new EntityNotFoundException(typeof(FileBase), id);
        }

        var versions = await _versionRepository.GetListAsync(p => p.FileId == id).ConfigureAwait(false);

        if (versions == null)
        {
            throw new EntityNotFoundException(typeof(FileBase), id);
        }

        if (versions.Count == 0)
        {
            throw new EntityNotFoundException(typeof(FileBase), id);
        }

        var currentVersion = versions.OrderByDescending(p => p.VersionNo).FirstOrDefault();

        if (currentVersion == null)
        {
            throw new EntityNotFoundException(typeof(FileBase), id);
        }

        var currentContainerConfiguration = _configurationProvider.Get("minio-container");

        var fileProviderAccessArgs = new FileProviderAccessArgs("FileService", currentContainerConfiguration, currentVersion.FileName);

        return await _fileProvider.GetAccessUrlAsync(fileProviderAccessArgs).ConfigureAwait(false);
    }

    /// <summary>
    /// A repeat upload is one whose original name, ObjectId and ObjectType all match an existing
    /// version; it adds a version to that version's record, while any other upload starts a new
    /// record at version 1.
    /// </summary>
    [Authorize(FileServicePermissions.FileBase.Create)]
    [UnitOfWork]
    public async Task<FileBaseDto> SaveAsync(CreateUpdateFileBaseDto input)
    {
        // Stays 0 for a first upload, so the new record and its first version both get number 1.
        long versionNo = 0;

        // The match uses the client's raw name.
        var versions = await _versionRepository.GetListAsync(p => p.OriginalFile == input.FileStreamContent.FileName
            && p.ObjectId == input.ObjectId
            && p.ObjectType == input.ObjectType).ConfigureAwait(false);

        //save in bucket

        var currentContainerConfiguration = _configurationProvider.Get("minio-container");

        // A repeat upload keeps its record's storage name; a first upload gets a GUID name with the
        // extension, so two records never share an object.
        var storageFileName = versions?.OrderByDescending(p => p.VersionNo).FirstOrDefault()?.FileName
            ?? GuidGenerator.Create().ToString("N") + Path.GetExtension(GetStorageFileName(input.FileStreamContent.FileName));

        // The trailing true lets a repeat upload replace the object under its existing name.
        var fileUpload = new FileProviderSaveArgs("FileService", currentContainerConfiguration,
            storageFileName, input.FileStreamContent.GetStream(), Path.GetExtension(storageFileName), true);
        // The object is written before any row changes, and the returned key becomes the version's
        // ObjectStoragePath; GetStorageFileName runs only for first uploads, because the ??
        // operator skips it when a stored name exists.
        var objectKey = await _fileProvider.SaveAsync(fileUpload).ConfigureAwait(false);

        if (versions != null && versions.Count > 0)
        {
            // Uses the same ordering as storageFileName, so both refer to the same latest version.
            var latestVersion = versions.OrderByDescending(p => p.VersionNo).FirstOrDefault();
            
            versionNo = latestVersion.VersionNo;

            //get the actual file
            var currentRecord = await _repository.GetAsync(latestVersion.FileId).ConfigureAwait(false);
            // Example: a latest VersionNo of 3 gives the record LatestFileVersionNo 4.
            currentRecord.LatestFileVersionNo = versionNo + 1;
            await _repository.UpdateAsync(currentRecord).ConfigureAwait(false);

            // AddFileVersion reads the new number from input, so it must be set before that call.
            input.LatestFileVersionNo = latestVersion.VersionNo + 1;

            await AddFileVersion(currentRecord.Id, objectKey, storageFileName, input).ConfigureAwait(false);

            return _mapper.Map<FileBase, FileBaseDto>(currentRecord);
        }

        // The mapping ignores Id, so the key is assigned on insert.
        var file = _mapper.Map<CreateUpdateFileBaseDto, FileBase>(input);
        file.LatestFileVersionNo = versionNo + 1;

        input.LatestFileVersionNo = versionNo + 1;

        // Saving at once (true) makes the generated Id available to AddFileVersion below.
        var savedFile = await _repository.InsertAsync(file, true).ConfigureAwait(false);

        await AddFileVersion(savedFile.Id, objectKey, storageFileName, input).ConfigureAwait(false);

        return _mapper.Map<FileBase, FileBaseDto>(savedFile);
    }

    /// <summary>
    /// Builds the version row from input; callers must set input.LatestFileVersionNo first, and a
    /// missing ContentLength throws when .Value is read.
    /// </summary>
    private async Task AddFileVersion(long fileId, string objectKey, string storageFileName, CreateUpdateFileBaseDto input)
    {
        var version = new FileVersion()
        {
            FileId = fileId,
            VersionNo = input.LatestFileVersionNo.Value,
            FileName = storageFileName,
            OriginalFile = input.FileStreamContent.FileName,
            FileSize = input.FileStreamContent.ContentLength.Value,
            Status = "active",
            ObjectStoragePath = objectKey,
            UploadedToServer = "minio",
            FileType = "normal",
            ObjectStorageDateUploaded = DateTime.Now,
            ObjectStorageStatus = "moved and local deleted",
            ObjectId = input.ObjectId,
            ObjectType = input.ObjectType
        };

        // Not saved at once; the row is written when the surrounding unit of work completes.
        await _versionRepository.InsertAsync(version).ConfigureAwait(false);
    }

    /// <summary>
    /// Backslashes become slashes so that Path.GetFileName cuts Windows-style directories on any
    /// OS: "C:\docs\a.pdf" and "x/../a.pdf" both yield "a.pdf".
    /// </summary>
    private static string GetStorageFileName(string fileName)
    {
        var name = Path.GetFileName(fileName?.Replace('\\', '/'));
        // A null input gives a null name from Path.GetFileName, which is rejected here along with
        // blank and dot-only names.
        if (string.IsNullOrWhiteSpace(name) || name == "." || name == "..")
        {
            throw new ArgumentException("Invalid file name.", nameof(fileName));
        }
        return name;
    }
}
