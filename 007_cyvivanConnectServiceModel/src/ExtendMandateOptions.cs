/*
 * Plain enum; Disabled is value 0, so an unset option reads as Disabled.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum ExtendMandateOptions { Disabled, Enabled }
}
