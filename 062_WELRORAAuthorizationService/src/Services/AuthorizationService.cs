/*
 * Decides which services may run by reading a configuration file and its detached signature,
 * verifying them against an embedded public key, and undoing a byte-swap encoding of the
 * configuration. The decoded bytes are deserialized to a ConfigurationModel whose DSP serial
 * number is checked against the expected one. Initialize only stores paths and collaborators, so
 * it must come before every other call. Nothing is cached: each query or intercepted call rereads
 * and reverifies both files. The queries answer false or an empty list when a file is missing or
 * the signature fails, while Intercept throws a distinct exception for each failed check.
 */
using Castle.DynamicProxy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using WELRORA.AuthorizationService.Helper;
using WELRORA.NuGet.DataSigningService.ServiceUI;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.NuGet.InfrastructureModels;

namespace WELRORA.AuthorizationService.Services
{
    internal class AuthorizationService : IAuthorizationService
    {
        //Constants
        private string _publicKey = @"-----BEGIN PUBLIC KEY-----
MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAu4Dkh25n8BcucVw39i2h
4Dtzmi7B1kkc8oQU8VG/jw7XK3jJRfyEXMHQLcmuiirBDA31DWCpRLsS4BIcK+E5
VF0VHKavfy/jJZqORIzFrC+hLkC/aKZDx/BErduiP2FcOA2UhswtnIba6lnLeu8u
hoCADzB+AH0uFdJMCsG67HAVGex/ZVUHGIaGrI0FTb4U6JnO8TWYtOQ7W4OCt+g9
jm1avBO5p9yZ1drFaRNNZhtSnClpPoogMa4AhN0XgArVo3Py6FstggrOduCQ4+0j
AUldKYOLH8g7n6fN9LltRUyUqoyoho60t1K+qkrA5qaGmx7pm1mJOnqmjNYunHtJ
WQIDAQAB
-----END PUBLIC KEY-----";

        //Fields
        private string _configurationFile;
        /// <summary>
        /// Both paths are reopened on every call, so replacing either file on disk changes the next
        /// answer without reinitializing.
        /// </summary>
        private string _signatureFile;
        /// <summary>
        /// Compared by exact, case-sensitive string equality with the DspSerialNumber inside the
        /// decoded configuration.
        /// </summary>
        private string _dspSerialNumber;
        private IDataSigningServiceUi _dataSigningService;
        private ISerializationServiceUi _serializationService;

        /// <summary>
        /// Only stores its arguments; no file is opened and nothing is verified until a query or
        /// interception runs.
        /// </summary>
        public void Initialize(string configurationFile, string signatureFile, string dspSerialNumber, IDataSigningServiceUi dataSigningService, ISerializationServiceUi serializationService)
        {
            _configurationFile = configurationFile;
            _signatureFile = signatureFile;
            _dspSerialNumber = dspSerialNumber;
            _dataSigningService = dataSigningService;
            _serializationService = serializationService;
        }

        public bool IsServiceAuthorized(string serviceId)
        {
            // Null or empty IDs are refused before any file access.
            if (string.IsNullOrEmpty(serviceId)) return false;

            // A missing file of either kind means not authorized rather than an exception.
            if (!File.Exists(_configurationFile) || !File.Exists(_signatureFile)) return false;

            var configurationData = File.ReadAllBytes(_configurationFile);
            var signatureData = File.ReadAllBytes(_signatureFile);

            //Verify signature using DataSignature Service
            bool isVerified = _dataSigningService.VerifyData(configurationData, signatureData, _publicKey);
            // The signature covers the still-encoded file bytes, so it is checked before any
            // decoding or deserialization touches the content.
            if (!isVerified) return false;

            //Reconstruct the data
            var data = ReconstructConfigurationData(configurationData);

            //Deserialize the ConfigurationModel
            var configModel = _serializationService.Deserialize<ConfigurationModel>(data);
            // A configuration whose signature is valid but which names another serial number is
            // still rejected.
            if (!configModel.DspSerialNumber.Equals(_dspSerialNumber)) return false;

            // Only features with IsEnabled set count, so a listed but disabled feature gives
            // false; IDs are matched by exact string equality.
            return configModel.SoftwareFeatures.Where(sf => sf.IsEnabled).Select(sf => sf.Id).Contains(serviceId);
        }

        /// <summary>
        /// Same steps as IsServiceAuthorized, but returns every enabled feature ID, or an empty
        /// list when a file is missing, the signature fails or the serial number differs.
        /// </summary>
        public List<string> GetAuthorizedServiceIds()
        {
            if (!File.Exists(_configurationFile))
            {
                return new List<string>();
            }

            if (!File.Exists(_signatureFile))
            {
                return new List<string>();
            }

            var configurationData = File.ReadAllBytes(_configurationFile);
            var signatureData = File.ReadAllBytes(_signatureFile);

            bool isVerified = _dataSigningService.VerifyData(configurationData, signatureData, _publicKey);
            if (!isVerified) return new List<string>();

            var data = ReconstructConfigurationData(configurationData);

            var configModel = _serializationService.Deserialize<ConfigurationModel>(data);
            if (!configModel.DspSerialNumber.Equals(_dspSerialNumber)) return new List<string>();

            return configModel.SoftwareFeatures.Where(sf => sf.IsEnabled).Select(sf => sf.Id).ToList();
        }

        /// <summary>
        /// Returns every feature in the configuration, enabled or not; unlike the other queries it
        /// does not compare the serial number.
        /// </summary>
        public List<SoftwareFeatureModel> GetAllAuthorizationRequiringServices()
        {
            if (!File.Exists(_configurationFile))
            {
                return new List<SoftwareFeatureModel>();
            }

            if (!File.Exists(_signatureFile))
            {
                return new List<SoftwareFeatureModel>();
            }

            var configurationData = File.ReadAllBytes(_configurationFile);
            var signatureData = File.ReadAllBytes(_signatureFile);

            //Verify signature using DataSignature Service
            bool isVerified = _dataSigningService.VerifyData(configurationData, signatureData, _publicKey);
            if (!isVerified) return new List<SoftwareFeatureModel>();

            //Reconstruct the data
            var data = ReconstructConfigurationData(configurationData);

            //Deserialize the ConfigurationModel
            var configModel = _serializationService.Deserialize<ConfigurationModel>(data);

            // Copying into a new list means callers adding or removing entries do not change the
            // deserialized model's collection.
            return new List<SoftwareFeatureModel>(configModel.SoftwareFeatures);
        }

        /// <summary>
        /// Runs its checks in a fixed order and throws at the first failure: configuration file,
        /// signature file, signature, ServiceId property, serial number, then enabled ID. Proceed
        /// invokes the real method only after all of them pass.
        /// </summary>
        public void Intercept(IInvocation invocation)
        {
            // Messages name the method through its declaring type; a method Run declared on
            // interface X.IFoo is reported as X.IFoo.Run.
            string targetInterfaceFullName = invocation.Method.DeclaringType?.FullName;
            string targetFullName = $"{targetInterfaceFullName}.{invocation.Method.Name}";

            //Verify the configuration file
            if (!File.Exists(_configurationFile))
            {
                throw new FileNotFoundException($"{targetFullName} is not authorized to run because the configuration file could not be found.");
            }

            //Verify the signature file
            if (!File.Exists(_signatureFile))
            {
                throw new FileNotFoundException($"{targetFullName} is not authorized to run because the signature file could not be found.");
            }

            //Read all data
            var configurationData = File.ReadAllBytes(_configurationFile);
            var signatureData = File.ReadAllBytes(_signatureFile);

            //Verify signature using DataSignature Service
            bool isVerified = _dataSigningService.VerifyData(configurationData, signatureData, _publicKey);
            if (!isVerified)
            {
                throw new InvalidSignatureException($"{targetFullName} is not authorized to run because the configuration signature is invalid.");
            }

            //Reconstruct the data
            var data = ReconstructConfigurationData(configurationData);

            //Deserialize the ConfigurationModel
            var configModel = _serializationService.Deserialize<ConfigurationModel>(data);

            //Verify the execution instance ( check if the intercepted instance has a ServiceId property)
            var serviceInstance = invocation.InvocationTarget;
            // The lookup runs on the concrete target type rather than the intercepted interface,
            // so the implementing class must expose a public ServiceId property.
            var propertyInfo = serviceInstance.GetType().GetProperty("ServiceId");

            if (propertyInfo == null)
            {
                throw new ServiceIdPropertyNotFoundException($"{targetFullName} is not authorized to run because {targetInterfaceFullName} does not have a 'ServiceId' property.");
            }

            if (!configModel.DspSerialNumber.Equals(_dspSerialNumber))
            {
                throw new InvalidConfigurationFileException($"{targetFullName} is not authorized to run because the configuration file is invalid.");
            }

            // The value is compared in its ToString form, so a non-string ID must print exactly as
            // the configured feature Id.
            var serviceId = propertyInfo.GetValue(serviceInstance).ToString();

            if (configModel.SoftwareFeatures.Where(sf => sf.IsEnabled).Select(sf => sf.Id).Contains(serviceId))
            {
                //If everything is verified then the service is called
                invocation.Proceed();
            }
            else
            {
                throw new UnauthorizedServiceCallException($"{targetFullName} is not authorized to be executed.");
            }
        }

        /// <summary>
        /// Decodes the configuration layout: a 4-byte swap count N, then N pairs of 4-byte indices,
        /// then the payload whose bytes were swapped pair by pair. Each swap undoes itself, so
        /// replaying the pairs in reverse order restores the original payload.
        /// </summary>
        private byte[] ReconstructConfigurationData(byte[] shuffledData)
        {
            // BitConverter reads in the machine's byte order, so the count and indices must have
            // been written with the same endianness.
            int numberOfSwaps = BitConverter.ToInt32(shuffledData.Take(4).ToArray(), 0);

            var swaps = new List<Tuple<int, int>>(); // List to store indices for swaps

            // Extract swaps in correct order
            for (int i = 0; i < numberOfSwaps; i++)
            {
                // Pair i starts at offset 4 + i * 8 and its second index at 8 + i * 8; for i = 1
                // these are bytes 12 and 16.
                int index1 = BitConverter.ToInt32(shuffledData.Skip(4 + i * 8).Take(4).ToArray(), 0);
                int index2 = BitConverter.ToInt32(shuffledData.Skip(8 + i * 8).Take(4).ToArray(), 0);
                swaps.Add(new Tuple<int, int>(index1, index2)); // Add swap indices to the list
            }

            // Reverse the order of swaps
            swaps.Reverse();

            // With N = 2 the header spans 4 + 2 * 8 = 20 bytes, so the payload starts at offset
            // 20.
            byte[] shuffledArray = shuffledData.Skip(4 + numberOfSwaps * 8).ToArray(); // Skip to start of swapped array

            byte[] orderedByteArray = new byte[shuffledArray.Length];
            Array.Copy(shuffledArray, orderedByteArray, shuffledArray.Length);

            // Reverse the swapping operations
            for (int i = 0; i < numberOfSwaps; i++)
            {
                // Get the indices to swap
                int index1 = swaps[i].Item1;
                // Payload A B C with recorded swaps (0,1) then (1,2) arrives as B C A; reversed,
                // (1,2) gives B A C and then (0,1) gives A B C.
                int index2 = swaps[i].Item2;

                // Swap the bytes back to their original positions
                byte temp = orderedByteArray[index1];
                orderedByteArray[index1] = orderedByteArray[index2];
                orderedByteArray[index2] = temp;
            }

            return orderedByteArray;
        }
    }
}
