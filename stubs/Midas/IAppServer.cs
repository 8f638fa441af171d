// Stand-in for the Midas type library's import: only the IAppServer interface that KNmMovSe
// implements, with its seven AS_ members.
using System;
namespace Midas
{
    public interface IAppServer
    {
        Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData);
        Object AS_DataRequest(string ProviderName, Object Data);
        Object AS_GetProviderNames();
        Object AS_GetParams(string ProviderName, ref Object OwnerData);
        Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref Object OwnerData);
        void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData);
    }
}
