namespace HPUIODataProvider.Model.AdapterConfigs {
    using System;
    
    using System.CodeDom.Compiler;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    
    
    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public class AdapterConfigs
    {
        [JsonProperty("version", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }
        
        [JsonProperty("wifi0", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Wifi0 Wifi0 { get; set; }
        
        [JsonProperty("wifi1", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Wifi0 Wifi1 { get; set; }
        
        [JsonProperty("eth0", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Wifi0 Eth0 { get; set; }
        
        [JsonProperty("eth1", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Wifi0 Eth1 { get; set; }
    }
    
    
    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Address
    {
        [JsonProperty("ip", Required = Required.Always)]
        public string Ip { get; set; }
        
        [JsonProperty("subnet", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Subnet { get; set; }
        
        [JsonProperty("gateway", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Gateway { get; set; }
        
        [JsonProperty("requestedConfigMethod", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public RequestedConfigMethod RequestedConfigMethod { get; set; }
        
        [JsonProperty("activeConfigMethod", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public RequestedConfigMethod ActiveConfigMethod { get; set; }
        
        [JsonProperty("configuredBy", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string ConfiguredBy { get; set; }
        
        [JsonProperty("dhcpLeaseTime", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int DhcpLeaseTime { get; set; }
        
        [JsonProperty("dhcpFqdnRfc4702Compliance", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public Enabled DhcpFqdnRfc4702Compliance { get; set; }
    }
    
    
    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Addresses
    {
        [JsonProperty("address", Required = Required.Always)]
        public string Address { get; set; }
        
        [JsonProperty("prefix", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Prefix { get; set; }
        
        [JsonProperty("prefixLength", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int PrefixLength { get; set; }
        
        [JsonProperty("addressType", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public AddressType AddressType { get; set; }
    }
    
    
    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Dhcpv6
    {
        [JsonProperty("enabled", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public Enabled Enabled { get; set; }
        
        [JsonProperty("policy", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public Dhcpv6Policy Policy { get; set; }
    }
    
    
    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public class DnsServer
    {
        [JsonProperty("primary", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Primary Primary { get; set; }
        
        [JsonProperty("secondary", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Primary Secondary { get; set; }
    }
}
