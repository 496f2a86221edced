namespace HPUIODataProvider.Model.Reports {
    using System;
    using System.Collections.Generic;
    
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.CodeDom.Compiler;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    
    
    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Hints
    {
        [JsonProperty("method", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public HintsMethod Method { get; set; }
    }
    
    
    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Link
    {
        [JsonProperty("rel", Required = Required.Always)]
        public string Rel { get; set; }
        
        [JsonProperty("href", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Href { get; set; }
        
        [JsonProperty("hrefTemplate", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string HrefTemplate { get; set; }
        
        [JsonProperty("state", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public LinkState State { get; set; }
        
        [JsonProperty("stateReason", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public LinkStateReason StateReason { get; set; }
        
        [JsonProperty("enctype", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Enctype { get; set; }
        
        [JsonProperty("hints", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Hints> Hints { get; set; }
    }
    
    
    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Links : System.Collections.ObjectModel.Collection<Link>
    {
    }
    
    
    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public class ReportListing
    {
        [JsonProperty("version", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }
        
        [JsonProperty("reports", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Reports> Reports { get; set; }
        
        [JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties { get; set; } = new System.Collections.Generic.Dictionary<string, object>();
    }
    
    
    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Reports
    {
        [JsonProperty("version", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }
        
        [JsonProperty("id", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }
        
        [JsonProperty("localizedName", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string LocalizedName { get; set; }
        
        [JsonProperty("category", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public ReportsCategory Category { get; set; }
        
        [JsonProperty("printable", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public Printable Printable { get; set; }
        
        [JsonProperty("downloadFormats", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string DownloadFormats { get; set; }
        
        [JsonProperty("links", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Links Links { get; set; }
        
        [JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties { get; set; } = new System.Collections.Generic.Dictionary<string, object>();
    }
}
