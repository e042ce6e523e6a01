// Stand-in for the IAppServer interface of Delphi's Midas type library, which no registry serves.
// It holds only the members that KNmIccor implements, with the interface id of the original.
using System;
using System.Runtime.InteropServices;

namespace Midas
{
    [Guid("1AEFCC20-7A24-11D2-98B0-C69BEB4B5B6D")]
    public interface IAppServer
    {
        object AS_ApplyUpdates(String ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData);
        object AS_DataRequest(String ProviderName, object Data);
        object AS_GetProviderNames();
        object AS_GetParams(String ProviderName, ref object OwnerData);
        object AS_RowRequest(String ProviderName, object Row, int RequestType, ref object OwnerData);
        void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData);
    }
}
