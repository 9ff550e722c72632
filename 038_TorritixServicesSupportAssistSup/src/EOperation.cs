namespace Torritix.Services.SupportAssist.SupportAssist
{
        /// <summary>
        /// Enumeration to represent the operations recognized by the command line
        /// </summary>
        public enum EOperation
    {
        /// <summary>
        /// Zero is the default value and marks input that was not recognised, which Program refuses
        /// to run.
        /// </summary>
        None = 0,

         /// <summary>
         /// To invoke provided web api call
         /// </summary>
         InvokeWebAPICall,

         /// <summary>
         /// Invoke diagnostics agent to perform system diagnostics
         /// </summary>
         RunDiags
   }
}
