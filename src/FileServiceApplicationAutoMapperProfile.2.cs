/*
 * Defines AutoMapper maps for the file service: each entity maps to its read DTO, and each
 * create/update DTO maps back to its entity.
 */
using AutoMapper;
using Pelmenia.Dash.FileService.Dtos;

namespace Pelmenia.Dash.FileService;

public class FileServiceApplicationAutoMapperProfile : Profile
{
    public FileServiceApplicationAutoMapperProfile()
    {
        CreateMap<FileCategory, FileCategoryDto>();
        // Navigation properties, tenant and key are ignored, so input DTOs cannot set them and the
        // module's validation does not flag them as unmapped.
        CreateMap<CreateUpdateFileCategoryDto, FileCategory>()
            .Ignore(p => p.CategoryParent)
            .Ignore(p => p.InverseFileCategoryParent)
            .Ignore(p => p.Files)
            .Ignore(p => p.TenantId)
            .Ignore(p => p.Id);
        CreateMap<FileBase, FileBaseDto>();
        CreateMap<CreateUpdateFileBaseDto, FileBase>()
            .IgnoreFullAuditedObjectProperties()
            .Ignore(p => p.FileCategory)
            .Ignore(p => p.FileVersions)
            .Ignore(p => p.TenantId)
            .Ignore(p => p.Id);
        CreateMap<FileVersion, FileVersionDto>();
        CreateMap<CreateUpdateFileVersionDto, FileVersion>()
            .IgnoreFullAuditedObjectProperties()
            .Ignore(p => p.File)
            .Ignore(p => p.TenantId)
            .Ignore(p => p.Id);
    }
}
