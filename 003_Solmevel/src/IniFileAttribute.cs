/*
 * Names the INI file for a class; a null or empty name falls back to the app domain's friendly
 * name up to its first dot, e.g. "App.exe" gives "App".
 */
using System;

namespace Solmevel
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class IniFileAttribute : Attribute
    {
        private readonly string prnIniFile;
        public IniFileAttribute(string iniFile)
        {
            if (String.IsNullOrEmpty(iniFile))
                prnIniFile = AppDomain.CurrentDomain.FriendlyName.Split('.')[0];
            else
                this.prnIniFile = iniFile;
        }
        public string FileName { get { return prnIniFile; } }
    }
}
