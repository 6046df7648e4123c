/*
 * Contract exposing shared GlobalInfos and a configuration manager, both replaceable through their
 * setters.
 */
namespace cyvivan.Connect.Privoria
{
    public interface IPrivoriaRepository
    {
        GlobalInfos GlobalInfos { get; set; }
        ServiceInterface.IConfigurationManager ConfigurationManager { get; set; }
    }
}
