/*
 * Contract for finding, listing, checking, stopping and awaiting OS processes; FindById and GetAll
 * supply the Process objects the other members take.
 */
namespace Migration
{
    using System;
    
    public interface IProcessWatcher
    {
        
        void Stop(System.Diagnostics.Process process);
        
        System.Nullable<bool> CheckResponsive(System.Diagnostics.Process process);
        
        System.Diagnostics.Process FindById(int processId);
        
        /// <summary>
        /// Callers must handle a null result as well as true and false.
        /// </summary>
        System.Nullable<bool> WaitForExit(System.Diagnostics.Process process, int timeout = 0);
        
        System.Diagnostics.Process[] GetAll();
    }
}
