/*
 * Checks encryption on DTOs. A Login password is encrypted once, survives JSON and is decrypted
 * once. Settings encrypt and restore the SMTP password and the connection string. Null and empty
 * strings stay as they are.
 */
using cyvivan.Connect.ServiceModel;
using ServiceStack.Text;
using Xunit;

namespace Backend.Tests.ServiceModel
{
    public class EncryptionTests
    {
        [Fact]
        public void LoginPasswordIsEncryptedOnceAndSurvivesTheWire()
        {
            var login = new Login { UserName = "anna", Password = "geheim" };

            login.Encrypt();
            var encrypted = login.Password;
            // A second Encrypt must leave the value alone, so the object has to know it is already
            // encrypted.
            login.Encrypt();

            Assert.NotEqual("geheim", encrypted);
            Assert.Equal(encrypted, login.Password);
            Assert.Equal("anna", login.UserName);

            // After the JSON round trip Decrypt still restores the plain text, so the encrypted
            // state travels with the serialized object.
            var received = JsonSerializer.DeserializeFromString<Login>(JsonSerializer.SerializeToString(login));
            received.Decrypt();
            Assert.Equal("geheim", received.Password);
            Assert.False(received.IsEncrypted);

            // Decrypting a plain password again changes nothing.
            received.Decrypt();
            Assert.Equal("geheim", received.Password);
        }

        [Fact]
        public void SettingsEncryptTheirSecretSectionsAndSkipMissingOnes()
        {
            // Every other section stays null, which Encrypt and Decrypt must pass over without
            // throwing.
            var settings = new Settings
            {
                SmtpConfig = new SmtpConfig { Password = "smtp-pw" },
                TargetSystemOptions = new TargetSystemConfig { ConnectionString = "Server=127.0.0.1;Password=db-pw" },
            };

            settings.Encrypt();
            Assert.NotEqual("smtp-pw", settings.SmtpConfig.Password);
            Assert.NotEqual("Server=127.0.0.1;Password=db-pw", settings.TargetSystemOptions.ConnectionString);

            settings.Decrypt();
            Assert.Equal("smtp-pw", settings.SmtpConfig.Password);
            Assert.Equal("Server=127.0.0.1;Password=db-pw", settings.TargetSystemOptions.ConnectionString);
        }

        [Fact]
        public void EmptyValuesStayEmpty()
        {
            Assert.Null(EncryptionHelper.EncryptString(null));
            Assert.Equal("", EncryptionHelper.DecryptString(""));
        }
    }
}
