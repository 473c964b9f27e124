using System;
using System.Runtime.InteropServices;
using HyperVRemoteTools.Diagnostics;
using System.ServiceModel.Channels;

namespace HyperVRemoteTools
{
    public enum NET_FW_PROFILE_TYPE2
    {
        NET_FW_PROFILE2_DOMAIN = 0x1,
        NET_FW_PROFILE2_PRIVATE = 0x2,
        NET_FW_PROFILE2_PUBLIC = 0x4,
        NET_FW_PROFILE2_ALL = 0x7fffffff,
    }

    public enum HRESULT : int
    {
        S_OK = 0,
        S_FALSE = 1,
        E_NOINTERFACE = unchecked((int)0x80004002),
        E_NOTIMPL = unchecked((int)0x80004001),
        E_FAIL = unchecked((int)0x80004005),
    }


    public enum NET_FW_RULE_DIRECTION : int
    {
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2,
        NET_FW_RULE_DIR_MAX = 3,
    }

    public enum NET_FW_ACTION
    {
        NET_FW_ACTION_BLOCK = 0,
        NET_FW_ACTION_ALLOW = 1,
        NET_FW_ACTION_MAX = 2,
    }

    public enum NET_FW_MODIFY_STATE
    {
        NET_FW_MODIFY_STATE_OK = 0,
        NET_FW_MODIFY_STATE_GP_OVERRIDE,
        NET_FW_MODIFY_STATE_INBOUND_BLOCKED,
    }

    public enum NET_FW_IP_PROTOCOL
    {
        NET_FW_IP_PROTOCOL_TCP = 6,
        NET_FW_IP_PROTOCOL_UDP = 17,
        NET_FW_IP_PROTOCOL_ANY = 256,
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    public interface INetFwPolicy2
    {
        int GetTypeInfoCount();

        [return: MarshalAs(UnmanagedType.Interface)]
        IntPtr GetTypeInfo([In, MarshalAs(UnmanagedType.U4)] int iTInfo,
                           [In, MarshalAs(UnmanagedType.U4)] int lcid);

        [PreserveSig]
        HRESULT GetIDsOfNames([In] ref Guid riid,
                              [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] String[] rgszNames,
                              [In, MarshalAs(UnmanagedType.U4)] int cNames,
                              [In, MarshalAs(UnmanagedType.U4)] int lcid,
                              [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 2)] int[] rgDispId);

        [PreserveSig]
        HRESULT Invoke(int dispIdMember,
                       [In] ref Guid riid,
                       [In, MarshalAs(UnmanagedType.U4)] int lcid,
                       [In, MarshalAs(UnmanagedType.U4)] int dwFlags,
                       [In, Out] System.Runtime.InteropServices.ComTypes.DISPPARAMS pDispParams,
                       out Object pVarResult,
                       [In, Out] System.Runtime.InteropServices.ComTypes.EXCEPINFO pExcepInfo,
                       [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 7)]
                            IntPtr[] pArgErr);

        HRESULT get_CurrentProfileTypes([Out] out Int32 profileTypesBitmask);

        HRESULT get_FirewallEnabled(
            [In] NET_FW_PROFILE_TYPE2 profileType,
            [MarshalAs(UnmanagedType.VariantBool)] out Boolean enabled);

        HRESULT put_FirewallEnabled(
            [In] NET_FW_PROFILE_TYPE2 profileType,
            [In, MarshalAs(UnmanagedType.VariantBool)] Boolean enabled);

        HRESULT get_ExcludedInterfaces(
            [In] NET_FW_PROFILE_TYPE2 profileType,
            [Out] out Object interfaces);

        HRESULT put_ExcludedInterfaces(
            [In] NET_FW_PROFILE_TYPE2 profileType,
            [In] IntPtr interfaces);

        HRESULT get_BlockAllInboundTraffic(
            [In] NET_FW_PROFILE_TYPE2 profileType,
            [MarshalAs(UnmanagedType.VariantBool)] out Boolean Block);

        HRESULT put_BlockAllInboundTraffic(
            [In] NET_FW_PROFILE_TYPE2 profileType,
            [In, MarshalAs(UnmanagedType.VariantBool)] Boolean Block);

        HRESULT get_NotificationsDisabled(
            [In] NET_FW_PROFILE_TYPE2 profileType,
            [MarshalAs(UnmanagedType.VariantBool)] out Boolean disabled);

        HRESULT put_NotificationsDisabled(
            [In] NET_FW_PROFILE_TYPE2 profileType,
            [In, MarshalAs(UnmanagedType.VariantBool)] Boolean disabled);

        HRESULT get_UnicastResponsesToMulticastBroadcastDisabled(
            [In] NET_FW_PROFILE_TYPE2 profileType,
            [MarshalAs(UnmanagedType.VariantBool)] out Boolean disabled);

        HRESULT put_UnicastResponsesToMulticastBroadcastDisabled(
            [In] NET_FW_PROFILE_TYPE2 profileType,
            [In, MarshalAs(UnmanagedType.VariantBool)] Boolean disabled);


        HRESULT get_Rules(
            [MarshalAs(UnmanagedType.Interface)] out INetFwRules rules);

        HRESULT get_ServiceRestriction(
            [MarshalAs(UnmanagedType.Interface)] out INetFwServiceRestriction ServiceRestriction);

        HRESULT EnableRuleGroup(
            [In] Int32 profileTypesBitmask,
            [In] String group,
            [In, MarshalAs(UnmanagedType.VariantBool)] Boolean enable);

        HRESULT IsRuleGroupEnabled(
            [In] Int32 profileTypesBitmask,
            [In] String group,
            [MarshalAs(UnmanagedType.VariantBool)] out Boolean enabled);

        HRESULT  RestoreLocalFirewallDefaults();

        HRESULT get_DefaultInboundAction(
            [In] NET_FW_PROFILE_TYPE2 profileType,
            [Out] out NET_FW_ACTION action);

        HRESULT put_DefaultInboundAction(
            [In] NET_FW_PROFILE_TYPE2 profileType,
            [In] NET_FW_ACTION action);

        HRESULT get_DefaultOutboundAction(
            [In] NET_FW_PROFILE_TYPE2 profileType,
            [Out] out NET_FW_ACTION action);

        HRESULT put_DefaultOutboundAction(
            [In] NET_FW_PROFILE_TYPE2 profileType,
            [In] NET_FW_ACTION action);

        HRESULT get_IsRuleGroupCurrentlyEnabled(
            [In] String group,
            [MarshalAs(UnmanagedType.VariantBool)] out Boolean enabled);

        HRESULT get_LocalPolicyModifyState(
            [Out] out NET_FW_MODIFY_STATE modifyState);
    };


    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
    public interface INetFwRule
    {
        int GetTypeInfoCount();

        [return: MarshalAs(UnmanagedType.Interface)]
        IntPtr GetTypeInfo([In, MarshalAs(UnmanagedType.U4)] int iTInfo,
                           [In, MarshalAs(UnmanagedType.U4)] int lcid);

        [PreserveSig]
        HRESULT GetIDsOfNames([In] ref Guid riid, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] String[] rgszNames, [In, MarshalAs(UnmanagedType.U4)] int cNames, [In, MarshalAs(UnmanagedType.U4)] int lcid, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 2)] int[] rgDispId);

        [PreserveSig]
        HRESULT Invoke(int dispIdMember, [In] ref Guid riid, [In, MarshalAs(UnmanagedType.U4)] int lcid, [In, MarshalAs(UnmanagedType.U4)] int dwFlags, [In, Out] System.Runtime.InteropServices.ComTypes.DISPPARAMS pDispParams, out Object pVarResult, [In, Out] System.Runtime.InteropServices.ComTypes.EXCEPINFO pExcepInfo, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 7)] IntPtr[] pArgErr);


        HRESULT get_Name([Out] out String name);

        HRESULT put_Name([In] String name);

        HRESULT get_Description([Out] out String desc);

        HRESULT put_Description([In] String desc);

        HRESULT get_ApplicationName([Out] out String imageFileName);

        HRESULT put_ApplicationName([In] String imageFileName);

        HRESULT get_ServiceName([Out] out String serviceName);

        HRESULT put_ServiceName([In] String serviceName);

        HRESULT get_Protocol([Out] out NET_FW_IP_PROTOCOL protocol);

        HRESULT put_Protocol([In] NET_FW_IP_PROTOCOL protocol);

        HRESULT get_LocalPorts([Out] out String portNumbers);

        HRESULT put_LocalPorts([In] String portNumbers);

        HRESULT get_RemotePorts([Out] out String portNumbers);

        HRESULT put_RemotePorts([In] String portNumbers);

        HRESULT get_LocalAddresses([Out] out String localAddrs);

        HRESULT put_LocalAddresses([In] String localAddrs);

        HRESULT get_RemoteAddresses([Out] out String remoteAddrs);

        HRESULT put_RemoteAddresses([In] String remoteAddrs);

        HRESULT get_IcmpTypesAndCodes([Out] out String icmpTypesAndCodes);

        HRESULT put_IcmpTypesAndCodes([In] String icmpTypesAndCodes);

        HRESULT get_Direction([Out] out NET_FW_RULE_DIRECTION direction);

        HRESULT put_Direction([In] NET_FW_RULE_DIRECTION direction);

        HRESULT get_Interfaces([Out] out Object interfaces);

        HRESULT put_Interfaces([In] IntPtr interfaces);

        HRESULT get_InterfaceTypes([Out] out String interfaceTypes);

        HRESULT put_InterfaceTypes([In] String interfaceTypes);

        HRESULT get_Enabled([Out, MarshalAs(UnmanagedType.VariantBool)] out Boolean enabled);

        HRESULT put_Enabled([In, MarshalAs(UnmanagedType.VariantBool)] Boolean enabled);

        HRESULT get_Grouping([Out] out String context);

        HRESULT put_Grouping([In] String context);

        HRESULT get_Profiles([Out] out NET_FW_PROFILE_TYPE2 profileTypesBitmask);

        HRESULT put_Profiles([In] NET_FW_PROFILE_TYPE2 profileTypesBitmask);

        HRESULT get_EdgeTraversal([Out, MarshalAs(UnmanagedType.VariantBool)] out Boolean enabled);

        HRESULT put_EdgeTraversal([In, MarshalAs(UnmanagedType.VariantBool)] Boolean enabled);

        HRESULT get_Action([Out] out NET_FW_ACTION action);

        HRESULT put_Action([In] NET_FW_ACTION action);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
    public interface INetFwRules
    {
        int GetTypeInfoCount();

        [return: MarshalAs(UnmanagedType.Interface)]
        IntPtr GetTypeInfo([In, MarshalAs(UnmanagedType.U4)] int iTInfo,
                           [In, MarshalAs(UnmanagedType.U4)] int lcid);

        [PreserveSig]
        HRESULT GetIDsOfNames([In] ref Guid riid, [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] String[] rgszNames, [In, MarshalAs(UnmanagedType.U4)] int cNames, [In, MarshalAs(UnmanagedType.U4)] int lcid, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeParamIndex = 2)] int[] rgDispId);

        [PreserveSig]
        HRESULT Invoke(int dispIdMember, [In] ref Guid riid, [In, MarshalAs(UnmanagedType.U4)] int lcid, [In, MarshalAs(UnmanagedType.U4)] int dwFlags, [In, Out] System.Runtime.InteropServices.ComTypes.DISPPARAMS pDispParams, out Object pVarResult, [In, Out] System.Runtime.InteropServices.ComTypes.EXCEPINFO pExcepInfo, [Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U4, SizeParamIndex = 7)] IntPtr[] pArgErr);


        HRESULT get_Count([Out] out Int32 count);

        HRESULT Add([In, MarshalAs(UnmanagedType.Interface)] INetFwRule rule);

        HRESULT Remove([In] String name);

        HRESULT Item([In] String name, [MarshalAs(UnmanagedType.Interface)] out INetFwRule rule);

        HRESULT get__NewEnum([MarshalAs(UnmanagedType.IUnknown)] out Object newEnum);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("8267BBE3-F890-491C-B7B6-2DB1EF0E5D2B")]
    public interface INetFwServiceRestriction
    {
    }
}
