// Stand-in for SharpAbp.Abp.FileStoring, which no registry here serves: the file provider, its
// arguments and the container configuration, with the members that the project calls.
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;

namespace SharpAbp.Abp.FileStoring;

public interface IFileProvider
{
    /// <returns>The stored object's key.</returns>
    Task<string> SaveAsync(FileProviderSaveArgs args);

    Task<bool> DeleteAsync(FileProviderDeleteArgs args);

    /// <summary>
    /// Writes the object to the local file that the arguments name.
    /// </summary>
    Task<bool> DownloadAsync(FileProviderDownloadArgs args);

    /// <summary>
    /// A link that serves the object without credentials.
    /// </summary>
    Task<string> GetAccessUrlAsync(FileProviderAccessArgs args);
}

public abstract class FileProviderArgs
{
    public FileContainerConfiguration Configuration { get; }

    public string ObjectName { get; }

    protected FileProviderArgs(FileContainerConfiguration configuration, string objectName)
    {
        Configuration = configuration;
        ObjectName = objectName;
    }
}

/// <summary>
/// Ext and overrideExisting are taken as the callers give them; a save replaces an object of the
/// same name.
/// </summary>
public class FileProviderSaveArgs : FileProviderArgs
{
    public Stream FileStream { get; }

    public FileProviderSaveArgs(string name, FileContainerConfiguration configuration, string objectName, Stream fileStream, string ext, bool overrideExisting)
        : base(configuration, objectName)
    {
        FileStream = fileStream;
    }
}

public class FileProviderDeleteArgs : FileProviderArgs
{
    public FileProviderDeleteArgs(string name, FileContainerConfiguration configuration, string objectName)
        : base(configuration, objectName)
    {
    }
}

public class FileProviderDownloadArgs : FileProviderArgs
{
    public string FileName { get; }

    public FileProviderDownloadArgs(string name, FileContainerConfiguration configuration, string objectName, string fileName)
        : base(configuration, objectName)
    {
        FileName = fileName;
    }
}

/// <summary>
/// The link expires at the given time, in an hour when none is given; checkFileExist is taken as
/// the callers give it, and the object is not looked up first.
/// </summary>
public class FileProviderAccessArgs : FileProviderArgs
{
    public DateTime? Expires { get; }

    public FileProviderAccessArgs(string name, FileContainerConfiguration configuration, string objectName, DateTime? expires, bool checkFileExist)
        : base(configuration, objectName)
    {
        Expires = expires;
    }
}

public class FileContainerConfiguration
{
    private readonly Dictionary<string, object> _properties = new();

    public string Provider { get; set; }

    public T GetConfiguration<T>(string name) => (T)_properties[name];

    public FileContainerConfiguration SetConfiguration(string name, object value)
    {
        _properties[name] = value;
        return this;
    }
}

public class FileContainerConfigurations
{
    public FileContainerConfiguration Default { get; } = new();

    public FileContainerConfigurations ConfigureDefault(Action<FileContainerConfiguration> configureAction)
    {
        configureAction(Default);
        return this;
    }
}

public class AbpFileStoringOptions
{
    public FileContainerConfigurations Containers { get; } = new();
}

public interface IFileContainerConfigurationProvider
{
    FileContainerConfiguration Get(string name);
}

/// <summary>
/// Only the default container is configured, so every name gets it.
/// </summary>
public class DefaultFileContainerConfigurationProvider : IFileContainerConfigurationProvider, ITransientDependency
{
    private readonly AbpFileStoringOptions _options;

    public DefaultFileContainerConfigurationProvider(IOptions<AbpFileStoringOptions> options)
    {
        _options = options.Value;
    }

    public FileContainerConfiguration Get(string name) => _options.Containers.Default;
}
