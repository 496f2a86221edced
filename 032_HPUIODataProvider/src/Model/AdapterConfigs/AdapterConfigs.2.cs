namespace HPUIODataProvider.Model.AdapterConfigs
{
    #region Using Directives

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.ComponentModel.DataAnnotations;
    using System.CodeDom.Compiler;

    #endregion

    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum AdapterName
    {
        [System.Runtime.Serialization.EnumMember(Value = @"eth0")]
        Eth0 = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"eth1")]
        Eth1 = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"wifi0")]
        Wifi0 = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"wifi1")]
        Wifi1 = 3,
    }

    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum AdapterType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"wiredEthernet")]
        WiredEthernet = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"wifiAccessPoint")]
        WifiAccessPoint = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"wifiStation")]
        WifiStation = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"usbHost")]
        UsbHost = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"usbDevice")]
        UsbDevice = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"ble")]
        Ble = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"unknown")]
        Unknown = 6,
    }

    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum AddressType
    {
        [System.Runtime.Serialization.EnumMember(Value = @"dhcpv6")]
        Dhcpv6 = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"linkLocal")]
        LinkLocal = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"manual")]
        Manual = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"stateless")]
        Stateless = 3,
    }

    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public enum AssociationState
    {
        [System.Runtime.Serialization.EnumMember(Value = @"notConfigured")]
        NotConfigured = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"disabled")]
        Disabled = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"noCompatibleNetwork")]
        NoCompatibleNetwork = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"invalidPassPhrase")]
        InvalidPassPhrase = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"otherError")]
        OtherError = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"associating")]
        Associating = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"associated")]
        Associated = 6,
    }
}
