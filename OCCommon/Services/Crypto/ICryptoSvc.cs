/*
 * Contract for turning strings into encrypted text and back.
 */
using OCCommon.Services.ServiceFactory;

namespace OCCommon.Services.Crypto
{
    public interface ICryptoSvc
    {
        string Decrypt(string input);
        string Encrypt(string input);
    }
}
