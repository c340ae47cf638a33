namespace Common.Utility.Interfaces
{
    public interface IDbEncrypt
    {
        string Encrypt(string value);
        string Encrypt(string value, string key);
    }
}
