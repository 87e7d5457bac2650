// Stand-in for the Windows Installer COM type library (msi.dll's "WindowsInstaller" interop), which
// only Windows has: the types MsiHelper.GetMsiProperty names, with no implementation. The Installer
// object is made by ProgID, which Mono refuses, and MsiHelper catches that error.
namespace WindowsInstaller
{
    public enum MsiDatabaseState
    {
        msiDatabaseStateReadOnly = 0
    }

    public interface Installer
    {
        Database OpenDatabase(string DatabasePath, object OpenMode);
        Record CreateRecord(int Count);
    }

    public interface Database
    {
        View OpenView(string Sql);
    }

    public interface View
    {
        void Execute(Record Params);
        Record Fetch();
        void Close();
    }

    public interface Record
    {
        string get_StringData(int Field);
        void set_StringData(int Field, string Value);
    }
}
