/*
 * Both methods do synchronous file work and return an already completed task. The JSON holds host,
 * port, username and the two secrets in encrypted form, so reading must decrypt with the same
 * crypto service that writing encrypted with.
 */
using OCCommon.Services.Crypto;
using OCCommon.Types;
using OCPlugin.Services.InfoStore.Types;
using System;
using System.IO;
using System.Threading.Tasks;

namespace OCPlugin.Services.InfoStore
{
    /// <summary>
    /// Keeps the service endpoint across starts in the user's application data, its secrets encrypted for the user.
    /// </summary>
    internal class InfoStoreSvc : IInfoStoreSvc
    {
        /// <summary>
        /// A fixed per-user path: every instance reads and writes this one file.
        /// </summary>
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OCPlugin", "endpoint.json");

        private readonly ICryptoSvc _crypto;

        public InfoStoreSvc(ICryptoSvc crypto)
        {
            _crypto = crypto;
        }

        public Task<OCEndpointInfo> GetOcEndpointInfo()
        {
            // A missing file gives null, which callers must handle. An existing file is read in
            // full on every call, with nothing cached.
            var info = File.Exists(FilePath) ? Utils.DeserializeJson<OCEndpointInfo>(File.ReadAllText(FilePath)) : null;
            if (info != null)
            {
                // Undoes the encryption that SetOcEndpointInfo applied, so the returned object
                // carries plain-text secrets.
                info.Password = _crypto.Decrypt(info.Password);
                info.AuthToken = _crypto.Decrypt(info.AuthToken);
            }

            return Task.FromResult(info);
        }

        /// <summary>
        /// Serializes a new copy, so the caller's object keeps its plain-text Password and
        /// AuthToken. Only Host, Port, Username and the two secrets are written, and the file is
        /// overwritten each time.
        /// </summary>
        public Task SetOcEndpointInfo(OCEndpointInfo info)
        {
            // CreateDirectory does nothing when the folder already exists, so the first save also
            // creates the folder.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, Utils.SerializeJson(new OCEndpointInfo
            {
                Host = info.Host,
                Port = info.Port,
                Username = info.Username,
                Password = _crypto.Encrypt(info.Password),
                AuthToken = _crypto.Encrypt(info.AuthToken),
            }));
            return Task.CompletedTask;
        }
    }
}
