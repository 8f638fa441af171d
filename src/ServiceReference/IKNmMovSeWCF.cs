using System;
using System.ServiceModel;
namespace KNmMovSeBD.ServiceReference
{
    #region Interface WCF
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmMovSeWCF", SessionMode = SessionMode.Required)]
    public interface IKNmMovSeWCF
    {
        [OperationContract(Action = "http://kactus/IKNmMovSeWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmMovSeWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_ApplyUpdates(String ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData);
        [OperationContract(Action = "http://kactus/IKNmMovSeWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmMovSeWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref Object[] Params, ref Object OwnerData);
        [OperationContract(Action = "http://kactus/IKNmMovSeWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmMovSeWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_DataRequest(String ProviderName, Object[] Data);
        [OperationContract(Action = "http://kactus/IKNmMovSeWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmMovSeWCF/AS_GetProviderNamesResponse")]
        Object AS_GetProviderNames();
        [OperationContract(Action = "http://kactus/IKNmMovSeWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmMovSeWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_GetParams(String ProviderName, ref Object OwnerData);
        [OperationContract(Action = "http://kactus/IKNmMovSeWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmMovSeWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref Object OwnerData);
        [OperationContract(Action = "http://kactus/IKNmMovSeWCF/AS_Execute", ReplyAction = "http://kactus/IKNmMovSeWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData);
        [OperationContract(Action = "http://kactus/IKNmMovSeWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmMovSeWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int ProgramLogin(Object[] pDataIN, out Object[] pDataOUT, out String pStError);
        [OperationContract(Action = "http://kactus/IKNmMovSeWCF/Generic", ReplyAction = "http://kactus/IKNmMovSeWCF/GenericResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int Generic(Object[] pDataIN, out Object[] pDataOUT);
        [OperationContract(Action = "http://kactus/IKNmMovSeWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmMovSeWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        [OperationContract(Action = "http://kactus/IKNmMovSeWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmMovSeWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        [OperationContract(Action = "http://kactus/IKNmMovSeWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmMovSeWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void BuscarPathProgramaArreglo(Object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object[] pDataOUT);
        [OperationContract(Action = "http://kactus/IKNmMovSeWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmMovSeWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int GenerarRMT(Object[] pDataIN);
        [OperationContract(Action = "http://kactus/IKNmMovSeWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmMovSeWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AsignaEmpresa(Object[] pDataIN);
        [OperationContract(Action = "http://kactus/IKNmMovSeWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmMovSeWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(Object[]))]
        int EjecutarSQL(Object[] pDataIN, out Object[] pDataOUT, out String pStError);
    }
    #endregion
}
