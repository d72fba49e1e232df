// Stand-in for SharpAbp.Abp.FileStoring.Minio, which no registry here serves: the module and the
// file provider, on the Minio 7.0.0 client, reading the container's Minio.* values.
using Minio;
using Minio.DataModel.Args;
using Volo.Abp.Modularity;

namespace SharpAbp.Abp.FileStoring.Minio;

/// <summary>
/// Empty in this stub, whereas SharpAbp's Minio module declares its module dependencies and sets up
/// the Minio provider.
/// </summary>
public class AbpFileStoringMinioModule : AbpModule
{
}

public class MinioFileProvider : IFileProvider
{
    public async Task<string> SaveAsync(FileProviderSaveArgs args)
    {
        using var client = CreateClient(args);
        await client.PutObjectAsync(new PutObjectArgs()
            .WithBucket(GetBucketName(args))
            .WithObject(args.ObjectName)
            .WithStreamData(args.FileStream)
            .WithObjectSize(args.FileStream.Length));
        return args.ObjectName;
    }

    public async Task<bool> DeleteAsync(FileProviderDeleteArgs args)
    {
        using var client = CreateClient(args);
        await client.RemoveObjectAsync(new RemoveObjectArgs().WithBucket(GetBucketName(args)).WithObject(args.ObjectName));
        return true;
    }

    public async Task<bool> DownloadAsync(FileProviderDownloadArgs args)
    {
        using var client = CreateClient(args);
        await client.GetObjectAsync(new GetObjectArgs().WithBucket(GetBucketName(args)).WithObject(args.ObjectName).WithFile(args.FileName));
        return true;
    }

    public async Task<string> GetAccessUrlAsync(FileProviderAccessArgs args)
    {
        using var client = CreateClient(args);
        var seconds = args.Expires.HasValue ? (int)(args.Expires.Value - DateTime.Now).TotalSeconds : 3600;
        return await client.PresignedGetObjectAsync(new PresignedGetObjectArgs()
            .WithBucket(GetBucketName(args))
            .WithObject(args.ObjectName)
            .WithExpiry(seconds));
    }

    private static string GetBucketName(FileProviderArgs args) => args.Configuration.GetConfiguration<string>("Minio.BucketName");

    private static IMinioClient CreateClient(FileProviderArgs args) => new MinioClient()
        .WithEndpoint(args.Configuration.GetConfiguration<string>("Minio.EndPoint"))
        .WithCredentials(
            args.Configuration.GetConfiguration<string>("Minio.AccessKey"),
            args.Configuration.GetConfiguration<string>("Minio.SecretKey"))
        .Build();
}
