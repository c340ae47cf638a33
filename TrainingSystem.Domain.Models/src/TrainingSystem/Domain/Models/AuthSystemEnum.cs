namespace TrainingSystem.Domain.Models
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.7.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum AuthSystemEnum
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Unknown")]
        Unknown = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="ActiveDirectory")]
        ActiveDirectory = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="UserDB")]
        UserDB = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Cognito")]
        Cognito = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Authentication")]
        Authentication = 4,
    }
}
