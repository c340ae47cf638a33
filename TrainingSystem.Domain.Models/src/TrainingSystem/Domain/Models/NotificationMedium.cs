namespace TrainingSystem.Domain.Models
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.7.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum NotificationMedium
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Email")]
        Email = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="SMS")]
        SMS = 1,
        
        Phone = SMS,
    }
}
