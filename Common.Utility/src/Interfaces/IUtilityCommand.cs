namespace Common.Utility.Interfaces
{
    public interface IUtilityCommand
    {
        string CommandName { get; }
        string AllCommandHelp { get; }
        int ExecuteCommand(string[] args);
    }
}
