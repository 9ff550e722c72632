using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Reflection;

namespace Shared
{
    public static class AppSettingsManager
    {

        /// <summary>
        /// Every message from this class goes through this one logger, including the entry,
        /// progress and failure messages of each method.
        /// </summary>
        private static readonly ILogger logger = LogManager.Instance.GetLogger(LoggerName.Label);

        /// <summary>
        /// Resolves to AppSettingsManager itself and is passed to every log call as the source
        /// type.
        /// </summary>
        private static readonly Type currentType = MethodBase.GetCurrentMethod().DeclaringType;

        /// <summary>
        /// Adds a new key to the specified section of the config file
        /// </summary>
        public static void AddSettings(Toggle section, string key, string value)
        {
            AppSettingsManager.logger.LogError(currentType, "Entering AddSettings");

            // Both the key and the value must be non-empty. If either is null or empty, the else
            // branch at the end logs the problem and throws.
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
            {
                //open exe config file
                System.Configuration.Configuration objConfigFile = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

                switch (section)
                {
                    case Toggle.Disabled:
                        try
                        {
                            AppSettingsManager.logger.FormatError(currentType, "Trying to check if the key:{0} already exists in appSetting section of config file", key);

                            //check to see if the appSettings section of the config file already contains key
                            string[] appSettingsKeys = objConfigFile.AppSettings.Settings.AllKeys;

                            //check if we are not receiving a null reference
                            if (appSettingsKeys != null)
                            {
                                // Keys are compared with string.Equals, so the match is exact and
                                // case-sensitive. If the key already exists, the method logs and
                                // leaves without changing the file or throwing.
                                if (Array.Exists(appSettingsKeys, c => c.Equals(key))) //if the key already exists in the config file, log a message and leave
                                {
                                    AppSettingsManager.logger.FormatInfo(currentType, "Key:{0} already exists in appSettings section of config file. Please call UpdateSettings method", key);
                                    break;
                                }
                            }
                            AppSettingsManager.logger.FormatError(currentType, "Adding an entry in the appSettings section of config file with key:{0} and value:{1}", key, value);

                            objConfigFile.AppSettings.Settings.Add(key, value);

                            // Modified mode writes only the changes. RefreshSection then drops the
                            // cached copy, so later reads through ConfigurationManager see the new
                            // value instead of the one loaded at startup.
                            objConfigFile.Save(ConfigurationSaveMode.Modified); //save the updated file
                            ConfigurationManager.RefreshSection("appSettings");

                            AppSettingsManager.logger.FormatError(currentType, "Successfully added an entry to appSettings section of config file with key:{0} and value:{1}", key, value);
                        }
                        catch (InvalidOperationException operationEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "InvalidOperationException", operationEx);
                            throw new ConfigurationException("InvalidOperationException", operationEx);
                        }
                        catch (ArgumentException argEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "ArgumentException", argEx);
                            throw new ConfigurationException("ArgumentException", argEx);
                        }
                        catch (ConfigurationErrorsException configEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "Configuration Exception:", configEx);
                            throw new ConfigurationException("Configuration Exception", configEx);
                        }
                        catch (Exception ex)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "Exception:", ex);
                            throw;
                        }
                        break;

                    case Toggle.Enabled:
                        try
                        {
                            // A protected section is decrypted in memory when read and encrypted
                            // again when saved, so it is never written to disk in plain text. An
                            // unprotected section is encrypted before any change is saved.
                            EncryptConfigFileIfDecrypted(objConfigFile); //encrypt the section if it is not yet encrypted

                            // The file must declare encryptedAppSettings as an AppSettingsSection.
                            // If the type is different, the cast throws. If the section is
                            // missing, the next line fails on a null reference.
                            AppSettingsSection encryptedAppSettings = (AppSettingsSection)objConfigFile.GetSection("encryptedAppSettings");
                            string[] keys = encryptedAppSettings.Settings.AllKeys;

                            //check if we are not receiving a null reference
                            if (keys != null) 
                            {
                                if (Array.Exists(keys, c => c.Equals(key))) //if the key already exists in the config file, log a message and leave
                                {
                                    AppSettingsManager.logger.FormatInfo(currentType, "Key:{0} already exists in encryptedAppSettings section of the config file. Call UpdateSettings method ", key);
                                    // This break still passes through the finally block, so the
                                    // section's protection is ensured even when nothing was added.
                                    break;
                                }
                            }

                            // The section is already protected here, so this save writes the new
                            // setting encrypted.
                            encryptedAppSettings.Settings.Add(key, value); //if the key doesnt exist add it
                            objConfigFile.Save(ConfigurationSaveMode.Modified); //save the updated file
                            ConfigurationManager.RefreshSection("encryptedAppSettings");
                        }
                        catch (InvalidOperationException invalidEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "Invalid Operation", invalidEx);
                            throw new ConfigurationException("Invalid Operation Exception", invalidEx);
                        }
                        catch (ConfigurationErrorsException configEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "Configuration Errors Exception", configEx);
                            throw new ConfigurationException("Configuration Errors Exception", configEx);
                        }
                        catch (ArgumentException argEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "ArgumentException", argEx);
                            throw new ConfigurationException("ArgumentException", argEx);
                        }
                        catch (System.Xml.XmlException xmlEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "XmlException", xmlEx);
                            throw new ConfigurationException("XmlException", xmlEx);
                        }
                        catch (Exception ex)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "Unknown Exception", ex);
                            throw;
                        }
                        finally
                        {
                            EncryptConfigFileIfDecrypted(objConfigFile);
                        }
                        break;

                    default:
                        throw new ConfigurationException("Undefined config section specified");
                }
            }
            else
            {
                AppSettingsManager.logger.LogInfo(currentType, "Empty or null value received");
                throw new ConfigurationException("Empty or null value received");
            }
        }


        /// <summary>
        /// Updates a key in the config file
        /// </summary>
        public static void UpdateSettings(Toggle section, string key, string value)
        {
            AppSettingsManager.logger.LogError(currentType, "Entering UpdateSettings");

            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
            {
                //open exe config file
                System.Configuration.Configuration objConfigFile = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

                switch (section)
                {
                    case Toggle.Disabled:
                        try
                        {
                            AppSettingsManager.logger.FormatError(currentType, "Trying to check if the key:{0} already exists in appSetting section of config file", key);

                            //check to see if the appSettings section of the config file already contains key
                            string[] appSettingsKeys = objConfigFile.AppSettings.Settings.AllKeys;
                            //check if we are not receiving a null reference
                            if (appSettingsKeys != null)
                            {
                                // The match is exact and case-sensitive, so a key that differs
                                // only in case counts as missing and is left unchanged.
                                if (Array.Exists(appSettingsKeys, c => c.Equals(key))) //if the key already exists in the config file, update it
                                {
                                    AppSettingsManager.logger.FormatError(currentType, "Key:{0} exists in the appSettings section. Updating it with the value:{1}", key, value);
                                    
                                    objConfigFile.AppSettings.Settings[key].Value = value; //update the key to new value

                                    objConfigFile.Save(ConfigurationSaveMode.Modified); //save the updated file
                                    ConfigurationManager.RefreshSection("appSettings");

                                    AppSettingsManager.logger.FormatError(currentType, "Key:{0} successfully updated with the value:{1} in the appSettings section", key, value);
                                }
                                else
                                {
                                    AppSettingsManager.logger.FormatInfo(currentType, "key:{0} doesnt exist in appSettings section of config file. Cant update", key);
                                }
                            }
                            else
                            {
                                AppSettingsManager.logger.FormatInfo(currentType, "key:{0} doesnt exist in appSettings section of config file. Cant update", key);
                            }
                        }
                        catch (ArgumentException argEx)
                        {
                            throw new ConfigurationException("ArgumentException", argEx);
                        }
                        catch (ConfigurationErrorsException configEx)
                        {
                            throw new ConfigurationException("Configuration Exception", configEx);
                        }
                        catch (Exception ex)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "Exception", ex);
                            throw;
                        }
                        break;

                    case Toggle.Enabled:
                        try
                        {
                            // This uses the same protection handling as AddSettings. The file is
                            // written at most twice: once to encrypt an unprotected section, and
                            // once with the new value.
                            EncryptConfigFileIfDecrypted(objConfigFile); //encrypt the section if it is not yet encrypted

                            AppSettingsSection encryptedAppSettings = (AppSettingsSection)objConfigFile.GetSection("encryptedAppSettings");
                            string[] keys = encryptedAppSettings.Settings.AllKeys;
                            //check if we are not receiving a null reference
                            if (keys != null)
                            {
                                if (Array.Exists(keys, c => c.Equals(key))) //if the key already exists in the config file, update it
                                {
                                    // The value is written into the protected section, which is
                                    // encrypted again when it is saved.
                                    encryptedAppSettings.Settings[key].Value = value;
                                    objConfigFile.Save(ConfigurationSaveMode.Modified); //save the updated file
                                    ConfigurationManager.RefreshSection("encryptedAppSettings");
                                }
                                else
                                {
                                    AppSettingsManager.logger.FormatInfo(currentType, "Key:{0} doesn't exist in encryptedAppSettings section. Cannot update the value", key);
                                }
                            }
                            else
                            {
                                AppSettingsManager.logger.FormatInfo(currentType, "Key:{0} doesn't exist in encryptedAppSettings section. Cannot update the value", key);
                            }
                        }
                        catch (ArgumentException argEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "ArgumentException", argEx);
                            throw new ConfigurationException("ArgumentException", argEx);
                        }
                        catch (ConfigurationErrorsException configEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "ConfigurationErrorsException", configEx);
                            throw new ConfigurationException("ConfigurationErrorsException", configEx);
                        }
                        catch (InvalidOperationException invalidEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "InvalidOperationException", invalidEx);
                            throw new ConfigurationException("InvalidOperationException", invalidEx);
                        }
                        catch (System.Xml.XmlException xmlEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "XMLException:", xmlEx);
                            throw new ConfigurationException("XmlException", xmlEx);
                        }
                        catch (Exception ex)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "Exception:", ex);
                            throw;
                        }
                        finally
                        {
                            EncryptConfigFileIfDecrypted(objConfigFile);
                        }
                        break;
                    
                    default:
                        throw new ConfigurationException("Undefined Config section specified");
                }
            }
            else
            {
                AppSettingsManager.logger.LogInfo(currentType, "Null or empty value received for key or value");
                throw new ConfigurationException("Null or empty value received for key or value");
            }
        }


        /// <summary>
        /// Deletes a key in the the config file
        /// </summary>
        public static void DeleteSettings(Toggle section, string key)
        {
            AppSettingsManager.logger.LogError(currentType, "Entering DeleteSettings");

            if (!string.IsNullOrEmpty(key))
            {
                //open exe config file
                System.Configuration.Configuration objConfigFile = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

                switch (section)
                {
                    case Toggle.Disabled:
                        try
                        {
                            AppSettingsManager.logger.FormatError(currentType, "Trying to check if the key:{0} already exists in appSettings section of config file", key);

                            //check to see if the appSettings section of the config file already contains key
                            string[] appSettingsKeys = objConfigFile.AppSettings.Settings.AllKeys;
                            
                            //check if we are not receiving a null reference
                            if (appSettingsKeys != null) 
                            {
                                if (Array.Exists(appSettingsKeys, c => c.Equals(key))) //if the key already exists in the config file, remove it
                                {
                                    
                                    AppSettingsManager.logger.FormatError(currentType, "Key:{0} exists! Removing the key from appSettings section", key);

                                    // The presence check above makes sure the key exists before it
                                    // is removed, so this call always has a matching key to
                                    // remove.
                                    objConfigFile.AppSettings.Settings.Remove(key); //remove the item

                                    objConfigFile.Save(ConfigurationSaveMode.Modified); //save the updated file
                                    ConfigurationManager.RefreshSection("appSettings");
                                }
                                else
                                {
                                    AppSettingsManager.logger.FormatInfo(currentType, "Specified key:{0} doesn't exist in appSettings section. Cannot remove!", key);
                                }
                            }
                            else
                            {
                                AppSettingsManager.logger.FormatInfo(currentType, "Specified key:{0} doesn't exist in appSettings section. Cannot remove!", key);
                            }
                        }
                        catch (ArgumentException argEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "ArgumentException", argEx);
                            throw new ConfigurationException("ArgumentException", argEx);
                        }
                        catch (ConfigurationErrorsException configEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "ConfigurationErrorsException", configEx);
                            throw new ConfigurationException("ConfigurationErrorsException", configEx);
                        }
                        catch (Exception ex)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "Exception:", ex);
                            throw;
                        }
                        break;

                    case Toggle.Enabled:
                        try
                        {
                            // The section is protected before the key list is read; the settings
                            // of a protected section are decrypted in memory when they are read.
                            EncryptConfigFileIfDecrypted(objConfigFile); //encrypt the section if it is not yet encrypted

                            AppSettingsSection appSettings = (AppSettingsSection)objConfigFile.GetSection("encryptedAppSettings");

                            string[] keys = appSettings.Settings.AllKeys;

                            //check if we are not receiving a null reference
                            if (keys != null) 
                            {
                                if (Array.Exists(keys, c => c.Equals(key))) //if the key already exists in the config file, remove it
                                {
                                    
                                    // Like the other changes, the removal is saved with the
                                    // section still encrypted.
                                    appSettings.Settings.Remove(key); //remove the item

                                    objConfigFile.Save(ConfigurationSaveMode.Modified);

                                    ConfigurationManager.RefreshSection("encryptedAppSettings");
                                }
                                else
                                {
                                    AppSettingsManager.logger.FormatInfo(currentType, "Key:{0} does not exist in the encryptedAppSettings section. Cannot delete", key);
                                }
                            }
                            else
                            {
                                AppSettingsManager.logger.FormatInfo(currentType, "Key:{0} does not exist in the encryptedAppSettings section. Cannot delete", key);
                            }
                        }
                        catch (ConfigurationErrorsException configEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "ConfigurationErrorsException", configEx);
                            throw new ConfigurationException("ConfigurationErrorsException", configEx);
                        }
                        catch (System.Xml.XmlException xmlEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "XmlException", xmlEx);
                            throw new ConfigurationException("XmlException", xmlEx);
                        }
                        catch (ArgumentException argEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "ArgumentException", argEx);
                            throw new ConfigurationException("ArgumentException", argEx);
                        }
                        catch (InvalidOperationException ioEx)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "InvalidOperationException", ioEx);
                            throw new ConfigurationException("InvalidOperationException", ioEx);
                        }
                        catch (Exception ex)
                        {
                            AppSettingsManager.logger.LogInfo(currentType, "Exception", ex);
                            throw;
                        }
                        finally
                        {
                            EncryptConfigFileIfDecrypted(objConfigFile);
                        }
                        break;

                    default:
                        throw new ConfigurationException("Undefined section specified");
                }
            }
            else
            {
                AppSettingsManager.logger.LogInfo(currentType, "Key not specified or null");
                throw new ConfigurationException("Key not specified or null");
            }
        }


        /// <summary>
        /// Gets a value corresponding to a key in the config file.
        /// </summary>
        public static string GetSettings(Toggle section, string key, bool logEntry = true)
        {
           // A caller can turn off this method's own logging, for example for reads that happen
           // often. The flag does not reach the encryption helpers.
           if (logEntry)
                AppSettingsManager.logger.LogDebug(currentType, "Entering GetSettings");

            if (!string.IsNullOrEmpty(key))
            {
                //open exe config file
                System.Configuration.Configuration objConfigFile = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

                // Neither case ends with a break. Every path in the switch either returns or
                // throws, so control can never fall through.
                switch (section)
                {
                    case Toggle.Disabled:
                        try
                        {
                            //check to see if the appSettings section of the config file already contains key
                            string[] appSettingsKeys = objConfigFile.AppSettings.Settings.AllKeys;

                            //Check if the returned array is not null. If we get a null reference, we wont perform any operations on the array.
                            if (appSettingsKeys != null) 
                            {
                                if (Array.Exists(appSettingsKeys, c => c.Equals(key))) //if the key exists in the config file, return the value associated with the key
                                {
                                    if (logEntry)
                                        AppSettingsManager.logger.FormatDebug(currentType, "Trying to check if the key:{0} exists in appSettings section of the config file", key);

                                    // The indexer is only used after the existence check, so it
                                    // always finds an element here.
                                    string retValue = objConfigFile.AppSettings.Settings[key].Value;

                                    if (logEntry)
                                        AppSettingsManager.logger.FormatDebug(currentType, "Value associated with the key:{0} in appSettings section is {1}", key, retValue);

                                    return retValue;
                                }
                            }

                            if (logEntry)
                                AppSettingsManager.logger.FormatInfo(currentType, "Specified key:{0} doesn't exist in appSettings section of the config file", key);
                            
                            // This exception is a plain ConfigurationException, not a
                            // ConfigurationErrorsException. It is therefore handled by the general
                            // Exception catch below, which logs it and rethrows it unchanged.
                            throw new ConfigurationException("Specified key doesn't exist in appSettings section of the config file");
                        }
                        catch (ArgumentException argEx)
                        {
                            if (logEntry)
                                AppSettingsManager.logger.LogInfo(currentType, "ArgumentException", argEx);
                            throw new ConfigurationException("ArgumentException", argEx);
                        }
                        catch (ConfigurationErrorsException configEx)
                        {
                            if (logEntry)
                                AppSettingsManager.logger.LogInfo(currentType, "ConfigurationErrorsException", configEx);
                            throw new ConfigurationException("ConfigurationErrorsException", configEx);
                        }
                        catch (Exception ex)
                        {
                            if (logEntry)
                                AppSettingsManager.logger.LogInfo(currentType, "Exception", ex);
                            throw;
                        }

                    case Toggle.Enabled:
                        try
                        {
                            // A read only writes the file when the section is not yet encrypted;
                            // a protected section is decrypted in memory when it is read.
                            EncryptConfigFileIfDecrypted(objConfigFile); //encrypt the section if it is not yet encrypted

                            AppSettingsSection appSettings = (AppSettingsSection)objConfigFile.GetSection("encryptedAppSettings");

                            string[] keys = appSettings.Settings.AllKeys;

                            //Check if the returned array is not null. If we receive a null reference and try to perform an operation on it, an exception will occur.
                            if (keys != null)
                            {
                                //if the key exists in the config file, return the corresponding value
                                if (Array.Exists(keys, c => c.Equals(key)))
                                    return appSettings.Settings[key].Value;
                            }

                            if (logEntry)
                                AppSettingsManager.logger.FormatInfo(currentType, "Key:{0} does not exist in encryptedAppSettings section", key);
                            
                            throw new ConfigurationException("Key does not exist in encryptedAppSettings section");
                        }
                        catch (ConfigurationErrorsException configEx)
                        {
                            if (logEntry)
                                AppSettingsManager.logger.LogInfo(currentType, "ConfigurationErrorsException", configEx);
                            throw new ConfigurationException("Configuration Exception", configEx);
                        }
                        catch (ArgumentException argEx)
                        {
                            if (logEntry)
                                AppSettingsManager.logger.LogInfo(currentType, "ArgumentException", argEx);
                            throw new ConfigurationException("ArgumentException", argEx);
                        }
                        catch (System.Xml.XmlException xmlEx)
                        {
                            if (logEntry)
                                AppSettingsManager.logger.LogInfo(currentType, "XmlException", xmlEx);
                            throw new ConfigurationException("XmlException", xmlEx);
                        }
                        catch (InvalidOperationException operationEx)
                        {
                            if (logEntry)
                                AppSettingsManager.logger.LogInfo(currentType, "InvalidOperationException", operationEx);
                            throw new ConfigurationException("InvalidOperationException", operationEx);
                        }
                        catch (Exception ex)
                        {
                            if (logEntry)
                                AppSettingsManager.logger.LogInfo(currentType, "Exception", ex);
                            throw;
                        }
                        finally
                        {
                            EncryptConfigFileIfDecrypted(objConfigFile);
                        }

                    default:
                        throw new ConfigurationException("Undefined configuration section specified");
                }
            }
            else
            {
                if (logEntry)
                    AppSettingsManager.logger.LogInfo(currentType, "Null or Empty value received for the key");
                
                throw new ConfigurationException("Null or Empty value received for the key");
            }
        }

        


        /// <summary>
        /// Checks the status of the encryption of the "encryptedAppSettings" section of the config file
        /// </summary>
        private static bool IsConfigFileEncrypted(System.Configuration.Configuration objConfigFile)
        {
            return ((AppSettingsSection)objConfigFile.GetSection("encryptedAppSettings")).SectionInformation.IsProtected;
        }

        /// <summary>
        /// Encrypts the encryptedAppSettings section of the configuration file
        /// </summary>
        private static void EncryptConfigFile(System.Configuration.Configuration objConfigFile)
        {
            AppSettingsManager.logger.LogError(currentType, "Entering EncryptConfigFile");
            //get the encryptedAppSettings section of the file
            AppSettingsSection encryptedAppSettings = (AppSettingsSection)objConfigFile.GetSection("encryptedAppSettings");
            
            //if already encrypted, fail
            if (encryptedAppSettings.SectionInformation.IsProtected)
            {
                AppSettingsManager.logger.LogError(currentType, "encryptedAppSettings section is already protected in the config file");
                throw new ConfigurationException("encryptedAppSettings section is already protected in the config file");
            }

            AppSettingsManager.logger.LogError(currentType, "Trying to encrypt encryptedAppSettings section of the config file");

            //encryppt the encryptedAppSettings section
            encryptedAppSettings.SectionInformation.ProtectSection("RsaProtectedConfigurationProvider");
            // ForceSave makes sure the section is written even though its settings did not change.
            // Without it, Save(Modified) could skip the section and leave the new protection state
            // unwritten.
            encryptedAppSettings.SectionInformation.ForceSave = true;
            objConfigFile.Save(ConfigurationSaveMode.Modified);

            AppSettingsManager.logger.LogError(currentType, "Successfully encrypted encryptedAppSettings section of config file");
        }


        /// <summary>
        /// Decrypts the encryptedAppSettings section of the config file
        /// </summary>
        private static void DecryptConfigFile(System.Configuration.Configuration objConfigFile)
        {
            AppSettingsManager.logger.LogError(currentType, "Entering DecryptConfigFile");

            AppSettingsSection encryptedAppSettings = (AppSettingsSection)objConfigFile.GetSection("encryptedAppSettings");
            //if the section is encrypted decrypt it
            if (encryptedAppSettings.SectionInformation.IsProtected)
            {
                AppSettingsManager.logger.LogError(currentType, "Trying to decrypt encryptedAppSettings section of the config file");

                encryptedAppSettings.SectionInformation.UnprotectSection();
                // ForceSave is needed here for the same reason as in EncryptConfigFile: without
                // it, the unprotected state would not be written out.
                encryptedAppSettings.SectionInformation.ForceSave = true;
                objConfigFile.Save(ConfigurationSaveMode.Modified);
                AppSettingsManager.logger.LogError(currentType, "Section encryptedAppSettings decrypted successfully");
            }
            else
            {
                AppSettingsManager.logger.LogError(currentType, "Section encryptedAppSettings already decrypted");
                throw new ConfigurationException("encryptedAppSettings section already decrypted");
            }
        }


        /// <summary>
        /// Encrypts the encryptedAppSettings section of the config file unless it is already encrypted
        /// </summary>
        private static void EncryptConfigFileIfDecrypted(System.Configuration.Configuration objConfigFile)
        {
            if (!IsConfigFileEncrypted(objConfigFile))
                EncryptConfigFile(objConfigFile);
        }
       
    }
}
