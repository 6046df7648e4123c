/*
 * Names a submodule and gives it optional upper and lower pick counts.
 */
namespace cyvivan.Connect.ServiceModel;

public interface ISubModule
{
    // Properties
    string SubModuleId { get; set; }
    string SubModuleName { get; set; }
    int? SubModulePickMax { get; set; }
    int? SubModulePickMin { get; set; }
}
