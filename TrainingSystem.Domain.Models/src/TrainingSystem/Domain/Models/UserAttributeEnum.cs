namespace TrainingSystem.Domain.Models
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.7.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum UserAttributeEnum
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Email")]
        Email = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="CellPhoneNumber")]
        CellPhoneNumber = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="HomePhoneNumber")]
        HomePhoneNumber = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="BusinessPhoneNumber")]
        BusinessPhoneNumber = 3,
        
        Home_Phone = HomePhoneNumber, Work_Email = Email, Work_Phone = BusinessPhoneNumber,
    }
}
