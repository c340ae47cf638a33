namespace TrainingSystem.Domain.Models
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.7.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum SortFieldsEnum
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="NoFieldNoSort")]
        NoFieldNoSort = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="PrerequisiteOrder")]
        PrerequisiteOrder = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="IdOrder")]
        IdOrder = 2,
    }
}
