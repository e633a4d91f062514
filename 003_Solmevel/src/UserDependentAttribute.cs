/*
 * Makes a class's INI file per user by building its path from a user value read off a static
 * property of a given profile type. The constructors fix the profile type, the property name
 * (default "UserName"), an optional base folder and whether each user gets a subfolder.
 * GetFullPath reads the user value on each call and assembles the path.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Solmevel
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class UserDependentAttribute : Attribute
    {
        private readonly bool prvSeperatePath;
        /// <summary>
        /// Empty means the application base directory; GetFullPath stores that directory here on
        /// first use.
        /// </summary>
        private string prvCommonPath;
        private readonly string prvUserPropertyName;
        private readonly Type prvProfile;

        public UserDependentAttribute(Type profile)
        {
            if (profile == null)
                throw new ArgumentNullException("profile");

            prvProfile = profile;
            prvUserPropertyName = "UserName";
            prvSeperatePath = false;
            prvCommonPath = "";
        }
        public UserDependentAttribute(Type profile, String userPropertyName)
        {
            if (profile == null)
                throw new ArgumentNullException("profile");

            // Empty strings are rejected with the same exception as null.
            if (String.IsNullOrEmpty(userPropertyName))
                throw new ArgumentNullException("userPropertyName");

            prvProfile = profile;
            prvUserPropertyName = userPropertyName;
            prvSeperatePath = false;
            prvCommonPath = "";
        }
        public UserDependentAttribute(Type profile, String userPropertyName, bool seperatePath)
        {
            if (profile == null)
                throw new ArgumentNullException("profile");

            if (String.IsNullOrEmpty(userPropertyName))
                throw new ArgumentNullException("userPropertyName");

            prvProfile = profile;
            prvUserPropertyName = userPropertyName;
            prvSeperatePath = seperatePath;
            prvCommonPath = "";
        }
        public UserDependentAttribute(Type profile, String userPropertyName, String commonPath, Boolean seperatePath)
        {
            if (profile == null)
                throw new ArgumentNullException("profile");

            if (String.IsNullOrEmpty(userPropertyName))
                throw new ArgumentNullException("userPropertyName");

            if (String.IsNullOrEmpty(commonPath))
                throw new ArgumentNullException("commonPath");

            prvProfile = profile;
            prvUserPropertyName = userPropertyName;
            prvSeperatePath = seperatePath;
            prvCommonPath = commonPath;
        }
        internal string GetFullPath(string iniFileName)
        {
            // The property is looked up as static, public or not, and read with a null target; its
            // value's ToString is the user part of the path.
            PropertyInfo pra = prvProfile.GetProperty(prvUserPropertyName,
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            string val = pra.GetValue(null, null).ToString();
            string result = "";
            if (prvCommonPath == "")
                prvCommonPath = AppDomain.CurrentDomain.BaseDirectory;
            if (prvSeperatePath)
            {
                if (prvCommonPath.Last() == '\\')
                    result = prvCommonPath + val + "\\" + iniFileName + "." + val + ".ini";
                else
                    result = prvCommonPath + "\\" + val + "\\" + iniFileName + "." + val + ".ini";
            }
            else
            {
                // Without a subfolder the same example gives "C:\cfg\app.u1.ini".
                if (prvCommonPath.Last() == '\\')
                    result = prvCommonPath + iniFileName + "." + val + ".ini";
                else
                    result = prvCommonPath + "\\" + iniFileName + "." + val + ".ini";
            }
            return result;
        }


    }
}
