using System;
using System.Runtime.InteropServices;

namespace BIMConnect.Utils
{
    /// <summary>
    /// A generic interface allowing the definition of a priority evaluator.
    /// </summary>
    /// <typeparam name="TPriority">The priority type.</typeparam>
    /// <typeparam name="TItem">The item to evaluate type.</typeparam>
    public interface IPriorityEvaluator<TPriority, TItem>
    {
        /// <summary>
        /// The custom callback to invoke to obtain the priority of an item.
        /// </summary>
        /// <param name="item">The item to evaluate.</param>
        TPriority GetPriority(TItem item);
    }

    /// <summary>
    /// Managed declaration of the standard COM IDispatch interface; the GUID is the well-known
    /// IDispatch IID. Methods must stay in vtable order, and PreserveSig returns HRESULTs instead
    /// of throwing.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00020400-0000-0000-C000-000000000046")]
    internal interface IDispatch
    {
        [PreserveSig]
        int GetTypeInfoCount(out int Count);

        [PreserveSig]
        int GetTypeInfo(
            [In, MarshalAs(UnmanagedType.U4)] int iTInfo,
            [In, MarshalAs(UnmanagedType.U4)] int lcid,
            out System.Runtime.InteropServices.ComTypes.ITypeInfo typeInfo);

        [PreserveSig]
        int GetIDsOfNames(
            [In] ref Guid riid,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)]
            string[] rgsNames,
            [In] int cNames,
            [In] int lcid,
            [Out, MarshalAs(UnmanagedType.LPArray)]
            int[] rgDispId);

        [PreserveSig]
        int Invoke(
            [In] int dispIdMember,
            [In] ref Guid riid,
            [In] uint lcid,
            [In] ushort wFlags,
            [In, Out] ref System.Runtime.InteropServices.ComTypes.DISPPARAMS pDispParams,
            [Out] out object pVarResult,
            [In, Out] ref System.Runtime.InteropServices.ComTypes.EXCEPINFO pExcepInfo,
            [Out] IntPtr[] pArgErr);
    }
}
