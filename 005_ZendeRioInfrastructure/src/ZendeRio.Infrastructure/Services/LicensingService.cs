/*
 * Activates and checks a per-machine license. A JSON license file is read through a
 * source-generated context, and its RSA signature over hardware hash, customer name and issue date
 * is verified with an embedded public key. Its hardware hash must also equal one computed from WMI
 * board, CPU and system UUID values. A license that passes both checks is copied to a machine-wide
 * file and kept in a cached field shared by IsActivatedAsync, GetCurrentLicenseAsync and
 * EnsureActive. Once that field is set, none of them reads the file again.
 */
using System;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using ZendeRio.Core.Models;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Exceptions;

namespace ZendeRio.Infrastructure.Services
{
    [JsonSourceGenerationOptions(WriteIndented = true)]
    [JsonSerializable(typeof(LicenseInfo))]
    internal partial class LicenseJsonContext : JsonSerializerContext { }

    /// <summary>
    /// Gerencia a ativação e validação de licenças do LeiaFácil.
    /// </summary>
    public class LicensingService : ILicensingService
    {
        private readonly ILoggerService _logger;
        /// <summary>
        /// Set by ActivateAsync, GetCurrentLicenseAsync or EnsureActive, in each case only after
        /// the signature and hardware checks pass, and never cleared here.
        /// </summary>
        private LicenseInfo? _cachedLicense;
        /// <summary>
        /// Appended to the hardware values before hashing, so the resulting code depends on this
        /// text as well as on the machine.
        /// </summary>
        private const string SALT = "ZendeRio_v2_Secure_Salt";

        // Chave pública embutida
        private const string _k1 = "<RSAKeyValue><Modulus>yVIRy9hO5nPJXQ5V2ihiAKaMdaDfEOA31yNWXTxGztubTRq0C5vc/6Zf82pbomRphJM/qyEuKIc4lm0HSOOoqBjwfm";


        /// <summary>
        /// Under CommonApplicationData, so the saved license is shared by all users of the machine.
        /// </summary>
        private string LicensePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "ZendeRio", "zenderio.lic");

        public LicensingService(ILoggerService logger)
        {
            _logger = logger;
        }

        public async Task<bool> IsActivatedAsync()
        {
            // GetCurrentLicenseAsync returns null when no valid file is saved, so in that case the
            // file is looked up again on every later call.
            if (_cachedLicense == null)
            {
                _cachedLicense = await GetCurrentLicenseAsync();
            }
            
            return _cachedLicense != null && _cachedLicense.IsValid;
        }

        /// <summary>
        /// Exceptions are logged and turned into a fixed error string, so callers always receive a
        /// string in the LF- form.
        /// </summary>
        public string GetHardwareHash()
        {
            try 
            {
                // Identificadores de Hardware (ProcessorId, BaseBoard)
                string boardId = GetManagementId("Win32_BaseBoard", "SerialNumber");
                string cpuId = GetManagementId("Win32_Processor", "ProcessorId");
                string systemUuid = GetManagementId("Win32_ComputerSystemProduct", "UUID");

                // Each value is trimmed and upper-cased so whitespace or casing differences from
                // WMI do not change the hash; a missing value enters as "N/A".
                string rawString = $"{boardId.Trim().ToUpper()}-{cpuId.Trim().ToUpper()}-{systemUuid.Trim().ToUpper()}-{SALT}";

                using var sha = SHA256.Create();
                byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(rawString));
                // BitConverter gives dash-separated byte pairs; removing the dashes leaves 64 hex
                // characters, and only the first 12 are used, e.g. a hash starting "3F2A9C01B7D4"
                // becomes "LF-3F2A-9C01-B7D4".
                string hash = BitConverter.ToString(bytes).Replace("-", "").ToUpper();

                // Formato amigável: LF-XXXX-XXXX-XXXX
                return $"LF-{hash.Substring(0, 4)}-{hash.Substring(4, 4)}-{hash.Substring(8, 4)}";
            }
            catch (Exception ex)
            {
                _logger.Log($"[Licensing ERR] Falha ao gerar Hardware Hash: {ex.Message}");
                return "LF-ERROR-HASH-GEN";
            }
        }

        /// <summary>
        /// Returns the first value that is non-empty, longer than three characters and not the "TO
        /// BE FILLED BY O.E.M." placeholder; a query failure or no usable value gives "N/A".
        /// </summary>
        private string GetManagementId(string wmiClass, string wmiProperty)
        {
            try
            {
                using var searcher = new ManagementObjectSearcher($"SELECT {wmiProperty} FROM {wmiClass}");
                foreach (var obj in searcher.Get())
                {
                    var value = obj[wmiProperty]?.ToString();
                    if (!string.IsNullOrEmpty(value) && value.ToUpper() != "TO BE FILLED BY O.E.M." && value.Length > 3)
                        return value;
                }
            }
            catch { }
            return "N/A";
        }

        /// <summary>
        /// Checks run in order: signature, then hardware, then saving. Any exception returns a new
        /// LicenseInfo with IsValid false instead of throwing, so callers must inspect IsValid.
        /// </summary>
        public async Task<LicenseInfo> ActivateAsync(string filePath)
        {
            try
            {
                _logger.Log($"[Licensing] Tentativa de ativação com ficheiro: {filePath}");

                if (!File.Exists(filePath))
                    throw new FileNotFoundException("Ficheiro de licença não encontrado.");

                var json = await File.ReadAllTextAsync(filePath);
                var license = JsonSerializer.Deserialize<LicenseInfo>(json, _jsonOptions);

                if (license == null)
                    throw new Exception("Formato de licença inválido.");

                // 1. Verificar Assinatura
                license.IsValid = VerifySignature(license);

                // 2. Verificar Hardware ID
                string currentHash = GetHardwareHash();
                // The hardware comparison runs only when the signature passed, so a bad signature
                // is never logged as a hardware mismatch.
                if (license.IsValid && license.HardwareHash != currentHash)
                {
                    _logger.Log($"[Licensing] Licença válida mas para hardware diferente. Licença: {license.HardwareHash}, PC: {currentHash}");
                    license.IsValid = false;
                }

                if (license.IsValid)
                {
                    // Salvar licença localmente
                    Directory.CreateDirectory(Path.GetDirectoryName(LicensePath)!);
                    // The raw JSON text is saved, not a re-serialized object, so later loads
                    // verify exactly the signed file.
                    await File.WriteAllTextAsync(LicensePath, json);
                    _cachedLicense = license;
                    _logger.Log($"[Licensing] Ativação bem-sucedida para {license.CustomerName}");
                }

                return license;
            }
            catch (Exception ex)
            {
                _logger.Log($"[Licensing ERR] Erro na ativação: {ex.Message}");
                return new LicenseInfo { IsValid = false };
            }
        }

        /// <summary>
        /// The signed text is "hash|customer|date" with the date as yyyy-MM-dd, so only the day of
        /// IssueDate counts. Changing any of the three fields breaks verification. A bad key, a
        /// non-Base64 signature or a null signature ends in the catch and gives false.
        /// </summary>
        private bool VerifySignature(LicenseInfo license)
        {
            try
            {
                // Chave pública embutida
                using var rsa = new RSACryptoServiceProvider();
                // The key XML is built by joining _k1 with fields held by three other classes, in
                // this order.
                string key = _k1 + UserSettings._k2 + InternalKeyBuffer._k3 + FilePickerService._k4;
                
                rsa.FromXmlString(key);

                string dataToVerify = $"{license.HardwareHash}|{license.CustomerName}|{license.IssueDate:yyyy-MM-dd}";
                byte[] dataBytes = Encoding.UTF8.GetBytes(dataToVerify);
                byte[] signatureBytes = Convert.FromBase64String(license.Signature.Trim());

                // This overload with a hash OID checks a PKCS#1 v1.5 signature over the SHA-256 of
                // the data.
                return rsa.VerifyData(dataBytes, CryptoConfig.MapNameToOID("SHA256"), signatureBytes);
            }
            catch (Exception ex)
            {
                _logger.Log($"[Licensing ERR] Falha na verificação RSA: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns the cached license if set. Otherwise it reads the saved file, re-verifies
        /// signature and hardware, and caches the result only on success. Read or parse errors give
        /// null.
        /// </summary>
        public async Task<LicenseInfo?> GetCurrentLicenseAsync()
        {
            if (_cachedLicense != null) return _cachedLicense;

            try
            {
                if (File.Exists(LicensePath))
                {
                    var json = await File.ReadAllTextAsync(LicensePath);
                    var license = JsonSerializer.Deserialize<LicenseInfo>(json, _jsonOptions);
                    
                    if (license != null)
                    {
                        license.IsValid = VerifySignature(license);
                        if (license.IsValid && license.HardwareHash == GetHardwareHash())
                        {
                            _cachedLicense = license;
                            return license;
                        }
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Synchronous guard for critical features. It loads the saved file with blocking I/O the
        /// same way GetCurrentLicenseAsync does, then throws LicenseException unless the cached
        /// license has IsValid set.
        /// </summary>
        public void EnsureActive()
        {
            // Tentar carregar se não estiver em cache
            if (_cachedLicense == null && File.Exists(LicensePath))
            {
                try
                {
                    var json = File.ReadAllText(LicensePath);
                    var license = JsonSerializer.Deserialize<LicenseInfo>(json, _jsonOptions);
                    if (license != null && VerifySignature(license) && license.HardwareHash == GetHardwareHash())
                    {
                        _cachedLicense = license;
                    }
                }
                catch { }
            }

            if (_cachedLicense == null || !_cachedLicense.IsValid)
            {
                _logger.Log("[TAMPER] Tentativa de execução de funcionalidade crítica sem licença válida.");
                throw new LicenseException("Software não ativado.");
            }
        }
        /// <summary>
        /// Types resolve through LicenseJsonContext, so these options can deserialize only the
        /// types registered there.
        /// </summary>
        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions 
        { 
            TypeInfoResolver = LicenseJsonContext.Default 
        };
    }
}
