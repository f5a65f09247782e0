namespace ElbeZo_Office_Plugin_Library.Common
{
    // An Office add-in of the library; UnitId is the job it currently works on.
    public interface IOfficePlugin
    {
        string UnitId { get; }
    }
}
