/*
 * Disposable contract where items are registered by name and size, then updated, then queried as
 * ProgressValue.
 */
namespace Migration
{
    using System;
    
    public interface ISessionChannel : System.IDisposable
    {
        
        void Register(string name, long size);
        
        void Update(string name, long transferred, int percent);
        
        ProgressValue Query();
        
        void Close();
    }
}
