using Microsoft.Win32;

namespace DalteVik.Task
{
    public static class PrinterHelper
    {
        /// <summary>
        /// Lists the printer where programs written for older Windows look for printers: the
        /// Devices and PrinterPorts keys of the current user.
        /// </summary>
        public static void LegacyPrinterRegistration(string printer)
        {
            const string WindowsNT = @"Software\Microsoft\Windows NT\CurrentVersion\";
            using (RegistryKey devices = Registry.CurrentUser.CreateSubKey(WindowsNT + "Devices"))
                devices.SetValue(printer, "winspool,Ne00:");
            using (RegistryKey ports = Registry.CurrentUser.CreateSubKey(WindowsNT + "PrinterPorts"))
                ports.SetValue(printer, "winspool,Ne00:,15,45");
        }
    }
}
