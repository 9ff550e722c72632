namespace Torritix.ServiceOS
{
    using System.ServiceModel;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class OSRecoveryWcfServiceClient : System.ServiceModel.DuplexClientBase<Torritix.ServiceOS.IOSRecoveryWcfService>, Torritix.ServiceOS.IOSRecoveryWcfService {
        
        public OSRecoveryWcfServiceClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public OSRecoveryWcfServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public OSRecoveryWcfServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public OSRecoveryWcfServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public OSRecoveryWcfServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public bool RegisterOSRecoveryClient(string name, string version) {
            return base.Channel.RegisterOSRecoveryClient(name, version);
        }
        
        public System.Threading.Tasks.Task<bool> RegisterOSRecoveryClientAsync(string name, string version) {
            return base.Channel.RegisterOSRecoveryClientAsync(name, version);
        }
        
        public bool UnregisterOSRecoveryClient() {
            return base.Channel.UnregisterOSRecoveryClient();
        }
        
        public System.Threading.Tasks.Task<bool> UnregisterOSRecoveryClientAsync() {
            return base.Channel.UnregisterOSRecoveryClientAsync();
        }
        
        public string GetHostVersion() {
            return base.Channel.GetHostVersion();
        }
        
        public System.Threading.Tasks.Task<string> GetHostVersionAsync() {
            return base.Channel.GetHostVersionAsync();
        }
        
        public bool ApplyOSReset() {
            return base.Channel.ApplyOSReset();
        }
        
        public System.Threading.Tasks.Task<bool> ApplyOSResetAsync() {
            return base.Channel.ApplyOSResetAsync();
        }
        
        public bool SetNextBootToServiceOS(bool bSet) {
            return base.Channel.SetNextBootToServiceOS(bSet);
        }
        
        public System.Threading.Tasks.Task<bool> SetNextBootToServiceOSAsync(bool bSet) {
            return base.Channel.SetNextBootToServiceOSAsync(bSet);
        }
    }
}
