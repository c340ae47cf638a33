namespace TrainingSystem.Domain.Models
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.7.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum SortTypeEnum
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="NoSort")]
        NoSort = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Ascending")]
        Ascending = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Descending")]
        Descending = 2,
    }
}
