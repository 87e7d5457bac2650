/*
 * Describes what the testing view exposes: repeat, timing and large-block settings, a cancellation
 * flag, sending data with a callback that receives string updates, reading and writing values by
 * section and key, and opening the log file or an explorer window.
 */
using DalteVik;

namespace DalteVik.SharedCSOA
{
    public interface IViewCSOA
    {
        string ApplicationName { get; }
        string ExitText { get; }
        int TimesToRepeat { get; set; }
        bool ShowLargeBlockTest { get; }
        int MinimmBlockSize { get; set; }
        bool ToAddBlocksAtEnd { get; set; }
        FormCSOA form { get; set; }
        int SecondsToRepeat { get; set; }
        bool TaskCancelled { get; set; }
        void Send(string data, System.Action<string> updateCallBack);
        string Read3appsValue(string section, string key, string value);
        bool Write3appsValue(string section, string key, string value);
        void OpenLogFile();
        void OpenExplorer();
        string closeExistingCSOASession();
        string CreateLargeBlock(string data);
    }
}
