/*
 * Declares image export from an ImageExportContext, saving one ImageContainer, and saving links
 * for uploaded files. Only the last two take a database context.
 */
using System.Collections.Generic;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IImageRepository
    {
        IEnumerable<ImageContainer> GetAllImages(ImageExportContext exportContext);
        ImageContainer SaveImage(IOrmLiteDbContext dbContext, ImageContainer data);
        void SaveLinks(IOrmLiteDbContext dbContext, List<FileUploadDetails> files);
    }
}
