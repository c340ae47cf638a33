namespace TrainingSystem.Domain.Models
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.1.7.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum ContentTypeEnum
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="None")]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Unknown")]
        Unknown = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="URL")]
        URL = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Image")]
        Image = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Course")]
        Course = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Program")]
        Program = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Video")]
        Video = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="Styling")]
        Styling = 7,
    }
}
