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
}
