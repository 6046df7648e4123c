/*
 * Staff job kinds with explicit values 0 to 3, with Unknown as zero.
 */
namespace cyvivan.Connect.ServiceModel;

public enum StafferJobType
{
    Unknown = 0,
    Planning = 1,
    Administrative = 2,
    Responsible = 3
}
