namespace Torritix.Services.SupportAssist.MyAccount.MyAccountServiceProxy {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AccountState", Namespace="http://api.torritix.com")]
    public enum AccountState : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Disabled = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Enabled = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Locked = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReadyToUnlock = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AliasState", Namespace="http://api.torritix.com")]
    public enum AliasState : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Disabled = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Enabled = 1,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AliasType", Namespace="http://api.torritix.com")]
    public enum AliasType : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        TorritixWebAccount = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        TorritixCommunityAccount = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        messenger = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        facebook = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        linkedin = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        twitter = 5,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        yahoo = 6,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        google = 7,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        myspace = 8,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        aol = 9,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        orkut = 10,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        blogger = 11,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        wordpress = 12,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        typepad = 13,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        livejournal = 14,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        hyves = 15,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        verisign = 16,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        openid = 17,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        netlog = 18,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        signon = 19,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        orangefrance = 20,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        mixi = 21,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        livedoor = 22,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Force10 = 23,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 24,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetAccountBy", Namespace="http://api.torritix.com")]
    public enum GetAccountBy : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ID = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProfileID = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AliasName = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RegionCode", Namespace="http://api.torritix.com")]
    public enum RegionCode : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Global = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        USCanada = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LatinAmerica = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EMEA = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AsiaPacificJapan = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="MyAccountServiceProxy.AccountService_SOAP11HTTPS_client_Interface")]
    public interface AccountService_SOAP11HTTPS_client_Interface {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.torritix.com/IAccountService/CreateAccount", ReplyAction="*")]
        CreateAccountResponse CreateAccount(CreateAccountRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.torritix.com/IAccountService/GetAccount", ReplyAction="*")]
        GetAccountResponse GetAccount(GetAccountRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.torritix.com/IAccountService/ChangePassword", ReplyAction="*")]
        ChangePasswordResponse ChangePassword(ChangePasswordRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://api.torritix.com/IAccountService/ResetPassword", ReplyAction="*")]
        ResetPasswordResponse ResetPassword(ResetPasswordRequest request);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AccountDetails", Namespace="http://api.torritix.com")]
    [System.SerializableAttribute()]
    public partial class AccountDetails : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private long iDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string userNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string passwordField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string passwordHintField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string countryCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private PrimaryContact contactField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private AccountState stateField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long ID {
            get {
                return this.iDField;
            }
            set {
                this.iDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UserName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PasswordHint {
            get {
                return this.passwordHintField;
            }
            set {
                this.passwordHintField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CountryCode {
            get {
                return this.countryCodeField;
            }
            set {
                this.countryCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PrimaryContact Contact {
            get {
                return this.contactField;
            }
            set {
                this.contactField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AccountState State {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrimaryContact", Namespace="http://api.torritix.com")]
    [System.SerializableAttribute()]
    public partial class PrimaryContact : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string firstNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string lastNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string emailIDField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FirstName {
            get {
                return this.firstNameField;
            }
            set {
                this.firstNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LastName {
            get {
                return this.lastNameField;
            }
            set {
                this.lastNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EmailID {
            get {
                return this.emailIDField;
            }
            set {
                this.emailIDField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CreateAccount", WrapperNamespace="http://api.torritix.com", IsWrapped=true)]
    public partial class CreateAccountRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://api.torritix.com", Order=0)]
        public AccountDetails account;
        
        public CreateAccountRequest() {
        }
        
        public CreateAccountRequest(AccountDetails account) {
            this.account = account;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CreateAccountResponse", WrapperNamespace="http://api.torritix.com", IsWrapped=true)]
    public partial class CreateAccountResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://api.torritix.com", Order=0)]
        public AccountDetails CreateAccountResult;
        
        public CreateAccountResponse() {
        }
        
        public CreateAccountResponse(AccountDetails CreateAccountResult) {
            this.CreateAccountResult = CreateAccountResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAccount", WrapperNamespace="http://api.torritix.com", IsWrapped=true)]
    public partial class GetAccountRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://api.torritix.com", Order=0)]
        public GetAccountBy by;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://api.torritix.com", Order=1)]
        public string value;
        
        public GetAccountRequest() {
        }
        
        public GetAccountRequest(GetAccountBy by, string value) {
            this.by = by;
            this.value = value;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAccountResponse", WrapperNamespace="http://api.torritix.com", IsWrapped=true)]
    public partial class GetAccountResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://api.torritix.com", Order=0)]
        public AccountDetails GetAccountResult;
        
        public GetAccountResponse() {
        }
        
        public GetAccountResponse(AccountDetails GetAccountResult) {
            this.GetAccountResult = GetAccountResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ChangePassword", WrapperNamespace="http://api.torritix.com", IsWrapped=true)]
    public partial class ChangePasswordRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://api.torritix.com", Order=0)]
        public string userName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://api.torritix.com", Order=1)]
        public string oldPassword;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://api.torritix.com", Order=2)]
        public string newPassword;
        
        public ChangePasswordRequest() {
        }
        
        public ChangePasswordRequest(string userName, string oldPassword, string newPassword) {
            this.userName = userName;
            this.oldPassword = oldPassword;
            this.newPassword = newPassword;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ChangePasswordResponse", WrapperNamespace="http://api.torritix.com", IsWrapped=true)]
    public partial class ChangePasswordResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://api.torritix.com", Order=0)]
        public bool ChangePasswordResult;
        
        public ChangePasswordResponse() {
        }
        
        public ChangePasswordResponse(bool ChangePasswordResult) {
            this.ChangePasswordResult = ChangePasswordResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ResetPassword", WrapperNamespace="http://api.torritix.com", IsWrapped=true)]
    public partial class ResetPasswordRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://api.torritix.com", Order=0)]
        public string userName;
        
        public ResetPasswordRequest() {
        }
        
        public ResetPasswordRequest(string userName) {
            this.userName = userName;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ResetPasswordResponse", WrapperNamespace="http://api.torritix.com", IsWrapped=true)]
    public partial class ResetPasswordResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://api.torritix.com", Order=0)]
        public bool ResetPasswordResult;
        
        public ResetPasswordResponse() {
        }
        
        public ResetPasswordResponse(bool ResetPasswordResult) {
            this.ResetPasswordResult = ResetPasswordResult;
        }
    }
}
