/*
 * Loads the agent's state-management XML file from a SACBackup folder under the Temp directory
 * into a StateManagement object. Read creates the folder if needed, resolves the file path once
 * and keeps it, then deserializes the file while holding a named system-wide mutex. A missing
 * file, a mutex that cannot be taken, or any failure gives a new empty StateManagement instead of
 * an exception.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Unity;
using Torritix.Services.SupportAssist.Repository;
using Torritix.Services.SupportAssist.XmlSchemaDefinition.Generated;
using Torritix.Services.SupportAssist.UtilityFiles;
using Torritix.Services.SupportAssist.Logger;
using System.Threading;


namespace Torritix.Services.SupportAssist.Repository
{
    /// <summary>
    /// This class implements the IStateManagementXMLReaderWriter interface
    /// </summary>
    public class StateManagementXMLReaderWriter : IStateManagementXMLReaderWriter
    {

        #region Defines
        private static ILogger Logger = LogManager.GetLogger(typeof(IStateManagementXMLReaderWriter));
        private string StateManagementDirectory = Path.Combine(Environment.GetEnvironmentVariable("Temp"), "SACBackup");

        /// <summary>
        /// Empty until the first Read fills it; later calls reuse it.
        /// </summary>
        private string _stateManagementFilePath;

        /// <summary>
        /// Mutex Wait Timeout for SupportAssist
        /// </summary>
        private const int MutexWaitTimeSpan = 3;

        /// <summary>
        /// Name of the system-wide mutex that lets only one thread read the file at a time.
        /// </summary>
        private const string Lock = "Torritix_SupportAssistAgent_StateManagementLock";

        private const string StateManagementFileName = "SupportAssistAgentStateManagement.xml";

        #endregion


        #region Attributes
        /// <summary>
        /// Dependency property IRepository
        /// </summary>
        [Dependency]
        public IRepository Repository
        {
            get;
            set;
        }

        #endregion


        #region IStateManagementXMLReaderWriter Implementation

        /// <summary>
        /// This method is to Read the whole config file
        /// </summary>
        /// <returns>Object of Configuration file</returns>
        public StateManagement Read()
        {
            try
            {
                DirectoryUtility.CreateDirectory(StateManagementDirectory);
                if (String.IsNullOrEmpty(this._stateManagementFilePath))
                {
                    this._stateManagementFilePath = Path.Combine(this.StateManagementDirectory, StateManagementFileName);
                }
                if (File.Exists(this._stateManagementFilePath))
                {
                    // Deserializes the XmlSerializer
                    using (Mutex mu = new Mutex(false, Lock))
                    {
                        bool mutexFlag = false;
                        try
                        {
                            // MutexWaitTimeSpan is both the number of attempts and the seconds per
                            // wait, so with 3 a caller waits at most 3 × 3 = 9 seconds before
                            // falling through to the empty default.
                            for (int i = 0; i < MutexWaitTimeSpan; ++i)
                            {
                                mutexFlag = mu.WaitOne(TimeSpan.FromSeconds(MutexWaitTimeSpan));
                                if (mutexFlag)
                                {                                    
                                    // Returning from inside these using blocks still runs the
                                    // finally below, so the file is closed and the mutex released.
                                    using (var streamReader = new StreamReader(File.OpenRead(this._stateManagementFilePath)))
                                    using (var xmlReader = XmlReader.Create(streamReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                                    {
                                        // The reader passed in prohibits DTDs and has no
                                        // XmlResolver, so the file cannot pull in external
                                        // entities or documents.
                                        var deserializer = new XmlSerializer(typeof(StateManagement));
                                        return (StateManagement)deserializer.Deserialize(xmlReader);
                                    }
                                }
                            }

                        }
                        catch (AbandonedMutexException abandonedMutEx)
                        {
                            // An abandoned mutex is owned by this thread, so it is logged and
                            // released, and the read ends with the empty default.
                            mutexFlag = true;
                            Logger.Info("Mutex Exception Handling ", abandonedMutEx);
                        }
                        finally
                        {
                            // The flag is true only after WaitOne succeeded or the mutex came back
                            // abandoned, because releasing a mutex this thread does not own
                            // throws.
                            if (mutexFlag)
                            {
                                mu.ReleaseMutex();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches errors such as a malformed file or an I/O failure; if deserialization
                // throws, the inner finally has already released the mutex.
                Logger.Error("Unexpected error occurred while reading the State Management file", ex);
            }
            
            // A missing file, a timed-out or abandoned mutex, and every caught exception all end
            // here.
            return new StateManagement();
        }

        #endregion IStateManagementXMLReaderWriter Implementation

    }

}
