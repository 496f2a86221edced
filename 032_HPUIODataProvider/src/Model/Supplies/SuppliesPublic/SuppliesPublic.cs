namespace HPUIODataProvider.Model.Supplies.SuppliesPublic {
    using System;
    using System.Collections.Generic;
    
    using System.CodeDom.Compiler;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    
    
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
    }
    
    
    [GeneratedCode("NJsonSchema", "10.1.26.0 (Newtonsoft.Json v9.0.0.0)")]
    public class SuppliesPublic
    {
        [JsonProperty("version", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }
        
        [JsonProperty("suppliesList", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SuppliesList> SuppliesList { get; set; }
    }
}
