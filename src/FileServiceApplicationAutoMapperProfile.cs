/*
 * Defines the AutoMapper maps between file categories, files and file versions and their DTOs. The
 * create/update directions ignore every destination member the input must not set, so the module's
 * validated configuration passes.
 */
using AutoMapper;
using Pelmenia.Dash.FileService.Dtos;
using Volo.Abp.AutoMapper;

namespace Pelmenia.Dash.FileService;

public class FileServiceApplicationAutoMapperProfile : Profile
{

    public FileServiceApplicationAutoMapperProfile()
    {
        CreateMap< FileCategory, FileCategoryDto>();
        // Id, TenantId and the navigation properties are ignored, so an input DTO never overwrites
        // identity or tenant and never builds related entities.
        CreateMap<CreateUpdateFileCategoryDto, FileCategory>()
            .Ignore(p => p.CategoryParent)
            .Ignore(p => p.InverseFileCategoryParent)
            .Ignore(p => p.Files)
            .Ignore(p => p.TenantId)
            .Ignore(p => p.Id);
        // Versions are not mapped, so FileBaseDto.FileVersions stays unset here.
        CreateMap<FileBase, FileBaseDto>().Ignore(p => p.FileVersions);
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
