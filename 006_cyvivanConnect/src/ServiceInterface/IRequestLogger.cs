/*
 * Logs a request DTO with its response DTO and an error flag.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IRequestLogger
    {
        void Log(object requestDto, object responseDto, bool isError);
    }
}
