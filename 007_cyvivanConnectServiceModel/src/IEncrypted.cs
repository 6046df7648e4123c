/*
 * Lets an object encrypt and decrypt itself and report its state through a settable flag.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IEncrypted
{
    void Decrypt();
    void Encrypt();
    bool IsEncrypted { get; set; }
}
