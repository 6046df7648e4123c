namespace cyvivan.Connect.ServiceInterface.SolriliaInfo {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.sso-info.example/SSOExternInfoSystem", ConfigurationName="SolriliaInfo.SsoInfoSoap")]
    public interface SsoInfoSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.sso-info.example/SSOExternInfoSystem/HelloWorld", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string HelloWorld();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.sso-info.example/SSOExternInfoSystem/CanFindKennung", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        bool CanFindKennung(string kennung);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.sso-info.example/SSOExternInfoSystem/CanUseFit", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        bool CanUseFit(string verificationID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.sso-info.example/SSOExternInfoSystem/GetPersonInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        PersData GetPersonInfo(string verificationID);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.sso-info.example/SSOExternInfoSystem/GetPersonInfo2", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        PersData2 GetPersonInfo2(string verificationID);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.sso-info.example/SSOExternInfoSystem/GetvhsInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GsData GetvhsInfo(int gsid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.sso-info.example/SSOExternInfoSystem/CanFindPersonAtvhs", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        bool CanFindPersonAtvhs(string verificationID, int gsid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.sso-info.example/SSOExternInfoSystem/GetSsoIdByKennung", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetSsoIdByKennung(string kennung, string kennwort);
    }
}
