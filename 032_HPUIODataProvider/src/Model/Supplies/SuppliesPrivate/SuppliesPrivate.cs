namespace HPUIODataProvider.Model.Supplies.SuppliesPrivate {
    using System;
    using System.Collections.Generic;
    
    using System.Collections.ObjectModel;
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
    public class StateReasons : System.Collections.ObjectModel.Collection<Anonymous>
    {
    }
    
    
    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public class SuppliesList
    {
        [JsonProperty("itemId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string ItemId { get; set; }
        
        [JsonProperty("supplyType", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public SupplyType SupplyType { get; set; }
        
        [JsonProperty("supplyColorCode", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public ColorCode SupplyColorCode { get; set; }
        
        [JsonProperty("productNumber", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string ProductNumber { get; set; }
        
        [JsonProperty("supplyState", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public SupplyState SupplyState { get; set; }
        
        [JsonProperty("stateReasons", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore, ItemConverterType=typeof(StringEnumConverter))]
        public StateReasons StateReasons { get; set; }
        
        [JsonProperty("supportedSelectabilityNumbers", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string SupportedSelectabilityNumbers { get; set; }
        
        [JsonProperty("isTrial", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public IsTrial IsTrial { get; set; }
        
        [JsonProperty("isSetup", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public IsTrial IsSetup { get; set; }
        
        [JsonProperty("selectabilityNumber", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string SelectabilityNumber { get; set; }
        
        [JsonProperty("selectabilitySubBrand", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string SelectabilitySubBrand { get; set; }
        
        [JsonProperty("brand", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Brand { get; set; }
        
        [JsonProperty("iconHint", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public IconHint IconHint { get; set; }
        
        [JsonProperty("links", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public Links Links { get; set; }
        
        [JsonProperty("lifeCount", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int LifeCount { get; set; }
        
        [JsonProperty("lifeUnit", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public LifeUnit LifeUnit { get; set; }
        
        [JsonProperty("lifeExpected", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int LifeExpected { get; set; }
        
        [JsonProperty("approximatePagesRemaining", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int ApproximatePagesRemaining { get; set; }
        
        [JsonProperty("percentLifeRemaining", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public int PercentLifeRemaining { get; set; }
        
        [JsonProperty("serialNumber", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string SerialNumber { get; set; }
        
        [JsonProperty("manufacturingId", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string ManufacturingId { get; set; }
    }
    
    
    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public class SuppliesPrivate
    {
        [JsonProperty("version", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }
        
        [JsonProperty("suppliesList", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SuppliesList> SuppliesList { get; set; }
    }
}
